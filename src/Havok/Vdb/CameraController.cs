namespace Havok.Vdb
{
    /// <summary>
    /// A way of steering the render camera with the mouse and keys. Only the enabled controller
    /// acts on input.
    /// </summary>
    public interface CameraController
    {
        void SetEnabled(bool enabled);
    }

    /// <summary>
    /// A controller the plugin makes for a scheme name, disabled until SetEnabled(true).
    /// </summary>
    internal class CameraControllerBase : CameraController
    {
        private unsafe hkgVdbPlugin* m_plugin;
        private string m_schemeName;

        internal unsafe CameraControllerBase(hkgVdbPlugin* plugin, string schemeName)
        {
            m_plugin = plugin;
            m_schemeName = schemeName;
            Module1.hkgVdbPlugin_addCameraController(plugin, schemeName);
        }

        public unsafe void SetEnabled(bool enabled)
        {
            Module1.hkgVdbPlugin_setCameraControllerEnabled(m_plugin, m_schemeName, enabled);
        }
    }

    /// <summary>
    /// The view of one of the plugin's cameras, as last read from it. The constructor reads it
    /// all once.
    /// </summary>
    public sealed class CameraProperties
    {
        private unsafe hkgVdbPlugin* m_plugin;
        private string m_name;
        private Vector m_from;
        private Vector m_to;
        private Vector m_up;

        internal unsafe CameraProperties(hkgVdbPlugin* plugin, string name)
        {
            m_plugin = plugin;
            m_name = name;
            UpdateFromBackend();
        }

        public string Name { get { return m_name; } }
        public Vector From { get { return m_from; } }
        public Vector To { get { return m_to; } }

        /// <summary>
        /// Read only by UpdateFromBackend: the up axis changes with the display options, not per
        /// frame.
        /// </summary>
        public Vector Up { get { return m_up; } }

        internal unsafe void UpdateFromBackend()
        {
            hkgVdbCameraInfo* info = Module1.hkgVdbPlugin_getCameraInfo(m_plugin, m_name);
            m_up = Module1.ReadVectorFromHkStorage(&info->m_up);
            UpdateFromBackendPerFrame();
        }

        internal unsafe void UpdateFromBackendPerFrame()
        {
            hkgVdbCameraInfo* info = Module1.hkgVdbPlugin_getCameraInfo(m_plugin, m_name);
            m_from = Module1.ReadVectorFromHkStorage(&info->m_from);
            m_to = Module1.ReadVectorFromHkStorage(&info->m_to);
        }
    }
}
