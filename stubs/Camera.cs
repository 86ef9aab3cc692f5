// Stand-in for the engine renderer's visual-debugger plugin (hkgVdbPlugin), not the renderer
// itself: the camera part of its state, its cameras (each an info block: where it comes from
// and its view) and its camera controllers by scheme name. It has its own local camera, takes
// the cameras the server reports from the client's display handler and turns its local camera's
// up axis with the display options. Nothing steers a camera.
using System;
using System.Collections.Generic;

internal enum hkgCameraSource { None, Remote }

internal struct hkgVdbCameraInfo
{
    internal hkgCameraSource m_cameraType;
    internal hkVector4f m_from, m_to, m_up;
}

internal sealed partial class hkgVdbPluginStandIn
{
    /// <summary>The plugin's own camera, under the name CameraModule.DefaultCameraName gives.</summary>
    internal const string LocalCameraName = "Local Viewport Camera";
    /// <summary>The client's display handler it listens to, with a reference of its own.</summary>
    internal IntPtr m_displayHandler;
    /// <summary>Whether the controller of each scheme is enabled.</summary>
    internal readonly Dictionary<string, bool> m_cameraControllers = new Dictionary<string, bool>();
    /// <summary>The cameras by name, each an hkgVdbCameraInfo block.</summary>
    internal readonly Dictionary<string, IntPtr> m_cameras = new Dictionary<string, IntPtr>();

    /// <summary>The plugin reports a camera: it adds it, or updates the one with that name.</summary>
    internal unsafe void ReportCamera(string name, hkgCameraSource source, hkVector4f from, hkVector4f to, hkVector4f up)
    {
        IntPtr p;
        if (!m_cameras.TryGetValue(name, out p))
            m_cameras[name] = p = (IntPtr)Module1.AllocateNative((ulong)sizeof(hkgVdbCameraInfo));
        var info = (hkgVdbCameraInfo*)p;
        info->m_cameraType = source;
        info->m_from = from;
        info->m_to = to;
        info->m_up = up;
    }

    /// <summary>The plugin drops a camera; an unknown name does nothing.</summary>
    internal unsafe void RemoveCamera(string name)
    {
        IntPtr p;
        if (!m_cameras.TryGetValue(name, out p))
            return;
        m_cameras.Remove(name);
        Module1.FreeNative((void*)p, (ulong)sizeof(hkgVdbCameraInfo));
    }

    /// <summary>Stops listening to the display handler once the last reference is gone.</summary>
    internal override unsafe void Released(void* self)
    {
        var h = (hkVdbDisplayHandler*)m_displayHandler;
        if (h == null)
            return;
        Module1.hkVdbDisplayHandler_displayOptionsSet(h).Unsubscribe(self);
        Module1.hkVdbDisplayHandler_cameraAdded(h).Unsubscribe(self);
        Module1.hkVdbDisplayHandler_cameraRemoved(h).Unsubscribe(self);
        Module1.ReleaseReference((hkReferencedObject*)h);
        m_displayHandler = IntPtr.Zero;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Gives a new plugin its local camera (looking at the origin from +Z, Y up) and has it take
    /// the server's cameras, as Remote, and display options from the client's display handler.
    /// </summary>
    internal static void InitPluginCameras(hkgVdbPlugin* plugin, hkVdbClient* client)
    {
        var p = PluginStandIn(plugin);
        p.ReportCamera(hkgVdbPluginStandIn.LocalCameraName, hkgCameraSource.None, new hkVector4f { m_z = 10f }, new hkVector4f(), new hkVector4f { m_y = 1f });
        var h = hkVdbClient_getDisplayHandler(client);
        p.m_displayHandler = (IntPtr)h;
        hkVdbDisplayHandler_cameraAdded(h).Subscribe(plugin, (s, c) => PluginStandIn((hkgVdbPlugin*)s).ReportCamera(new string(c->m_name), hkgCameraSource.Remote, c->m_from, c->m_to, c->m_up));
        hkVdbDisplayHandler_cameraRemoved(h).Subscribe(plugin, (s, c) => PluginStandIn((hkgVdbPlugin*)s).RemoveCamera(new string(c->m_name)));
        hkVdbDisplayHandler_displayOptionsSet(h).Subscribe(plugin, (s, o) => hkgVdbPlugin_getCameraInfo((hkgVdbPlugin*)s, hkgVdbPluginStandIn.LocalCameraName)->m_up = o->m_up);
    }

    /// <summary>Makes the plugin's controller for a scheme, disabled.</summary>
    internal static void hkgVdbPlugin_addCameraController(hkgVdbPlugin* plugin, string schemeName) => PluginStandIn(plugin).m_cameraControllers[schemeName] = false;
    internal static void hkgVdbPlugin_setCameraControllerEnabled(hkgVdbPlugin* plugin, string schemeName, bool enabled) => PluginStandIn(plugin).m_cameraControllers[schemeName] = enabled;

    /// <summary>The camera with that name; null when the plugin has none.</summary>
    internal static hkgVdbCameraInfo* hkgVdbPlugin_getCameraInfo(hkgVdbPlugin* plugin, string name)
    {
        IntPtr p;
        return PluginStandIn(plugin).m_cameras.TryGetValue(name, out p) ? (hkgVdbCameraInfo*)p : null;
    }

    internal static ICollection<string> hkgVdbPlugin_getCameraNames(hkgVdbPlugin* plugin) => PluginStandIn(plugin).m_cameras.Keys;
}
