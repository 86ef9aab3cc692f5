using System;
using System.Collections.Generic;
using System.IO;

namespace Havok.Vdb
{
    /// <summary>
    /// Custom patch report commands received Argument data container.
    /// </summary>
    public sealed class CustomPatchReportCmdReceivedArgs
    {
        /// <summary>
        /// Class for patched file information inside PatchInfo classes.
        /// </summary>
        public class PatchedFileInfo
        {
            /// <summary>
            /// File contents address of patched file.
            /// </summary>
            public UInt64 Address;
            /// <summary>
            /// Name of patched file.
            /// </summary>
            public string File;

        };

        /// <summary>
        /// Class for patch information.
        /// </summary>
        public class PatchInfo
        {
            /// <summary>
            /// Address of the patch.
            /// </summary>
            public UInt64 Address;

            /// <summary>
            /// Patch Identifier string.
            /// </summary>
            public string Identifier;
            /// <summary>
            /// Description string.
            /// </summary>
            public string Description;

            /// <summary>
            /// The arrays are assigned internally. Callers get the same array instance, not a copy.
            /// </summary>
            internal string[] _Tags;
            /// <summary>
            /// Tags associated with patch.
            /// </summary>
            public string[] Tags
            {
                get { return _Tags; }
            }

            /// <summary>
            /// Each entry's Address is the key that ExecutedPathInfo.PatchedFileInfoAddress points
            /// back to.
            /// </summary>
            internal PatchedFileInfo[] _PatchedFileInfos;
            /// <summary>
            /// File contents associated with patch.
            /// </summary>
            public PatchedFileInfo[] PatchedFileInfos
            {
                get { return _PatchedFileInfos; }
            }

        };

        /// <summary>
        /// Class for executed patch information.
        /// The relationship between the executed path and the patch (when it was associated)
        /// is maintained via the patched file info's address field.
        /// </summary>
        public class ExecutedPathInfo
        {
            /// <summary>
            /// Address of the patched file info this path belongs to.
            /// </summary>
            public UInt64 PatchedFileInfoAddress;
            /// <summary>
            /// Line of code executed.
            /// </summary>
            public int Line;
            /// <summary>
            /// Function where code was executed (optional)
            /// </summary>
            public string Function;
        };

        internal CommandValueType _ValueType;
        internal PatchInfo[] _PatchInfos;
        /// <summary>
        /// Paths link to patches only through a matching address, so an address with no match means
        /// the path is not associated with any patch.
        /// </summary>
        internal ExecutedPathInfo[] _ExecutedPathInfos;

        /// <summary>
        /// Gets the value type of the command received.
        /// </summary>
        public CommandValueType ValueType
        {
            get { return _ValueType; }
        }

        /// <summary>
        /// Gets the patch communication information received.
        /// </summary>
        public PatchInfo[] PatchInfos
        {
            get { return _PatchInfos; }
        }

        /// <summary>
        /// Gets the execution path information received.
        /// </summary>
        public ExecutedPathInfo[] ExecutedPathInfos
        {
            get { return _ExecutedPathInfos; }
        }


    }
    /// <summary>
    /// How the values of a patch report command are given.
    /// </summary>
    public enum CommandValueType
    {
        Full,
        Delta
    }

    public delegate void CustomPatchReportCmdReceivedEventHandler(CustomPatchReportHandler sender, CustomPatchReportCmdReceivedArgs args);

    /// <summary>
    /// Signaled when a custom patch report command is received.
    /// </summary>
    public class CustomPatchReportCmdReceivedEventSource
    {

    private CustomPatchReportCmdReceivedEventHandler m_delegate;
    public event CustomPatchReportCmdReceivedEventHandler Event { add { m_delegate = (CustomPatchReportCmdReceivedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (CustomPatchReportCmdReceivedEventHandler)Delegate.Remove(m_delegate,value); } }

    /// <summary>
    /// Raised with the handler itself as the sender. Nothing is called when there are no
    /// subscribers.
    /// </summary>
    public void raise_Event(CustomPatchReportHandler a1, CustomPatchReportCmdReceivedArgs a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }

    public sealed partial class CustomPatchReportHandler
    {
        /// <summary>
        /// Unsubscribes and frees the signaler, once.
        /// </summary>
        unsafe void fnCleanUp()
        {
            if (m_signaler == null)
                return;
            Module1.CustomPatchReportHandlerSignaler_delete(m_signaler);
            m_signaler = null;
        }
    }
}
