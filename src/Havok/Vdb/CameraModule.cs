using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    // We have to be careful on managing the native objects inside this class.
    // In other events, we already are on the managed side, and it's safe to create and destroy hkReferencedObject.
    // However, we may receive cameras from native side anytime, and call Free on the objects in the middle of rendering,
    // leading to crashes.
    public partial class CameraModule : IDisposable
    {
        bool LockPrivate = false;
        bool LockLightPrivate = false;
        private string m_renderCameraName;
        private IList<CameraController> m_cameraControllers = new List<CameraController>();
        private CameraController m_renderCameraController;
        private IDictionary<string, CameraProperties> m_cameraNameToCameraProperties = new Dictionary<string, CameraProperties>();
        private CameraProperties m_renderCameraProperties;
        unsafe hkgVdbPlugin* m_plugin;

        // Should always be called first before deconstructing the entire VdbWidget.
        unsafe void fnCleanUp()
        {
            m_cameraControllers.Clear();
            m_cameraNameToCameraProperties.Clear();
            if (m_plugin != null)
            {
                Module1.RemoveReference((hkReferencedObject*)m_plugin);
                m_plugin = null;
            }

        }

        // Called by VdbWidget once it finishes initializing. 
        // Note we pass the native Vdb Plugin object instead of the widget, because we can't call interop methods on windows forms thread.
        public unsafe void Initialize(hkgVdbPlugin* plugin)
        {
            // This guard blocks a second Initialize. fnCleanUp sets m_plugin back to null, so
            // Initialize can run again after cleanup and will add the controllers again.
            if (m_plugin != null)
            {
                throw new InvalidOperationException("Already initialized the camera plugin.");
            }
            m_plugin = plugin;
            // m_plugin is assigned before a reference is added on it. fnCleanUp later calls
            // RemoveReference on it, but only while it is still non-null.
            Module1.AddReference((hkReferencedObject*)plugin);
            FlyCameraController flycam = new FlyCameraController(m_plugin);
            // The fly camera is the starting render controller and the only controller enabled
            // here. It sits at index 0 of CameraControllers.
            m_renderCameraController = flycam;
            m_renderCameraController.SetEnabled(true);
            m_cameraControllers.Add(m_renderCameraController);
            m_cameraControllers.Add(new MaxCameraController(m_plugin));
            m_cameraControllers.Add(new MayaCameraController(m_plugin));
            m_cameraControllers.Add(new UnrealCameraController(m_plugin));
            m_renderCameraName = DefaultCameraName;
        }

        /// <summary>
        /// U1 marshals the bool as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateProperties([MarshalAs(UnmanagedType.U1)] bool displayOptionsSet)
        {
            ReadReportedCameras();
            // Copied to a local so the null check and the update calls use the same instance.
            CameraProperties renderCamProperties = m_renderCameraProperties;
            if (renderCamProperties != null)
            {
                if (displayOptionsSet)
                {
                    renderCamProperties.UpdateFromBackend();
                    displayOptionsSet = false;
                }
                else
                {
                    renderCamProperties.UpdateFromBackendPerFrame();
                }
            }
            // Returns false once a full UpdateFromBackend has run. Returns true only when the flag
            // was set but no render camera properties exist yet, so the caller can keep the
            // request pending.
            return displayOptionsSet;
        }

        public string RenderCameraName { get { return m_renderCameraName; } }
        public string DefaultCameraName { get { return "Local Viewport Camera"; } }

        public bool LockToRenderCamera
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return LockPrivate; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { LockPrivate = value; }
        }

        public bool LockLightToCamera
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return LockLightPrivate; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { LockLightPrivate = value; }
        }

        public unsafe CameraController RenderCameraController
        {
            get
            {
                return m_renderCameraController;
            }
            set
            {
                if (m_plugin == null)
                {
                    throw new InvalidOperationException("Cannot set render camera controller before initializing");
                }
                string renderCamName = m_renderCameraName;
                hkgVdbCameraInfo* cameraInfo = GetCameraInfo(renderCamName);
                // Enabled state is switched only when the current render camera is local (source
                // None). For a camera from the native side, or one with no camera info, the new
                // controller is stored without being enabled or disabled.
                if (cameraInfo != null && cameraInfo->m_cameraType == hkgCameraSource.None)
                {
                    var oldController = m_renderCameraController;
                    if (oldController != null)
                    {
                        oldController.SetEnabled(false);
                    }
                    if (value != null)
                    {
                        value.SetEnabled(true);
                    }
                }
               
                // The field is always assigned, even when the enabled state was not switched.
                m_renderCameraController = value;
            }
        }

        public CameraProperties RenderCameraProperties
        {
            get { return m_renderCameraProperties; }
        }

        public IReadOnlyList<CameraController> CameraControllers 
        {
            get
            {
                // This relies on m_cameraControllers staying a List<CameraController>. With any
                // other IList the as-cast gives null and this getter throws.
                return (m_cameraControllers as List<CameraController>).AsReadOnly();
            }
        }

        public CameraProperties GetCameraProperties(string cameraName)
        {
            CameraProperties ret = null;
            // An unknown name returns null. A null name throws, because Dictionary rejects null
            // keys.
            if (m_cameraNameToCameraProperties.ContainsKey(cameraName))
            {
                ret = m_cameraNameToCameraProperties[cameraName];
            }
            return ret;
        }

        private void SetCameraControllerEnabled(CameraController controller, [MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            if (controller != null)
            {
                controller.SetEnabled(enabled);
            }
        }

        unsafe hkgVdbCameraInfo* GetCameraInfo(string cameraName)
        {
            return Module1.hkgVdbPlugin_getCameraInfo(m_plugin, cameraName);
        }

        // The plugin reports its cameras at any time; they are picked up here, between frames, on
        // the render thread that calls UpdateProperties. Cameras the plugin dropped leave the map;
        // with no plugin there is no render camera.
        unsafe void ReadReportedCameras()
        {
            if (m_plugin == null)
            {
                m_renderCameraProperties = null;
                return;
            }
            ICollection<string> names = Module1.hkgVdbPlugin_getCameraNames(m_plugin);
            foreach (string name in m_cameraNameToCameraProperties.Keys.Where(n => !names.Contains(n)).ToList())
            {
                m_cameraNameToCameraProperties.Remove(name);
            }
            foreach (string name in names.Where(n => !m_cameraNameToCameraProperties.ContainsKey(n)))
            {
                m_cameraNameToCameraProperties.Add(name, new CameraProperties(m_plugin, name));
            }
            m_renderCameraProperties = GetCameraProperties(m_renderCameraName);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool IsCameraLocal(string cameraName)
        {
            hkgVdbCameraInfo* cameraInfo = GetCameraInfo(cameraName);
            // A camera counts as local only if camera info exists and its source is None. An
            // unknown name returns false.
            return (cameraInfo != null && cameraInfo->m_cameraType == hkgCameraSource.None);
        }

        #region IDisposable Support
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The disposing flag is ignored, so cleanup is the same whether called from Dispose or
            // elsewhere.
            fnCleanUp();
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// The properties return the internal dictionaries themselves, not copies.
    /// </summary>
    public sealed class SelectionChangedEventArgs
    {
        internal IDictionary<ulong, RenderObject> _AddedToSelected;
        internal IDictionary<ulong, RenderObject> _RemovedFromSelected;
        internal IDictionary<ulong, RenderObject> _AddedToHighlighted;
        internal IDictionary<ulong, RenderObject> _RemovedFromHighlighted;
        internal IDictionary<ulong, RenderObject> _Selected;
        internal IDictionary<ulong, RenderObject> _Highlighted;

        public IDictionary<ulong, RenderObject> AddedToSelected { get { return _AddedToSelected; } }
        public IDictionary<ulong, RenderObject> RemovedFromSelected { get { return _RemovedFromSelected; } }
        public IDictionary<ulong, RenderObject> AddedToHighlighted { get { return _AddedToHighlighted; } }
        public IDictionary<ulong, RenderObject> RemovedFromHighlighted { get { return _RemovedFromHighlighted; } }
        public IDictionary<ulong, RenderObject> Selected { get { return _Selected; } }
        public IDictionary<ulong, RenderObject> Highlighted { get { return _Highlighted; } }
    }

    // Must be disposed before the VdbWidget, or else the object will be freed after its managed counterpart is freed.
    public sealed partial class CustomPatchReportHandler : IDisposable
    {
        public readonly CustomPatchReportCmdReceivedEventSource CustomPatchReportCmdReceived = new CustomPatchReportCmdReceivedEventSource();

        // Should have the same lifetime as this managed object.
        unsafe CustomPatchReportHandlerSignaler* m_signaler;

        // Freed when this managed object is freed.
        unsafe hkVdbCustomPatchReportHandler* m_customPatchReportHandler;

        // Called by native signaler class (which is the native counterpart of this class).
        internal void processCustomPatchReportCmd(CustomPatchReportCmdReceivedArgs args)
        {
            // Listeners receive this handler as the sender.
            CustomPatchReportCmdReceived.raise_Event(this, args);
        }

        // The hkgGraphicsWindow must already init the pointers inside client. 
        // All internal pointers must remain valid until this instance is wiped.
        // Therefore this class must be created when graphics window is created, and destroyed before graphics window is destroyed.
        internal unsafe CustomPatchReportHandler(hkVdbClient* client)
        {
            m_customPatchReportHandler = Module1.GetCustomPatchReportHandler(client);
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
            // The 72-byte block is constructed in place below. The size freed in the finally block
            // must match this allocation.
            CustomPatchReportHandlerSignaler* signalerMemory = (CustomPatchReportHandlerSignaler*)Module1.AllocateNative(72uL);
            bool notPopulateException = false;
            CustomPatchReportHandlerSignaler* signaler;
            try
            {
                // The signaler keeps this instance and calls back into
                // processCustomPatchReportCmd.
                signaler = (signalerMemory == null) ? null : Module1.ConstructCustomPatchReportHandlerSignaler(signalerMemory, this, client);
                // The flag is set only after construction returns. If the constructor throws, the
                // finally block frees the raw memory. A null allocation gives a null signaler
                // without throwing.
                notPopulateException = true;
            }
            finally
            {
                if (!notPopulateException)
                {
                    Module1.FreeNative((void*)signalerMemory, 72uL);
                }
            }

            m_signaler = signaler;
            // The handler reference is released only after the signaler has been built.
            Module1.ReleaseReference((hkReferencedObject*)m_customPatchReportHandler);
        }

        #region IDisposable Support
        [HandleProcessCorruptedStateExceptions]
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            fnCleanUp();
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
