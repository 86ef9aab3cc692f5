using System;
using System.Collections.Generic;
using System.IO;

namespace Havok.Vdb
{
    /// <summary>
    /// File commands received Argument data container.
    /// </summary>
    public sealed class FileCmdReceivedArgs
    {
        internal int _ProcessId;
        internal string _TypeName;
        /// <summary>
        /// Extensions may hold several entries. How they are used when saving received files is
        /// left to the receiver.
        /// </summary>
        internal IList<string> _Extensions;
        internal Stream _MemoryStream;

        /// <summary>
        /// Gets the sequential process id that this file belongs to.
        /// </summary>
        public int ProcessId
        {
            get { return _ProcessId; }
        }

        /// <summary>
        /// Gets the type name used to deserialize the command received.
        /// </summary>
        public string TypeName
        {
            get { return _TypeName; }
        }

        /// <summary>
        /// Gets the file extensions classified for files when saving received files.
        /// </summary>
        public IList<string> Extensions
        {
            get { return _Extensions; }
        }

        /// <summary>
        /// Gets the memory stream associated with the argument.
        /// </summary>
        public Stream MemoryStream
        {
            get { return _MemoryStream; }
        }
    }
    public delegate void FileCmdReceivedEventHandler(FileHandler sender, FileCmdReceivedArgs args);

    /// <summary>
    /// Signaled when a file command is received.
    /// </summary>
    public class FileCmdReceivedEventSource
    {

    private FileCmdReceivedEventHandler m_delegate;
    public event FileCmdReceivedEventHandler Event { add { m_delegate = (FileCmdReceivedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (FileCmdReceivedEventHandler)Delegate.Remove(m_delegate,value); } }

    public void raise_Event(FileHandler a1, FileCmdReceivedArgs a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }
    /// <summary>
    /// Handles file commands from Vdb streams.
    /// </summary>
    public sealed unsafe partial class FileHandler : IDisposable
    {
        /// <summary>
        /// Signaled when a file command is received.
        /// </summary>
        public readonly FileCmdReceivedEventSource FileCmdReceived;

        private FileHandlerSignaler* m_signaler;
        hkVdbFileHandler* m_fileHandler;


        internal void OnFileCmdReceived(FileCmdReceivedArgs args)
        {
            FileCmdReceived.raise_Event(this, args);
        }

        internal FileHandler(hkVdbClient* client)
        {
            FileCmdReceived = new FileCmdReceivedEventSource();
            m_fileHandler = Module1.hkVdbClient_getFileHandler(client);
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
            // Same 72-byte native signaler allocation as CustomHandler. The size here and in
            // FreeNative must stay the same.
            m_signaler = (FileHandlerSignaler*)Module1.AllocateNative(72ul);
            try
            {
                if (m_signaler != null)
                    m_signaler = Module1.FileHandlerSignaler_new(m_signaler, this, client);
            }
            catch
            {
                // Frees the raw block when the native constructor fails, then rethrows.
                Module1.FreeNative(m_signaler, 72ul);
                throw;
            }
            // Releases the reference taken by hkVdbClient_getFileHandler once the signaler has
            // been set up.
            Module1.ReleaseReference((hkReferencedObject*)m_fileHandler);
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
            Module1.FileHandlerSignaler_delete(m_signaler);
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
