// Stand-in for the engine's native SDK, not the engine itself: the client's stats handler. It
// keeps the frame samples hkVdbFeed hands it and computes the frame stats over its sample
// window, and hands fed timer trees, as native monitor-stream nodes, to its subscribers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

internal struct hkVdbStatsHandler { }

internal unsafe struct hkMonitorStreamAnalyzer
{
    internal struct ThreadValue { internal float m_value; internal uint m_count; internal long m_allocated; }

    /// <summary>A timer: its name, its totals per thread, its parent and its children.</summary>
    internal unsafe struct Node
    {
        internal sbyte* m_name;
        internal Node* m_parent;
        internal Node** m_children;
        internal int m_numChildren;
        internal ThreadValue* m_threads;
        internal int m_numThreads;

        internal float getSum() { var s = 0f; for (var i = 0; i < m_numThreads; i++) s += m_threads[i].m_value; return s; }
        internal uint getCountSum() { var s = 0u; for (var i = 0; i < m_numThreads; i++) s += m_threads[i].m_count; return s; }
        internal long getAllocatedSum() { var s = 0L; for (var i = 0; i < m_numThreads; i++) s += m_threads[i].m_allocated; return s; }
    }
}

/// <summary>A timer tree. The first 8 bytes hold the handle to its reference count.</summary>
internal unsafe struct hkVdbStatsDeprecatedTree
{
    private IntPtr m_handle;
    internal hkMonitorStreamAnalyzer.Node* m_root;

    internal hkMonitorStreamAnalyzer.Node* getRoot() => m_root;
    /// <summary>
    /// Only lowers the count and never frees the tree, whereas a Havok referenced object is deleted
    /// once its count reaches zero.
    /// </summary>
    internal void removeReference() => ((hkStandIn)GCHandle.FromIntPtr(m_handle).Target).m_refCount--;
}

internal unsafe struct hkVdbGroupMemoryStats { internal hkVdbStatsDeprecatedTree* m_tree; }

/// <summary>One timer stats update; the per-process roots are nodes of its tree.</summary>
internal unsafe struct hkVdbTimerStats
{
    internal hkVdbStatsDeprecatedTree* m_tree;
    internal int m_numThreads;
    internal float m_totalServerTime;
    internal bool m_processTimersOmitted;
    internal int m_numProcesses;
    internal int* m_processIds;
    internal hkMonitorStreamAnalyzer.Node** m_processRoots;
}

internal struct hkVdbProcessFrameStats
{
    internal int m_processId;
    internal double m_updatedGeometriesMean, m_updatedDisplaysMean;
    internal uint m_updatedGeometries, m_updatedDisplays, m_liveGeometries;
}

internal unsafe struct hkVdbFrameStats
{
    internal ulong m_count;
    internal double m_frameMeanMs, m_stepMeanMs, m_stepExecMeanMs, m_processStepMeanMs, m_lastProcessStepMs;
    internal int m_numProcesses;
    internal hkVdbProcessFrameStats* m_processes;
}

internal unsafe delegate void hkVdbFrameStatsSlot(void* subscriber, hkVdbFrameStats* stats);
internal unsafe delegate void hkVdbTimerStatsSlot(void* subscriber, hkVdbTimerStats* stats);
internal unsafe delegate void hkVdbGroupMemoryStatsSlot(void* subscriber, hkVdbGroupMemoryStats* stats);

internal sealed class hkVdbFrameSample
{
    internal double m_frameMs, m_stepMs, m_stepExecMs, m_processStepMs;
    internal (int id, uint updatedGeometries, uint updatedDisplays, uint liveGeometries)[] m_processes;
}

/// <summary>A fed timer: its name, its (value, count, allocated) per thread and its children.</summary>
internal sealed class hkVdbFeedTimer
{
    internal readonly string m_name;
    internal readonly (float value, uint count, long allocated)[] m_threads;
    internal readonly hkVdbFeedTimer[] m_children;

    internal hkVdbFeedTimer(string name, (float value, uint count, long allocated)[] threads, params hkVdbFeedTimer[] children)
    {
        m_name = name;
        m_threads = threads;
        m_children = children;
    }
}

internal sealed class hkVdbStatsHandlerStandIn : hkStandIn
{
    /// <summary>Until set, the window covers every kept sample.</summary>
    internal ushort m_sampleWindow = ushort.MaxValue;
    internal ulong m_count;
    /// <summary>The last samples, as many as the largest window.</summary>
    internal readonly List<hkVdbFrameSample> m_samples = new List<hkVdbFrameSample>();
    internal IntPtr m_frameStats;
    internal readonly hkStandInSignal<hkVdbFrameStatsSlot> m_frameStatsUpdated = new hkStandInSignal<hkVdbFrameStatsSlot>();
    /// <summary>Indexed by timer stats type: timer, local timer, local live timer.</summary>
    internal readonly hkStandInSignal<hkVdbTimerStatsSlot>[] m_timerStats = { new hkStandInSignal<hkVdbTimerStatsSlot>(), new hkStandInSignal<hkVdbTimerStatsSlot>(), new hkStandInSignal<hkVdbTimerStatsSlot>() };
    internal readonly hkStandInSignal<hkVdbGroupMemoryStatsSlot> m_groupMemoryStats = new hkStandInSignal<hkVdbGroupMemoryStatsSlot>();
}

