using System;

namespace Havok.Vdb
{
    /// <summary>
    /// How much of a time-consuming process's work is done.
    /// </summary>
    public sealed class WorkEstimate
    {
        internal long _WorkDone;
        internal long _TotalWork;

        public long WorkDone { get { return _WorkDone; } }
        public long TotalWork { get { return _TotalWork; } }
    }

    public sealed class WorkEstimateUpdatedEventArgs
    {
        internal WorkEstimate _WorkEstimate;

        /// <summary>
        /// Gets the new estimate.
        /// </summary>
        public WorkEstimate WorkEstimate { get { return _WorkEstimate; } }
    }

    public delegate void WorkEstimateUpdatedEventHandler(ProgressReporter sender, WorkEstimateUpdatedEventArgs args);

    /// <summary>
    /// Provides un update of the estimate of the work done on a time-consuming process.
    /// </summary>
    public class WorkEstimateUpdatedEventSource
    {

    private WorkEstimateUpdatedEventHandler m_delegate;
    public event WorkEstimateUpdatedEventHandler Event { add { m_delegate = (WorkEstimateUpdatedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (WorkEstimateUpdatedEventHandler)Delegate.Remove(m_delegate,value); } }

    public void raise_Event(ProgressReporter a1, WorkEstimateUpdatedEventArgs a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }



    /// <summary>
    /// A callback to notify the app how much progress has been made on a time-consuming process.
    /// </summary>
    public sealed unsafe partial class ProgressReporter : IDisposable
    {
        /// <summary>
        /// Provides un update of the estimate of the work done on a time-consuming process.
        /// </summary>
        public readonly WorkEstimateUpdatedEventSource WorkEstimateUpdated;

        /// <summary>
        /// All timing values are in seconds and are stored exactly as given, with no range checks.
        /// </summary>
        private float m_startNotifyDelay;
        private float m_startNotifyCooldown;
        private float m_notifyFrequency;
        internal WorkEstimate _WorkEstimate;
        private ProgressReporterSignaler* m_signaler;
        hkVdbProgressReporter* m_progressReporter;

        internal void OnWorkEstimateUpdated(WorkEstimateUpdatedEventArgs args)
        {
            // The reporter passes itself as the sender, so one handler can serve several
            // reporters.
            WorkEstimateUpdated.raise_Event(this, args);
        }

        /// <summary>
        /// Gets the estimate of the work done on a time-consuming process.
        /// </summary>
        public WorkEstimate WorkEstimate
        {
            get { return _WorkEstimate; }
        }

        /// <summary>
        /// The delay (in seconds) on a process before the first update should be sent.
        /// </summary>
        public float StartNotifyDelay
        {
            get { return m_startNotifyDelay; }
            set { m_startNotifyDelay = value; Module1.hkVdbProgressReporter_setStartNotifyDelay(m_progressReporter, value); }
        }

        /// <summary>
        /// Delay time between the start of a process and when the progress reporter state is set back to idle.
        /// </summary>
        public float StartNotifyCooldown
        {
            get { return m_startNotifyCooldown; }
            set { m_startNotifyCooldown = value; Module1.hkVdbProgressReporter_setStartNotifyCooldown(m_progressReporter, value); }
        }

        /// <summary>
        /// Delay between calls to the callback when a process has started notifying.
        /// </summary>
        public float NotifyFrequency
        {
            get { return m_notifyFrequency; }
            set { m_notifyFrequency = value; Module1.hkVdbProgressReporter_setNotifyFrequency(m_progressReporter, value); }
        }

        /// <summary>
        /// Listens to the client's native progress reporter through a signaler.
        /// </summary>
        internal ProgressReporter(hkVdbClient* client)
        {
            WorkEstimateUpdated = new WorkEstimateUpdatedEventSource();
            m_progressReporter = Module1.hkVdbClient_getProgressReporter(client);
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
            m_signaler = (ProgressReporterSignaler*)Module1.AllocateNative(Module1.ProgressReporterSignalerSize);
            m_signaler = Module1.ProgressReporterSignaler_new(m_signaler, this, client);
            Module1.ReleaseReference((hkReferencedObject*)m_progressReporter);
        }

        void DisposeHelper()
        {
            this.__DisposeHelper();
        }

        /// <summary>
        /// Unsubscribes and frees the signaler, once.
        /// </summary>
        void __DisposeHelper()
        {
            if (m_signaler == null)
                return;
            Module1.ProgressReporterSignaler_delete(m_signaler);
            m_signaler = null;
        }


        /// <summary>
        /// Lets a native cleanup fault be caught instead of tearing down the process silently.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool disposing)
        {
            if ( disposing )
            {
                DisposeHelper();
                return;
            }
            
            this.__DisposeHelper();
        }

        #region IDisposable implementation
        
        public void Dispose()
        {
            // Disposing twice reaches __DisposeHelper twice, because no disposed flag is kept
            // here.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        #endregion

    }
}
