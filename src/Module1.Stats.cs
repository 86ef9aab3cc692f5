using Havok.Vdb;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

/// <summary>
/// Native counterparts of StatsHandler, one per timer stats type. The first 8 bytes hold a
/// GCHandle to a WeakReference to the handler, the next 8 the native stats handler it listens to,
/// with a reference of its own. The timer stats signaler also forwards the frame stats.
/// </summary>
internal struct TimerStatsSignaler { }
internal struct LocalTimerStatsSignaler { }
internal struct LocalLiveTimerStatsSignaler { }
internal struct GroupMemoryStatsSignaler { }

internal unsafe partial class Module1
{
    /// <summary>
    /// The hue counter of the default timer colours (see TimerNodeStateStorage).
    /// </summary>
    internal static int DefaultTimerHue;

    internal static TimerStatsSignaler* CreateTimerStatsSignaler(TimerStatsSignaler* e, StatsHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getStatsHandler(client);
        hkVdbStatsHandler_frameStatsUpdated(handler).Subscribe(e, (s, stats) =>
        {
            var h = CmdOwner<StatsHandler>(s);
            if (h != null)
            {
                var args = new FrameStatsUpdatedEventArgs();
                PopulateFrameStats(h, args, stats);
                h.OnFrameStatsUpdated(args);
            }
        });
        SubscribeTimerStats(e, handler, TimerStatsType.Timer, h => h.TimerStatsUpdated, (h, args) => h.OnTimerStatsUpdated(args));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static LocalTimerStatsSignaler* CreateLocalTimerStatsSignaler(LocalTimerStatsSignaler* e, StatsHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getStatsHandler(client);
        SubscribeTimerStats(e, handler, TimerStatsType.LocalTimer, h => h.LocalTimerStatsUpdated, (h, args) => h.OnLocalTimerStatsUpdated(args));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static LocalLiveTimerStatsSignaler* CreateLocalLiveTimerStatsSignaler(LocalLiveTimerStatsSignaler* e, StatsHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getStatsHandler(client);
        SubscribeTimerStats(e, handler, TimerStatsType.LocalLiveTimer, h => h.LocalLiveTimerStatsUpdated, (h, args) => h.OnLocalLiveTimerStatsUpdated(args));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static GroupMemoryStatsSignaler* CreateGroupMemoryStatsSignaler(GroupMemoryStatsSignaler* e, StatsHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getStatsHandler(client);
        hkVdbStatsHandler_groupMemoryStats(handler).Subscribe(e, (s, stats) =>
        {
            var h = CmdOwner<StatsHandler>(s);
            if (h != null && h.GroupMemoryStatsUpdated.HasListeners)
            {
                var args = new TimerStatsUpdatedEventArgs();
                PopulateTimerStats(h, h.GetTimerNodeStateStorage(TimerStatsType.GroupMemory), args, stats);
                h.OnGroupMemoryStatsUpdated(args);
            }
        });
        return InitCmdSignaler(e, owner, handler);
    }

    /// <summary>
    /// The handler keeps whether per-process timers were left out, listened to or not; the nodes
    /// are only built when someone listens.
    /// </summary>
    private static void SubscribeTimerStats(void* e, hkVdbStatsHandler* handler, TimerStatsType type,
        Func<StatsHandler, TimerStatsUpdatedEventSource> source, Action<StatsHandler, TimerStatsUpdatedEventArgs> raise)
    {
        hkVdbStatsHandler_timerStats(handler, (int)type).Subscribe(e, (s, stats) =>
        {
            var h = CmdOwner<StatsHandler>(s);
            if (h != null)
            {
                h.SetProcessTimersOmitted(stats->m_processTimersOmitted);
                if (source(h).HasListeners)
                {
                    var args = new TimerStatsUpdatedEventArgs();
                    PopulateTimerStats(h, h.GetTimerNodeStateStorage(type), args, stats);
                    raise(h, args);
                }
            }
        });
    }

    /// <summary>
    /// Unsubscribes the signaler of one type from its signals, then frees it; null does nothing.
    /// </summary>
    internal static void DeleteStatsSignaler(void* e, TimerStatsType type)
    {
        if (e == null)
            return;
        var handler = CmdHandler<hkVdbStatsHandler>(e);
        if (type == TimerStatsType.GroupMemory)
            hkVdbStatsHandler_groupMemoryStats(handler).Unsubscribe(e);
        else
            hkVdbStatsHandler_timerStats(handler, (int)type).Unsubscribe(e);
        if (type == TimerStatsType.Timer)
            hkVdbStatsHandler_frameStatsUpdated(handler).Unsubscribe(e);
        DeleteCmdSignaler(e, 80ul);
    }

    /// <summary>
    /// The root and each process's root are nodes of one tree; each node holds a reference to it.
    /// </summary>
    internal static void PopulateTimerStats(StatsHandler target, TimerNodeStateStorage stateStorage, TimerStatsUpdatedEventArgs dst, hkVdbTimerStats* stats)
    {
        var processRoots = new Dictionary<int, ITimerNode>();
        for (var i = 0; i < stats->m_numProcesses; i++)
            processRoots[stats->m_processIds[i]] = new TimerNode(stateStorage, stats->m_tree, stats->m_processRoots[i]);
        dst._NumThreads = stats->m_numThreads;
        dst._RootTimerNode = new TimerNode(stateStorage, stats->m_tree);
        dst._ProcessTimersOmitted = target.ProcessTimersOmitted;
        dst._TotalServerTime = stats->m_totalServerTime;
        dst._ProcessRootTimerNodes = new ReadOnlyDictionary<int, ITimerNode>(processRoots);
    }

    /// <summary>
    /// Fills the args in place from the native frame stats, with one ProcessStats per process.
    /// </summary>
    internal static void PopulateFrameStats(StatsHandler target, FrameStatsUpdatedEventArgs dst, hkVdbFrameStats* stats)
    {
        dst._Count = stats->m_count;
        dst._ProcessStepMeanMs = stats->m_processStepMeanMs;
        dst._LastProcessStepMs = stats->m_lastProcessStepMs;
        dst._FrameMeanMs = stats->m_frameMeanMs;
        dst._StepMeanMs = stats->m_stepMeanMs;
        dst._StepExecMeanMs = stats->m_stepExecMeanMs;
        var processStats = new Dictionary<int, ProcessStats>();
        for (var i = 0; i < stats->m_numProcesses; i++)
        {
            var p = stats->m_processes + i;
            processStats[p->m_processId] = new ProcessStats(p->m_updatedGeometriesMean, p->m_updatedDisplaysMean, p->m_updatedGeometries, p->m_updatedDisplays, p->m_liveGeometries);
        }
        dst._ProcessStats = new ReadOnlyDictionary<int, ProcessStats>(processStats);
    }
}