internal sealed unsafe partial class hkVdbClientStandIn
{
    internal readonly IntPtr m_statsHandler = (IntPtr)Module1.NewStandIn<hkVdbStatsHandler>(new hkVdbStatsHandlerStandIn());
}

internal unsafe partial class Module1
{
    internal static hkVdbStatsHandler* hkVdbClient_getStatsHandler(hkVdbClient* client) => AddReference((hkVdbStatsHandler*)ClientStandIn(client).m_statsHandler);
    internal static hkVdbStatsHandlerStandIn StatsStandIn(hkVdbStatsHandler* h) => StandIn<hkVdbStatsHandlerStandIn>(h);
    internal static ushort hkVdbStatsHandler_getFrameSampleWindowSize(hkVdbStatsHandler* h) => StatsStandIn(h).m_sampleWindow;
    internal static void hkVdbStatsHandler_setFrameSampleWindowSize(hkVdbStatsHandler* h, ushort size) => StatsStandIn(h).m_sampleWindow = size;
    internal static hkVdbStatsDeprecatedTree* hkVdbGroupMemoryStats_getTree(hkVdbGroupMemoryStats* stats) => stats->m_tree;
    internal static hkStandInSignal<hkVdbFrameStatsSlot> hkVdbStatsHandler_frameStatsUpdated(hkVdbStatsHandler* h) => StatsStandIn(h).m_frameStatsUpdated;
    internal static hkStandInSignal<hkVdbTimerStatsSlot> hkVdbStatsHandler_timerStats(hkVdbStatsHandler* h, int type) => StatsStandIn(h).m_timerStats[type];
    internal static hkStandInSignal<hkVdbGroupMemoryStatsSlot> hkVdbStatsHandler_groupMemoryStats(hkVdbStatsHandler* h) => StatsStandIn(h).m_groupMemoryStats;

    /// <summary>The current frame stats, in a block that lives until the next call.</summary>
    internal static hkVdbFrameStats* hkVdbStatsHandler_getFrameStats(hkVdbStatsHandler* h)
    {
        var s = StatsStandIn(h);
        FreeNative((void*)s.m_frameStats, 0UL);
        s.m_frameStats = (IntPtr)ComputeFrameStats(s);
        return (hkVdbFrameStats*)s.m_frameStats;
    }

    /// <summary>
    /// The means are taken over the samples in the window; a process's over the window's samples
    /// that hold it, and its counts are those of the latest of them.
    /// </summary>
    internal static hkVdbFrameStats* ComputeFrameStats(hkVdbStatsHandlerStandIn s)
    {
        var window = s.m_samples.Skip(s.m_samples.Count - Math.Min(s.m_samples.Count, s.m_sampleWindow)).ToList();
        var processes = window.SelectMany(x => x.m_processes).GroupBy(p => p.id).ToList();
        var f = (hkVdbFrameStats*)AllocateNative((ulong)(sizeof(hkVdbFrameStats) + processes.Count * sizeof(hkVdbProcessFrameStats)));
        f->m_count = s.m_count;
        if (window.Count > 0)
        {
            f->m_frameMeanMs = window.Average(x => x.m_frameMs);
            f->m_stepMeanMs = window.Average(x => x.m_stepMs);
            f->m_stepExecMeanMs = window.Average(x => x.m_stepExecMs);
            f->m_processStepMeanMs = window.Average(x => x.m_processStepMs);
        }
        if (s.m_samples.Count > 0)
            f->m_lastProcessStepMs = s.m_samples[s.m_samples.Count - 1].m_processStepMs;
        f->m_numProcesses = processes.Count;
        f->m_processes = (hkVdbProcessFrameStats*)(f + 1);
        for (var i = 0; i < processes.Count; i++)
        {
            var last = processes[i].Last();
            f->m_processes[i] = new hkVdbProcessFrameStats
            {
                m_processId = processes[i].Key,
                m_updatedGeometriesMean = processes[i].Average(p => (double)p.updatedGeometries),
                m_updatedDisplaysMean = processes[i].Average(p => (double)p.updatedDisplays),
                m_updatedGeometries = last.updatedGeometries,
                m_updatedDisplays = last.updatedDisplays,
                m_liveGeometries = last.liveGeometries,
            };
        }
        return f;
    }
}

