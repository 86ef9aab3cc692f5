/*
 * Relays playback, process, setup and object notifications from a client's native handlers to the
 * managed handlers. Each creator subscribes a callback that casts the block back to its signaler
 * type and calls a Raise function, which resolves the owner weakly and picks the event to raise
 * from the command's kind. The object signaler also follows the client's connect and disconnect
 * events and gathers disposed object ids in a managed registry until the native handler reports a
 * change, then hands them over as one batch. Each delete function unsubscribes every subscription
 * its creator made before the block is freed.
 */
using Havok.Vdb;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Native counterparts of the playback, process, setup and object handlers, laid out as the
/// command handlers' signalers: a GCHandle to a WeakReference to the managed handler, then the
/// native handler it listens to, with a reference of its own. The object handler's signaler then
/// holds a GCHandle to its DisposedObjectRegistry and the client whose connections it follows.
/// </summary>
internal struct PlaybackHandlerSignaler { }
internal struct ProcessHandlerSignaler { }
internal struct SetupHandlerSignaler { }
internal struct ObjectHandlerSignaler { }

/// <summary>
/// Native tweakers of the process options and of the server settings.
/// </summary>
internal struct NativeProcessOptionsTweaker { }
internal struct NativeServerSettingsTweaker { }

internal unsafe partial class Module1
{
    /// <summary>
    /// Process and setup blocks are just the two 8-byte slots InitCmdSignaler fills.
    /// </summary>
    internal const ulong ProcessHandlerSignalerSize = 16ul;
    internal const ulong SetupHandlerSignalerSize = 16ul;
    /// <summary>
    /// Four 8-byte slots: owner handle, native handler, registry handle at slot 2 and client
    /// pointer at slot 3.
    /// </summary>
    internal const ulong ObjectHandlerSignalerSize = 32ul;

