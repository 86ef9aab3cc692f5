/*
 * Declares the public handler signatures and event sources for timer and frame statistics, plus
 * the internal TimerStatsType enum that names StatsHandler's four timer sources. Both event source
 * classes combine handlers into one multicast delegate through custom add and remove accessors.
 * Their raise_Event invokes that delegate only when at least one handler is attached.
 */
namespace Havok.Vdb
{
    public delegate void TimerStatsUpdatedEventHandler(StatsHandler sender, TimerStatsUpdatedEventArgs args);

    public delegate void FrameStatsUpdatedEventHandler(StatsHandler sender, FrameStatsUpdatedEventArgs args);

    /// <summary>
    /// The four timer sources of a StatsHandler; each keeps its own timer node state.
    /// </summary>
    internal enum TimerStatsType
    {
        /// <summary>
        /// The values run from 0 to 3 and are used directly as indices into StatsHandler's
        /// four-slot storage array, so adding a member also requires a larger array.
        /// </summary>
        Timer,
        LocalTimer,
        LocalLiveTimer,
        GroupMemory
    }

    public class TimerStatsUpdatedEventSource
    {
        public event TimerStatsUpdatedEventHandler Event
        {
            add { m_delegate = (TimerStatsUpdatedEventHandler)TimerStatsUpdatedEventHandler.Combine(m_delegate, value); }
            remove { m_delegate = (TimerStatsUpdatedEventHandler)TimerStatsUpdatedEventHandler.Remove(m_delegate, value); }
        }

        private TimerStatsUpdatedEventHandler m_delegate;

        public void raise_Event(StatsHandler a1, TimerStatsUpdatedEventArgs a0)
        {
            if (m_delegate != null)
                m_delegate.Invoke(a1, a0);
        }

        public bool HasListeners
        {
            get { return m_delegate != null; }
        }
    }

    public class FrameStatsUpdatedEventSource
    {
        public event FrameStatsUpdatedEventHandler Event
        {
            add { m_delegate = (FrameStatsUpdatedEventHandler)FrameStatsUpdatedEventHandler.Combine(m_delegate, value); }
            remove { m_delegate = (FrameStatsUpdatedEventHandler)FrameStatsUpdatedEventHandler.Remove(m_delegate, value); }
        }

        private FrameStatsUpdatedEventHandler m_delegate;

        public void raise_Event(StatsHandler a1, FrameStatsUpdatedEventArgs a0)
        {
            if (m_delegate != null)
                m_delegate.Invoke(a1, a0);
        }

        public bool HasListeners
        {
            get { return m_delegate != null; }
        }
    }

}
