using Havok.Vdb;

/// <summary>
/// Native counterpart of DisplayHandler (104 bytes). The first 8 bytes hold a GCHandle to a
/// WeakReference to the handler, the next 8 the native display handler it listens to, on which
/// it holds a reference.
/// </summary>
internal struct DisplayHandlerSignaler
{
}

internal unsafe partial class Module1
{
    internal static DisplayHandlerSignaler* DisplayHandlerSignaler_new(DisplayHandlerSignaler* e, DisplayHandler owner, hkVdbClient* client)
    {
        var h = hkVdbClient_getDisplayHandler(client);
        hkVdbDisplayHandler_displayOptionsSet(h).Subscribe(e, (s, options) => CmdOwner<DisplayHandler>(s)?.OnDisplayOptionsSet(CreateDisplayOptionsSetArgs(options)));
        hkVdbDisplayHandler_cameraAdded(h).Subscribe(e, (s, camera) => CmdOwner<DisplayHandler>(s)?.OnCameraAdded(CreateCameraEventArgs(camera)));
        hkVdbDisplayHandler_cameraRemoved(h).Subscribe(e, (s, camera) => CmdOwner<DisplayHandler>(s)?.OnCameraRemoved(CreateCameraEventArgs(camera)));
        return InitCmdSignaler(e, owner, h);
    }

    /// <summary>
    /// Unsubscribes, drops the reference on the native handler and frees the handle and the block.
    /// </summary>
    internal static void DisplayHandlerSignaler_delete(DisplayHandlerSignaler* e)
    {
        var h = CmdHandler<hkVdbDisplayHandler>(e);
        hkVdbDisplayHandler_displayOptionsSet(h).Unsubscribe(e);
        hkVdbDisplayHandler_cameraAdded(h).Unsubscribe(e);
        hkVdbDisplayHandler_cameraRemoved(h).Unsubscribe(e);
        DeleteCmdSignaler(e, 104ul);
    }

    internal static DisplayOptionsSetEventArgs CreateDisplayOptionsSetArgs(hkVdbDisplayOptions* options)
    {
        var args = new DisplayOptionsSetEventArgs();
        args._DisplayOptions = CreateDisplayOptions(options);
        return args;
    }

    internal static DisplayOptions CreateDisplayOptions(hkVdbDisplayOptions* options)
    {
        var o = new DisplayOptions();
        o._Up = ReadVectorFromHkStorage(&options->m_up);
        return o;
    }

    internal static CameraEventArgs CreateCameraEventArgs(hkDisplayCamera* camera)
    {
        var args = new CameraEventArgs();
        args._Name = new string(camera->m_name);
        args._Culling = camera->m_culling;
        args._Projection = camera->m_projection;
        args._Handedness = camera->m_handedness;
        return args;
    }
}
