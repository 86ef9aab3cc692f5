// Stand-in for the engine's native SDK, not the engine itself: the client's display handler
// (its current display options, the cameras the server reports, their signals) and the feed
// methods that stand for a server's display commands.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal struct hkVdbDisplayHandler { }

/// <summary>The display options of a server's world.</summary>
internal struct hkVdbDisplayOptions { internal hkVector4f m_up; }

/// <summary>A camera a server reports. The name is owned by the display handler.</summary>
public unsafe struct hkDisplayCamera
{
    public struct BackfaceCulling { public enum Enum { BACKFACE_CULLING_CW, BACKFACE_CULLING_CCW } }
    public struct Projection { public enum Enum { PERSPECTIVE, ORTHOGRAPHIC } }
    public struct Handedness { public enum Enum { RIGHT_HANDED, LEFT_HANDED } }

    internal sbyte* m_name;
    internal BackfaceCulling.Enum m_culling;
    internal Projection.Enum m_projection;
    internal Handedness.Enum m_handedness;
    internal hkVector4f m_from, m_to, m_up;
}

internal unsafe delegate void hkVdbDisplayOptionsSlot(void* subscriber, hkVdbDisplayOptions* options);
internal unsafe delegate void hkVdbDisplayCameraSlot(void* subscriber, hkDisplayCamera* camera);

internal sealed class hkVdbDisplayHandlerStandIn : hkStandIn
{
    /// <summary>The last options the server set; zero until it sets some.</summary>
    internal IntPtr m_options;
    internal readonly Dictionary<string, IntPtr> m_cameras = new Dictionary<string, IntPtr>();
    internal readonly hkStandInSignal<hkVdbDisplayOptionsSlot> m_displayOptionsSet = new hkStandInSignal<hkVdbDisplayOptionsSlot>();
    internal readonly hkStandInSignal<hkVdbDisplayCameraSlot> m_cameraAdded = new hkStandInSignal<hkVdbDisplayCameraSlot>();
    internal readonly hkStandInSignal<hkVdbDisplayCameraSlot> m_cameraRemoved = new hkStandInSignal<hkVdbDisplayCameraSlot>();
}

internal sealed partial class hkVdbClientStandIn
{
    internal IntPtr m_displayHandler;
}

internal unsafe partial class Module1
{
    /// <summary>The client's display handler, made on first use.</summary>
    internal static hkVdbDisplayHandler* ClientDisplayHandler(hkVdbClient* client)
    {
        var c = ClientStandIn(client);
        if (c.m_displayHandler == IntPtr.Zero)
            c.m_displayHandler = (IntPtr)NewStandIn<hkVdbDisplayHandler>(new hkVdbDisplayHandlerStandIn());
        return (hkVdbDisplayHandler*)c.m_displayHandler;
    }

    /// <summary>The client's display handler, with a reference the caller releases.</summary>
    internal static hkVdbDisplayHandler* hkVdbClient_getDisplayHandler(hkVdbClient* client) => AddReference(ClientDisplayHandler(client));

    internal static hkVdbDisplayHandlerStandIn DisplayHandlerStandIn(hkVdbDisplayHandler* h) => StandIn<hkVdbDisplayHandlerStandIn>(h);
    internal static hkVdbDisplayOptions* hkVdbDisplayHandler_getDisplayOptions(hkVdbDisplayHandler* h) => (hkVdbDisplayOptions*)DisplayHandlerStandIn(h).m_options;

    /// <summary>Constructs the default options in place: Y up.</summary>
    internal static hkVdbDisplayOptions* ConstructDisplayOptions(hkVdbDisplayOptions* o)
    {
        o->m_up = new hkVector4f { m_y = 1f };
        return o;
    }

    internal static hkStandInSignal<hkVdbDisplayOptionsSlot> hkVdbDisplayHandler_displayOptionsSet(hkVdbDisplayHandler* h) => DisplayHandlerStandIn(h).m_displayOptionsSet;
    internal static hkStandInSignal<hkVdbDisplayCameraSlot> hkVdbDisplayHandler_cameraAdded(hkVdbDisplayHandler* h) => DisplayHandlerStandIn(h).m_cameraAdded;
    internal static hkStandInSignal<hkVdbDisplayCameraSlot> hkVdbDisplayHandler_cameraRemoved(hkVdbDisplayHandler* h) => DisplayHandlerStandIn(h).m_cameraRemoved;
}

internal static unsafe partial class hkVdbFeed
{
    /// <summary>The server sets its display options; they become the handler's current ones.</summary>
    internal static void DisplayOptionsSet(hkVdbClient* client, float upX, float upY, float upZ)
    {
        Queue(client, () =>
        {
            var h = Module1.DisplayHandlerStandIn(Module1.ClientDisplayHandler(client));
            if (h.m_options == IntPtr.Zero)
                h.m_options = (IntPtr)Module1.AllocateNative((ulong)sizeof(hkVdbDisplayOptions));
            var o = (hkVdbDisplayOptions*)h.m_options;
            o->m_up = new hkVector4f { m_x = upX, m_y = upY, m_z = upZ };
            h.m_displayOptionsSet.Fire((s, slot) => slot((void*)s, o));
        });
    }

    /// <summary>The server adds a camera with its view, or replaces the one with that name.</summary>
    internal static void CameraAdded(hkVdbClient* client, string name, hkDisplayCamera.BackfaceCulling.Enum culling,
        hkDisplayCamera.Projection.Enum projection, hkDisplayCamera.Handedness.Enum handedness, hkVector4f from, hkVector4f to, hkVector4f up)
    {
        Queue(client, () =>
        {
            var h = Module1.DisplayHandlerStandIn(Module1.ClientDisplayHandler(client));
            FreeCamera(h, name);
            var camera = (hkDisplayCamera*)Module1.AllocateNative((ulong)sizeof(hkDisplayCamera));
            camera->m_name = (sbyte*)Marshal.StringToHGlobalAnsi(name);
            camera->m_culling = culling;
            camera->m_projection = projection;
            camera->m_handedness = handedness;
            camera->m_from = from;
            camera->m_to = to;
            camera->m_up = up;
            h.m_cameras[name] = (IntPtr)camera;
            h.m_cameraAdded.Fire((s, slot) => slot((void*)s, camera));
        });
    }

    /// <summary>The server removes a camera; the signal carries it before it is freed. An unknown name does nothing.</summary>
    internal static void CameraRemoved(hkVdbClient* client, string name)
    {
        Queue(client, () =>
        {
            var h = Module1.DisplayHandlerStandIn(Module1.ClientDisplayHandler(client));
            IntPtr p;
            if (!h.m_cameras.TryGetValue(name, out p))
                return;
            h.m_cameraRemoved.Fire((s, slot) => slot((void*)s, (hkDisplayCamera*)p));
            FreeCamera(h, name);
        });
    }

    private static void FreeCamera(hkVdbDisplayHandlerStandIn h, string name)
    {
        IntPtr p;
        if (!h.m_cameras.TryGetValue(name, out p))
            return;
        h.m_cameras.Remove(name);
        Marshal.FreeHGlobal((IntPtr)((hkDisplayCamera*)p)->m_name);
        Module1.FreeNative((void*)p, (ulong)sizeof(hkDisplayCamera));
    }
}