    #region Playback
    internal static PlaybackHandlerSignaler* CreatePlaybackSignaler(PlaybackHandlerSignaler* e, PlaybackHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getPlaybackHandler(client);
        // The owner lookup happens in RaisePlaybackCmd, so it runs once per command.
        hkVdbPlaybackHandler_cmd(handler).Subscribe(e, (s, cmd) => RaisePlaybackCmd((PlaybackHandlerSignaler*)s, cmd));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void DeletePlaybackSignaler(PlaybackHandlerSignaler* e)
    {
        hkVdbPlaybackHandler_cmd(CmdHandler<hkVdbPlaybackHandler>(e)).Unsubscribe(e);
        // The playback block is freed as 88 bytes.
        DeleteCmdSignaler(e, 88ul);
    }

    /// <summary>
    /// A save request reports the connection it is for; a change reports both sides.
    /// </summary>
    internal static void RaisePlaybackCmd(PlaybackHandlerSignaler* e, hkVdbPlaybackCmd* cmd)
    {
        var h = CmdOwner<PlaybackHandler>(e);
        if (h == null)
            return;
        // Only Save is told apart; every other kind falls through to the info update, which reads
        // the previous and target snapshots.
        if (cmd->m_kind == hkVdbPlaybackCmd.Kind.Save)
        {
            // Enum fields are plain casts of the native values; the connection goes through
            // CreateConnectionInfo.
            h.OnPlaybackSave(new PlaybackSaveArgs { _Connection = CreateConnectionInfo(cmd->m_connection), _Action = (PlaybackSaveAction)cmd->m_saveAction,
                _StartFrame = cmd->m_startFrame, _EndFrame = cmd->m_endFrame });
            return;
        }
        // _FrameEnded is taken from the command itself, not from either snapshot.
        h.OnPlaybackInfoUpdated(new PlaybackInfoUpdatedArgs {
            _PreviousState = (PlaybackState)cmd->m_previous.m_state, _TargetState = (PlaybackState)cmd->m_target.m_state,
            _PreviousDirection = (PlaybackDirection)cmd->m_previous.m_direction, _TargetDirection = (PlaybackDirection)cmd->m_target.m_direction,
            _PreviousFlags = (PlaybackFlags)cmd->m_previous.m_flags, _TargetFlags = (PlaybackFlags)cmd->m_target.m_flags,
            _PreviousFrame = cmd->m_previous.m_frame, _TargetFrame = cmd->m_target.m_frame, _FrameEnded = cmd->m_frameEnded });
    }
    #endregion

    #region Process
    internal static ProcessHandlerSignaler* CreateProcessSignaler(ProcessHandlerSignaler* e, ProcessHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getProcessHandler(client);
        // As with playback, the callback leaves the owner lookup to RaiseProcessCmd.
        hkVdbProcessHandler_cmd(handler).Subscribe(e, (s, cmd) => RaiseProcessCmd((ProcessHandlerSignaler*)s, cmd));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void DeleteProcessSignaler(ProcessHandlerSignaler* e)
    {
        hkVdbProcessHandler_cmd(CmdHandler<hkVdbProcessHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, ProcessHandlerSignalerSize);
    }

    /// <summary>
    /// Tells the native process handler that whether objects can be tweaked has changed.
    /// </summary>
    internal static void SignalCanTweakChanged(ProcessHandlerSignaler* e) => hkVdbProcessHandler_canTweakChanged(CmdHandler<hkVdbProcessHandler>(e));

    internal static void RaiseProcessCmd(ProcessHandlerSignaler* e, hkVdbProcessCmd* cmd)
    {
        var h = CmdOwner<ProcessHandler>(e);
        if (h == null)
            return;
        // Kinds missing from the switch raise nothing.
        switch (cmd->m_kind)
        {
            case hkVdbProcessCmd.Kind.Registered:
                // Registered and Updated both wrap m_options with NativeObjectRecycler.Create;
                // registration also carries the process name.
                h.OnProcessRegistered(new ProcessRegisteredEventArgs { _ProcessId = cmd->m_processId, _Name = ReadUtf8String(cmd->m_name), _Options = NativeObjectRecycler.Create(cmd->m_options) });
                break;
            case hkVdbProcessCmd.Kind.Updated:
                h.OnProcessUpdated(new ProcessUpdatedEventArgs { _ProcessId = cmd->m_processId, _Options = NativeObjectRecycler.Create(cmd->m_options) });
                break;
            case hkVdbProcessCmd.Kind.SelectionChanged:
                h.OnProcessSelectionChanged(new ProcessSelectionChangedEventArgs { _ProcessId = cmd->m_processId, _Selected = cmd->m_selected });
                break;
            case hkVdbProcessCmd.Kind.CategoryRegistered:
                // Category commands carry both ids, so listeners get the category id together with
                // its process id.
                h.OnCategoryRegistered(new CategoryRegisteredEventArgs { _ProcessId = cmd->m_processId, _CategoryId = cmd->m_categoryId, _Name = ReadUtf8String(cmd->m_name) });
                break;
            case hkVdbProcessCmd.Kind.CategoryUnregistered:
                h.OnCategoryUnregistered(new CategoryUnregisteredEventArgs { _ProcessId = cmd->m_processId, _CategoryId = cmd->m_categoryId });
                break;
        }
    }
    #endregion

    #region Setup
    internal static SetupHandlerSignaler* CreateSetupSignaler(SetupHandlerSignaler* e, SetupHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getSetupHandler(client);
        hkVdbSetupHandler_cmd(handler).Subscribe(e, (s, cmd) => RaiseSetupCmd((SetupHandlerSignaler*)s, cmd));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void DeleteSetupSignaler(SetupHandlerSignaler* e)
    {
        hkVdbSetupHandler_cmd(CmdHandler<hkVdbSetupHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, SetupHandlerSignalerSize);
    }

    /// <summary>
    /// The handler keeps the latest setup and header arguments before its listeners are called.
    /// </summary>
    internal static void RaiseSetupCmd(SetupHandlerSignaler* e, hkVdbSetupCmd* cmd)
    {
        var h = CmdOwner<SetupHandler>(e);
        if (h == null)
            return;
        // Kinds other than the three below are ignored.
        switch (cmd->m_kind)
        {
            case hkVdbSetupCmd.Kind.SetupInfo:
                h.m_setupInfo = new SetupInfoUpdatedEventArgs { _ClientInfo = CreateSetupInfo(&cmd->m_client), _ServerInfo = CreateSetupInfo(&cmd->m_server), _Capabilities = (Capabilities)cmd->m_capabilities };
                h.OnSetupInfoUpdated(h.m_setupInfo);
                break;
            case hkVdbSetupCmd.Kind.ServerSettings:
                // Server settings, unlike the other two kinds, are not kept on the handler, only
                // raised.
                h.OnServerSettingsUpdated(new ServerSettingsUpdatedEventArgs { _Settings = NativeObjectRecycler.Create(cmd->m_settings) });
                break;
            case hkVdbSetupCmd.Kind.HeaderInfo:
                // The enabled process ids are converted with ReadIntListFromHk, the same reader
                // used for int-list properties.
                h.m_headerInfo = new HeaderInfoUpdatedEventArgs { _MovieMaxFrameCount = cmd->m_movieMaxFrameCount, _MovieEnabledProcessIds = ReadIntListFromHk(cmd->m_movieEnabledProcessIds) };
                h.OnHeaderInfoUpdated(h.m_headerInfo);
                break;
        }
    }

    internal static SetupInfo CreateSetupInfo(hkVdbSetupInfo* info)
    {
        // Client and server info both go through here, read from the command's m_client and
        // m_server.
        return new SetupInfo { _Protocol = info->m_protocol, _SdkVersion = info->m_sdkVersion, _PlatformString = ReadUtf8String(info->m_platform) };
    }
    #endregion

    #region Object
    internal static ObjectHandlerSignaler* CreateObjectHandlerSignaler(ObjectHandlerSignaler* e, ObjectHandler owner, hkVdbClient* client)
    {
        // Slots 2 and 3 are written before any subscription and slots 0 and 1 last, so the
        // registry handle is already in place when the disposed callback is subscribed.
        var handler = hkVdbClient_getObjectHandler(client);
        *((long*)e + 2) = (long)GCHandle.ToIntPtr(GCHandle.Alloc(new DisposedObjectRegistry()));
        *((hkVdbClient**)e + 3) = client;
        // Connect and disconnect share one callback; the client pointer kept in slot 3 lets the
        // delete function unsubscribe from the same client.
        hkVdbClient_connected(client).Subscribe(e, (s, c, use, connection) => OnObjectHandlerConnectionUse((ObjectHandlerSignaler*)s, c, use, connection));
        hkVdbClient_disconnected(client).Subscribe(e, (s, c, use, connection) => OnObjectHandlerConnectionUse((ObjectHandlerSignaler*)s, c, use, connection));
        // Disposals only append their id to the registry; nothing is raised until the changed
        // notification.
        hkVdbObjectHandler_disposed(handler).Subscribe(e, (s, id) => DisposedRegistry(s).m_ids.Add(id));
        hkVdbObjectHandler_changed(handler).Subscribe(e, s => RaiseObjectsChanged((ObjectHandlerSignaler*)s));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void DeleteObjectHandlerSignaler(ObjectHandlerSignaler* e)
    {
        // The client comes from slot 3, since this function gets no client argument.
        var client = *((hkVdbClient**)e + 3);
        hkVdbClient_connected(client).Unsubscribe(e);
        hkVdbClient_disconnected(client).Unsubscribe(e);
        hkVdbObjectHandler_disposed(CmdHandler<hkVdbObjectHandler>(e)).Unsubscribe(e);
        hkVdbObjectHandler_changed(CmdHandler<hkVdbObjectHandler>(e)).Unsubscribe(e);
        // The registry handle in slot 2 is freed while the block still exists; DeleteCmdSignaler
        // then frees the block.
        FreeDisposedRegistryHandle((RegistryRoot*)((long*)e + 2));
        DeleteCmdSignaler(e, ObjectHandlerSignalerSize);
    }

    /// <summary>
    /// Slot 2, the third 8-byte word, holds the registry's handle.
    /// </summary>
    private static DisposedObjectRegistry DisposedRegistry(void* e) => GetDisposedRegistryTarget((RegistryRoot*)((long*)e + 2));

    /// <summary>
    /// Reports whether objects can be tweaked, as the native object handler sees it once the
    /// application connection changed. The second argument is not read.
    /// </summary>
    internal static void HandleObjectHandlerConnection(ObjectHandlerSignaler* e, long reserved)
    {
        // With the owner gone, the null-conditional call skips the native canTweakObjects query as
        // well.
        CmdOwner<ObjectHandler>(e)?.OnCanTweakObjectsChanged(hkVdbObjectHandler_canTweakObjects(CmdHandler<hkVdbObjectHandler>(e)));
    }

    /// <summary>
    /// Reports the objects disposed since the last report as one ObjectsDisposedEvent; nothing
    /// when none was.
    /// </summary>
    internal static void RaiseObjectsChanged(ObjectHandlerSignaler* e)
    {
        // For ids 5 and 9 disposed since the last change, one event carries the list [5, 9]; the
        // registry then gets a fresh list, so the event keeps the old list while later ids go to
        // the new one.
        var registry = DisposedRegistry(e);
        if (registry.m_ids.Count == 0)
            return;
        var args = new ObjectsChangedEventArgs();
        args._Events.Add(new ObjectsDisposedEvent { _Ids = registry.m_ids });
        // The ids are taken off the registry before the owner lookup, so with the owner gone they
        // are dropped.
        registry.m_ids = new List<ulong>();
        CmdOwner<ObjectHandler>(e)?.OnObjectsChanged(args);
    }
    #endregion
}
