/*
 * Wraps the client's native process and stats handlers and republishes their timer, memory and
 * frame statistics as .NET events. The constructor creates five event sources and takes both
 * native handler pointers from the client. It then builds four native signalers, one per
 * TimerStatsType, each in its own 80-byte block and each given this instance. The internal On...
 * methods forward notifications to the matching event source or internal event. Per-type timer
 * node state lives in a lazily filled array indexed by TimerStatsType, and Dispose deletes the
 * four signalers.
 */
using System;


namespace Havok.Vdb
{
    /// @purpose
    /// The frame statistics handler plugin class. This class ties down all the
    /// plugins required for both timer and frame statistics gathering.

    public sealed partial class StatsHandler : IDisposable
    {
        /// @purpose Delegate for the notification of a timer node value being updated.

        internal delegate void TimerNodeChangedEventHandler(StatsHandler sender, TimerStatsType type, ITimerNode args);

        /// @purpose Delegate for the notification of all timer node values being cleared.

        internal delegate void TimerNodesClearedEventHandler(StatsHandler sender, TimerStatsType type);

        /// <summary>
        /// Each event source is raised only through its own On... method below.
        /// </summary>
        public readonly TimerStatsUpdatedEventSource TimerStatsUpdated;
        public readonly TimerStatsUpdatedEventSource LocalTimerStatsUpdated;
        public readonly TimerStatsUpdatedEventSource LocalLiveTimerStatsUpdated;
        public readonly TimerStatsUpdatedEventSource GroupMemoryStatsUpdated;
        public readonly FrameStatsUpdatedEventSource FrameStatsUpdated;

        /// <summary>
        /// These are internal so that other code in this assembly can reach the native handlers.
        /// Both are taken from the client in the constructor.
        /// </summary>
        internal unsafe hkVdbProcessHandler* m_processHandler;
        internal unsafe hkVdbStatsHandler* m_statsHandler;
        private unsafe TimerStatsSignaler* m_timerStatsSignaler;
        private unsafe LocalTimerStatsSignaler* m_localTimerStatsSignaler;
        private unsafe LocalLiveTimerStatsSignaler* m_localLiveTimerStatsSignaler;
        private unsafe GroupMemoryStatsSignaler* m_groupMemoryStatsSignaler;
        /// <summary>
        /// Starts false and changes only through SetProcessTimersOmitted. ProcessTimersOmitted
        /// reads it back.
        /// </summary>
        private bool m_processTimersOmitted;


        internal void OnTimerStatsUpdated(TimerStatsUpdatedEventArgs args)
        {
            TimerStatsUpdated.raise_Event(this, args);
        }

        internal void OnLocalTimerStatsUpdated(TimerStatsUpdatedEventArgs args)
        {
            LocalTimerStatsUpdated.raise_Event(this, args);
        }

        internal void OnLocalLiveTimerStatsUpdated(TimerStatsUpdatedEventArgs args)
        {
            LocalLiveTimerStatsUpdated.raise_Event(this, args);
        }

        internal void OnGroupMemoryStatsUpdated(TimerStatsUpdatedEventArgs args)
        {
            GroupMemoryStatsUpdated.raise_Event(this, args);
        }

        internal void OnFrameStatsUpdated(FrameStatsUpdatedEventArgs args)
        {
            FrameStatsUpdated.raise_Event(this, args);
        }

        internal event TimerNodeChangedEventHandler TimerNodeChanged;
        internal void OnTimerNodeChanged(TimerStatsType type, ITimerNode args)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave a null to invoke.
            var handler = TimerNodeChanged;
            if (handler != null)
                handler(this, type, args);
        }

        internal event TimerNodesClearedEventHandler TimerNodesCleared;
        internal void OnTimerNodesCleared(TimerStatsType type)
        {
            var handler = TimerNodesCleared;
            if (handler != null)
                handler(this, type);
        }

        ////////////////////////////////////////////
        // Properties
        ////////////////////////////////////////////
        public ushort FrameSampleWindowSize
        {
            // Both accessors go straight to the native stats handler. Nothing is cached here, so a
            // read after a set returns whatever the native side kept.
            get { unsafe { return Module1.hkVdbStatsHandler_getFrameSampleWindowSize(this.m_statsHandler); } }
            set { unsafe { Module1.hkVdbStatsHandler_setFrameSampleWindowSize(this.m_statsHandler, value); } }
        }

        public FrameStatsUpdatedEventArgs FrameStats
        {
            get
            {
                // Each read builds a new args object and fills it from the native frame stats, so
                // every caller gets its own args instance.
                FrameStatsUpdatedEventArgs args = new FrameStatsUpdatedEventArgs();
                unsafe { Module1.PopulateFrameStats(this, args, Module1.hkVdbStatsHandler_getFrameStats(this.m_statsHandler)); }
                return args;
            }
        }

        public bool ProcessTimersOmitted
        {
            get { return m_processTimersOmitted; }
        }

