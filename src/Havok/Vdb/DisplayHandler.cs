/*
 * Wraps the client's native display handler and exposes its current and default display options,
 * plus three events for option changes and for cameras being added or removed. The constructor
 * first creates the event sources and takes the native handler from the client. It then builds a
 * native signaler in its own 104-byte block and a default-options object in a 112-byte block. The
 * signaler is given this instance, and the internal On... methods forward notifications through
 * the matching event source. Dispose releases the two native objects this class allocated.
 */
using System;

namespace Havok.Vdb
{
    /// @purpose
    /// The display handler plugin class, ties down the plugins required for displaying 
    /// geometry, as well as the .Net-side events for updating.

    public sealed partial class DisplayHandler: IDisposable
    {
        // 
        // Events
        public readonly DisplayOptionsSetEventSource DisplayOptionsSet;
        public readonly CameraEventSource CameraAdded;
        public readonly CameraEventSource CameraRemoved;

        private unsafe DisplayHandlerSignaler* m_signaler;
        private unsafe hkVdbDisplayHandler* m_displayHandler;
        private unsafe hkVdbDisplayOptions* m_defaultOptions;

        ////////////////////////////////////////////
        // Event raising /////////////////////////////////

        internal void OnDisplayOptionsSet(DisplayOptionsSetEventArgs args)
        {
            DisplayOptionsSet.raise_Event(this, args);
        }

        internal void OnCameraAdded(CameraEventArgs args)
        {
            CameraAdded.raise_Event(this, args);
        }

        internal void OnCameraRemoved(CameraEventArgs args)
        {
            CameraRemoved.raise_Event(this, args);
        }

        ////////////////////////////////////////////
        // Accessors
        ////////////////////////////////////////////
        public unsafe DisplayOptions DisplayOptions
        {
            get
            {
                // Returns null when the native handler reports no current options. Otherwise it
                // returns whatever CreateDisplayOptions builds from that pointer.
                hkVdbDisplayOptions* o = Module1.hkVdbDisplayHandler_getDisplayOptions(m_displayHandler);
                return (o != null) ? Module1.CreateDisplayOptions(o) : null;
            }
        }

        public unsafe DisplayOptions DisplayOptionDefaults
        {
            // Reads the block built in the constructor. After Dispose, m_defaultOptions is null,
            // and that null is what gets passed on.
            get { return Module1.CreateDisplayOptions(m_defaultOptions); }
        }

        ////////////////////////////////////////////
        // Construction / destruction
        ////////////////////////////////////////////
        internal unsafe DisplayHandler(hkVdbClient* client)
        {
            // The event sources are created before the signaler is given this, so any call into
            // the On... methods finds them already set.
            DisplayOptionsSet = new DisplayOptionsSetEventSource();
            CameraAdded = new CameraEventSource();
            CameraRemoved = new CameraEventSource();

            m_displayHandler = Module1.hkVdbClient_getDisplayHandler(client);
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());

            // A null allocation leaves m_signaler null instead of throwing. If the signaler
            // constructor throws, the raw block is freed with the same size before the exception
            // is rethrown.
            DisplayHandlerSignaler* signalerMem = (DisplayHandlerSignaler*)Module1.AllocateNative(104ul);
            try
            {
                m_signaler = (signalerMem != null) ? Module1.DisplayHandlerSignaler_new(signalerMem, this, client) : null;
            }
            catch
            {
                Module1.FreeNative(signalerMem, 104ul);
                throw;
            }

            Module1.ReleaseReference((hkReferencedObject*)m_displayHandler);

            // The default options get their own block of 112 bytes, separate from the signaler's.
            hkVdbDisplayOptions* optionsMem = (hkVdbDisplayOptions*)Module1.AllocateNative(112ul);
            try
            {
                m_defaultOptions = (optionsMem != null) ? Module1.ConstructDisplayOptions(optionsMem) : null;
            }
            catch
            {
                Module1.FreeNative(optionsMem, 112ul);
                throw;
            }
        }

        /// <summary>
        /// Releases the signaler and the default options; a second call does nothing.
        /// </summary>
        private unsafe void ReleaseNativeResources()
        {
            // The signaler goes through its own delete call. The default options are returned with
            // the same 112-byte size that was used to allocate them.
            if (m_signaler != null)
            {
                Module1.DisplayHandlerSignaler_delete(m_signaler);
                m_signaler = null;
            }
            if (m_defaultOptions != null)
            {
                Module1.FreeNative(m_defaultOptions, 112ul);
                m_defaultOptions = null;
            }
        }

        /// <summary>
        /// The disposing flag is not consulted, so both paths release the same native resources.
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
    }
}