internal static unsafe partial class hkVdbFeed
{
    /// <summary>One frame's times in ms, and per process its updated geometries, updated displays and live geometries.</summary>
    internal static void FrameSample(hkVdbClient* client, double frameMs, double stepMs, double stepExecMs, double processStepMs,
        params (int id, uint updatedGeometries, uint updatedDisplays, uint liveGeometries)[] processes)
    {
        var h = (hkVdbStatsHandler*)Module1.ClientStandIn(client).m_statsHandler;
        Queue(client, () =>
        {
            var s = Module1.StatsStandIn(h);
            s.m_samples.Add(new hkVdbFrameSample { m_frameMs = frameMs, m_stepMs = stepMs, m_stepExecMs = stepExecMs, m_processStepMs = processStepMs, m_processes = processes });
            if (s.m_samples.Count > ushort.MaxValue)
                s.m_samples.RemoveAt(0);
            s.m_count++;
            var stats = Module1.ComputeFrameStats(s);
            s.m_frameStatsUpdated.Fire((sub, slot) => slot((void*)sub, stats));
            Module1.FreeNative(stats, 0UL);
        });
    }

    /// <summary>
    /// A timer tree of one type (Timer 0, LocalTimer 1, LocalLiveTimer 2), with the root's thread
    /// count, the total server time and the per-process roots, which are timers of the tree.
    /// </summary>
    internal static void TimerTree(hkVdbClient* client, int type, hkVdbFeedTimer root, float totalServerTime, bool processTimersOmitted, IDictionary<int, hkVdbFeedTimer> processRoots)
    {
        var h = (hkVdbStatsHandler*)Module1.ClientStandIn(client).m_statsHandler;
        Queue(client, () =>
        {
            var made = new Dictionary<hkVdbFeedTimer, IntPtr>();
            var stats = new hkVdbTimerStats { m_tree = NewTree(root, made), m_numThreads = root.m_threads.Length, m_totalServerTime = totalServerTime, m_processTimersOmitted = processTimersOmitted, m_numProcesses = processRoots.Count };
            var ids = processRoots.Keys.ToArray();
            var roots = ids.Select(id => made[processRoots[id]]).ToArray();
            fixed (int* pids = ids)
            fixed (IntPtr* proots = roots)
            {
                stats.m_processIds = pids;
                stats.m_processRoots = (hkMonitorStreamAnalyzer.Node**)proots;
                var p = &stats;
                Module1.hkVdbStatsHandler_timerStats(h, type).Fire((s, slot) => slot((void*)s, p));
            }
        });
    }

    internal static void GroupMemoryTree(hkVdbClient* client, hkVdbFeedTimer root)
    {
        var h = (hkVdbStatsHandler*)Module1.ClientStandIn(client).m_statsHandler;
        Queue(client, () =>
        {
            var stats = new hkVdbGroupMemoryStats { m_tree = NewTree(root, new Dictionary<hkVdbFeedTimer, IntPtr>()) };
            var p = &stats;
            Module1.hkVdbStatsHandler_groupMemoryStats(h).Fire((s, slot) => slot((void*)s, p));
        });
    }

    /// <summary>Trees are counted, never freed: timer nodes keep pointers into them.</summary>
    private static hkVdbStatsDeprecatedTree* NewTree(hkVdbFeedTimer root, Dictionary<hkVdbFeedTimer, IntPtr> made)
    {
        var tree = Module1.NewStandIn<hkVdbStatsDeprecatedTree>(new hkStandIn(), (ulong)sizeof(hkVdbStatsDeprecatedTree));
        tree->m_root = NewNode(root, null, made);
        return tree;
    }

    private static hkMonitorStreamAnalyzer.Node* NewNode(hkVdbFeedTimer t, hkMonitorStreamAnalyzer.Node* parent, Dictionary<hkVdbFeedTimer, IntPtr> made)
    {
        var n = (hkMonitorStreamAnalyzer.Node*)Module1.AllocateNative((ulong)sizeof(hkMonitorStreamAnalyzer.Node));
        n->m_name = (sbyte*)Marshal.StringToHGlobalAnsi(t.m_name);
        n->m_parent = parent;
        n->m_numThreads = t.m_threads.Length;
        n->m_threads = (hkMonitorStreamAnalyzer.ThreadValue*)Module1.AllocateNative((ulong)(t.m_threads.Length * sizeof(hkMonitorStreamAnalyzer.ThreadValue)));
        for (var i = 0; i < t.m_threads.Length; i++)
            n->m_threads[i] = new hkMonitorStreamAnalyzer.ThreadValue { m_value = t.m_threads[i].value, m_count = t.m_threads[i].count, m_allocated = t.m_threads[i].allocated };
        n->m_numChildren = t.m_children.Length;
        n->m_children = (hkMonitorStreamAnalyzer.Node**)Module1.AllocateNative((ulong)(t.m_children.Length * sizeof(IntPtr)));
        for (var i = 0; i < t.m_children.Length; i++)
            n->m_children[i] = NewNode(t.m_children[i], n, made);
        made[t] = (IntPtr)n;
        return n;
    }
}