        ////////////////////////////////////////////
        // Construction / destruction
        ////////////////////////////////////////////
        internal unsafe StatsHandler(hkVdbClient* client)
        {
            // The event sources are created before any signaler is given this, so the On...
            // methods never meet a null source during construction.
            TimerStatsUpdated = new TimerStatsUpdatedEventSource();
            LocalTimerStatsUpdated = new TimerStatsUpdatedEventSource();
            LocalLiveTimerStatsUpdated = new TimerStatsUpdatedEventSource();
            GroupMemoryStatsUpdated = new TimerStatsUpdatedEventSource();
            FrameStatsUpdated = new FrameStatsUpdatedEventSource();

            m_processHandler = Module1.hkVdbClient_getProcessHandler(client);
            m_statsHandler = Module1.hkVdbClient_getStatsHandler(client);
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
            Module1.ReleaseReference((hkReferencedObject*)m_processHandler);
            Module1.ReleaseReference((hkReferencedObject*)m_statsHandler);

            // All four signalers follow the same pattern: a null allocation leaves the field null,
            // and if construction throws, the 80-byte block is freed before the exception is
            // rethrown.
            TimerStatsSignaler* timerMem = (TimerStatsSignaler*)Module1.AllocateNative(80ul);
            try
            {
                m_timerStatsSignaler = (timerMem != null) ? Module1.CreateTimerStatsSignaler(timerMem, this, client) : null;
            }
            catch
            {
                Module1.FreeNative(timerMem, 80ul);
                throw;
            }

            LocalTimerStatsSignaler* localTimerMem = (LocalTimerStatsSignaler*)Module1.AllocateNative(80ul);
            try
            {
                m_localTimerStatsSignaler = (localTimerMem != null) ? Module1.CreateLocalTimerStatsSignaler(localTimerMem, this, client) : null;
            }
            catch
            {
                Module1.FreeNative(localTimerMem, 80ul);
                throw;
            }

            LocalLiveTimerStatsSignaler* localLiveTimerMem = (LocalLiveTimerStatsSignaler*)Module1.AllocateNative(80ul);
            try
            {
                m_localLiveTimerStatsSignaler = (localLiveTimerMem != null) ? Module1.CreateLocalLiveTimerStatsSignaler(localLiveTimerMem, this, client) : null;
            }
            catch
            {
                Module1.FreeNative(localLiveTimerMem, 80ul);
                throw;
            }

            GroupMemoryStatsSignaler* groupMemoryMem = (GroupMemoryStatsSignaler*)Module1.AllocateNative(80ul);
            try
            {
                m_groupMemoryStatsSignaler = (groupMemoryMem != null) ? Module1.CreateGroupMemoryStatsSignaler(groupMemoryMem, this, client) : null;
            }
            catch
            {
                Module1.FreeNative(groupMemoryMem, 80ul);
                throw;
            }
        }

        /// <summary>
        /// The disposing flag is ignored, so both paths release the same signalers.
        /// </summary>
        private void Dispose(bool disposing)
        {
            ReleaseNativeResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unsubscribes and frees the four signalers; a second call finds them null and does
        /// nothing.
        /// </summary>
        private unsafe void ReleaseNativeResources()
        {
            // Deletion runs in construction order, from Timer to GroupMemory. Each call names the
            // TimerStatsType that matches its signaler.
            Module1.DeleteStatsSignaler(m_timerStatsSignaler, TimerStatsType.Timer);
            m_timerStatsSignaler = null;
            Module1.DeleteStatsSignaler(m_localTimerStatsSignaler, TimerStatsType.LocalTimer);
            m_localTimerStatsSignaler = null;
            Module1.DeleteStatsSignaler(m_localLiveTimerStatsSignaler, TimerStatsType.LocalLiveTimer);
            m_localLiveTimerStatsSignaler = null;
            Module1.DeleteStatsSignaler(m_groupMemoryStatsSignaler, TimerStatsType.GroupMemory);
            m_groupMemoryStatsSignaler = null;
        }

        /// <summary>
        /// One storage per TimerStatsType, made on first use and then kept, so a timer's Enabled
        /// and Color survive from one update to the next.
        /// </summary>
        private readonly TimerNodeStateStorage[] m_timerNodeStateStorage = new TimerNodeStateStorage[4];

        internal TimerNodeStateStorage GetTimerNodeStateStorage(TimerStatsType type)
        {
            // Indexing by (int)type relies on the enum values 0 to 3 fitting this four-slot array.
            // The ?? assignment creates one storage per type. For example, the first GroupMemory
            // request fills slot 3, and later requests return that same object.
            return m_timerNodeStateStorage[(int)type] ?? (m_timerNodeStateStorage[(int)type] = new TimerNodeStateStorage(this, type));
        }

        internal void SetProcessTimersOmitted(bool omitted)
        {
            m_processTimersOmitted = omitted;
        }
    }
}
