using System;
using System.IO;

namespace Havok.Vdb
{
    /// <summary>
    /// Custom commands received Argument data container.
    /// </summary>
    public sealed class CustomCmdReceivedArgs
    {
        /// <summary>
        /// These fields are filled internally and exposed through read-only properties, so
        /// receivers cannot change the arguments.
        /// </summary>
        internal int _Protocol;
        internal UInt16 _CustomType;
        /// <summary>
        /// The stream belongs to the handler that raised the event. Its lifetime past the handler
        /// call is not set out here.
        /// </summary>
        internal Stream _MemoryStream;

        /// <summary>
        /// Gets the protocol of the command received.
        /// </summary>
        public int Protocol
        {
            get { return _Protocol; }
        }

        /// <summary>
        /// Gets the custom type of the command received.
        ///
        /// Clients are encouraged to define an enum of the custom
        /// types they'll expect to receive from this command received.
        /// </summary>
        public UInt16 CustomType
        {
            get { return _CustomType; }
        }

        /// <summary>
        /// Gets the memory stream associated with the argument.
        /// </summary>
        public Stream MemoryStream
        {
            get { return _MemoryStream; }
        }


    }
    public delegate void CustomCmdReceivedEventHandler(CustomHandler sender, CustomCmdReceivedArgs args);

    /// <summary>
    /// Signaled when a custom command is received.
    /// </summary>
    public class CustomCmdReceivedEventSource
    {

    private CustomCmdReceivedEventHandler m_delegate;
    public event CustomCmdReceivedEventHandler Event { add { m_delegate = (CustomCmdReceivedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (CustomCmdReceivedEventHandler)Delegate.Remove(m_delegate,value); } }

    public void raise_Event(CustomHandler a1, CustomCmdReceivedArgs a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }



    /// <summary>
    /// Handles custom commands from Vdb streams.
    /// </summary>
    public sealed unsafe partial class CustomHandler : IDisposable
    {
        /// <summary>
        /// Signaled when a custom command is received.
        /// </summary>
        public readonly CustomCmdReceivedEventSource CustomCmdReceived;


        private CustomHandlerSignaler* m_signaler;





        hkVdbCustomHandler* m_customHandler;

        internal void OnCustomCmdReceived(CustomCmdReceivedArgs args)
        {
            CustomCmdReceived.raise_Event(this, args);
        }

        internal CustomHandler(hkVdbClient* client)
        {
            CustomCmdReceived = new CustomCmdReceivedEventSource();
            m_customHandler = Module1.hkVdbClient_getCustomHandler(client);
            // The memory state has to be active before the native signaler is allocated below.
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
            // Reserves a raw 72-byte block. The same size must be passed to FreeNative, and it
            // must match the native signaler's size.
            m_signaler = (CustomHandlerSignaler*)Module1.AllocateNative(72ul);
            try
            {
                // Construction is skipped when the allocation returns null, leaving m_signaler
                // null.
                if (m_signaler != null)
                    m_signaler = Module1.CustomHandlerSignaler_new(m_signaler, this, client);
            }
            catch
            {
                // If the native constructor throws, the raw block is freed so it does not leak,
                // and the exception is rethrown.
                Module1.FreeNative(m_signaler, 72ul);
                throw;
            }
            // Drops the reference taken when the handler was fetched from the client. The signaler
            // created above is expected to keep its own reference.
            Module1.ReleaseReference((hkReferencedObject*)m_customHandler);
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
            Module1.CustomHandlerSignaler_delete(m_signaler);
            m_signaler = null;
        }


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
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        
        #endregion

    }
}
