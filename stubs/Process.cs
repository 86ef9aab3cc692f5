// Stand-in for the engine's native SDK, not the engine itself: the client's process, setup and
// object handlers. Each hands the commands hkVdbFeed queues to its subscribers, as native data
// that lives while the signal runs. The object handler follows the client's application
// connection to know whether objects can be tweaked.
using System;
using System.Collections.Generic;

/// <summary>
/// Each hkVdbFeed call reads the handler pointer at once and queues a closure. When the client's
/// queue runs that closure, it builds the command on its own stack and turns any strings into
/// native blocks with CmdString, collecting them in a list. It then fires the handler's signal with
/// a pointer to the command and frees the listed blocks with FreeCmd. The object handler is created
/// on its first request, and that request subscribes it to the client's connected and disconnected
/// signals. ObjectsDisposed releases the reference its lookup adds; when its closure runs, it fires
/// disposed once per id and then changed once. hkVdbProcessHandler_canTweakChanged only counts its
/// calls.
/// </summary>
internal struct hkVdbProcessHandler { }
internal struct hkVdbSetupHandler { }
internal struct hkVdbObjectHandler { }

internal unsafe struct hkVdbProcessCmd
{
    internal enum Kind { Registered, Updated, SelectionChanged, CategoryRegistered, CategoryUnregistered }
    internal Kind m_kind;
    internal int m_processId;
    internal int m_categoryId;
    internal bool m_selected;
    internal sbyte* m_name;
    internal hkReflect.RecordVar* m_options;
}

internal unsafe struct hkVdbSetupInfo { internal int m_protocol; internal int m_sdkVersion; internal sbyte* m_platform; }

internal unsafe struct hkVdbSetupCmd
{
    internal enum Kind { SetupInfo, ServerSettings, HeaderInfo }
    internal Kind m_kind;
    internal hkVdbSetupInfo m_client, m_server;
    internal int m_capabilities;
    internal hkReflect.RecordVar* m_settings;
    internal int m_movieMaxFrameCount;
    internal IntArrayView* m_movieEnabledProcessIds;
}

internal unsafe delegate void hkVdbProcessSlot(void* subscriber, hkVdbProcessCmd* cmd);
internal unsafe delegate void hkVdbSetupSlot(void* subscriber, hkVdbSetupCmd* cmd);
internal unsafe delegate void hkVdbObjectDisposedSlot(void* subscriber, ulong id);
internal unsafe delegate void hkVdbObjectsChangedSlot(void* subscriber);

internal sealed class hkVdbProcessHandlerStandIn : hkStandIn
{
    internal readonly hkStandInSignal<hkVdbProcessSlot> m_cmd = new hkStandInSignal<hkVdbProcessSlot>();
    internal int m_canTweakChanges;
}

internal sealed class hkVdbObjectHandlerStandIn : hkStandIn
{
    internal readonly hkStandInSignal<hkVdbObjectDisposedSlot> m_disposed = new hkStandInSignal<hkVdbObjectDisposedSlot>();
    internal readonly hkStandInSignal<hkVdbObjectsChangedSlot> m_changed = new hkStandInSignal<hkVdbObjectsChangedSlot>();
    internal bool m_canTweak;
}

internal sealed unsafe partial class hkVdbClientStandIn
{
    internal readonly IntPtr m_processHandler = (IntPtr)Module1.NewStandIn<hkVdbProcessHandler>(new hkVdbProcessHandlerStandIn());
    internal readonly IntPtr m_setupHandler = (IntPtr)Module1.NewStandIn<hkVdbSetupHandler>(new hkVdbCmdHandlerStandIn<hkVdbSetupSlot>());
    internal IntPtr m_objectHandler;
}

internal unsafe partial class Module1
{
    internal static hkVdbProcessHandler* hkVdbClient_getProcessHandler(hkVdbClient* client) => AddReference((hkVdbProcessHandler*)ClientStandIn(client).m_processHandler);
    internal static hkVdbSetupHandler* hkVdbClient_getSetupHandler(hkVdbClient* client) => AddReference((hkVdbSetupHandler*)ClientStandIn(client).m_setupHandler);

    /// <summary>
    /// Made on first use; from then on it can tweak objects while the client has an application
    /// connection.
    /// </summary>
    internal static hkVdbObjectHandler* hkVdbClient_getObjectHandler(hkVdbClient* client)
    {
        var c = ClientStandIn(client);
        if (c.m_objectHandler == IntPtr.Zero)
        {
            var h = new hkVdbObjectHandlerStandIn();
            c.m_objectHandler = (IntPtr)NewStandIn<hkVdbObjectHandler>(h);
            hkVdbClient_connected(client).Subscribe((void*)c.m_objectHandler, (s, cl, use, connection) => h.m_canTweak |= use == hkVdbConnectionUse.Enum.APPLICATION);
            hkVdbClient_disconnected(client).Subscribe((void*)c.m_objectHandler, (s, cl, use, connection) => h.m_canTweak &= use != hkVdbConnectionUse.Enum.APPLICATION);
        }
        return AddReference((hkVdbObjectHandler*)c.m_objectHandler);
    }

    internal static hkStandInSignal<hkVdbProcessSlot> hkVdbProcessHandler_cmd(hkVdbProcessHandler* h) => StandIn<hkVdbProcessHandlerStandIn>(h).m_cmd;
    internal static void hkVdbProcessHandler_canTweakChanged(hkVdbProcessHandler* h) => StandIn<hkVdbProcessHandlerStandIn>(h).m_canTweakChanges++;
    internal static hkStandInSignal<hkVdbSetupSlot> hkVdbSetupHandler_cmd(hkVdbSetupHandler* h) => StandIn<hkVdbCmdHandlerStandIn<hkVdbSetupSlot>>(h).m_received;
    internal static hkStandInSignal<hkVdbObjectDisposedSlot> hkVdbObjectHandler_disposed(hkVdbObjectHandler* h) => StandIn<hkVdbObjectHandlerStandIn>(h).m_disposed;
    internal static hkStandInSignal<hkVdbObjectsChangedSlot> hkVdbObjectHandler_changed(hkVdbObjectHandler* h) => StandIn<hkVdbObjectHandlerStandIn>(h).m_changed;
    internal static bool hkVdbObjectHandler_canTweakObjects(hkVdbObjectHandler* h) => StandIn<hkVdbObjectHandlerStandIn>(h).m_canTweak;
}

internal static unsafe partial class hkVdbFeed
{
    internal static void ProcessRegistered(hkVdbClient* client, int processId, string name, hkReflect.RecordVar* options) =>
        ProcessCmd(client, new hkVdbProcessCmd { m_kind = hkVdbProcessCmd.Kind.Registered, m_processId = processId, m_options = options }, name);
    internal static void ProcessUpdated(hkVdbClient* client, int processId, hkReflect.RecordVar* options) =>
        ProcessCmd(client, new hkVdbProcessCmd { m_kind = hkVdbProcessCmd.Kind.Updated, m_processId = processId, m_options = options }, null);
    internal static void ProcessSelectionChanged(hkVdbClient* client, int processId, bool selected) =>
        ProcessCmd(client, new hkVdbProcessCmd { m_kind = hkVdbProcessCmd.Kind.SelectionChanged, m_processId = processId, m_selected = selected }, null);
    internal static void CategoryRegistered(hkVdbClient* client, int processId, int categoryId, string name) =>
        ProcessCmd(client, new hkVdbProcessCmd { m_kind = hkVdbProcessCmd.Kind.CategoryRegistered, m_processId = processId, m_categoryId = categoryId }, name);
    internal static void CategoryUnregistered(hkVdbClient* client, int processId, int categoryId) =>
        ProcessCmd(client, new hkVdbProcessCmd { m_kind = hkVdbProcessCmd.Kind.CategoryUnregistered, m_processId = processId, m_categoryId = categoryId }, null);

    private static void ProcessCmd(hkVdbClient* client, hkVdbProcessCmd cmd, string name)
    {
        var h = (hkVdbProcessHandler*)Module1.ClientStandIn(client).m_processHandler;
        Queue(client, () =>
        {
            var mem = new List<IntPtr>();
            var c = cmd;
            c.m_name = CmdString(mem, name);
            var p = &c;
            Module1.hkVdbProcessHandler_cmd(h).Fire((s, slot) => slot((void*)s, p));
            FreeCmd(mem);
        });
    }

    internal static void SetupInfo(hkVdbClient* client, (int protocol, int sdkVersion, string platform) clientInfo, (int protocol, int sdkVersion, string platform) serverInfo, int capabilities)
    {
        SetupCmd(client, mem => new hkVdbSetupCmd { m_kind = hkVdbSetupCmd.Kind.SetupInfo, m_capabilities = capabilities,
            m_client = new hkVdbSetupInfo { m_protocol = clientInfo.protocol, m_sdkVersion = clientInfo.sdkVersion, m_platform = CmdString(mem, clientInfo.platform) },
            m_server = new hkVdbSetupInfo { m_protocol = serverInfo.protocol, m_sdkVersion = serverInfo.sdkVersion, m_platform = CmdString(mem, serverInfo.platform) } });
    }

    internal static void ServerSettings(hkVdbClient* client, hkReflect.RecordVar* settings) =>
        SetupCmd(client, mem => new hkVdbSetupCmd { m_kind = hkVdbSetupCmd.Kind.ServerSettings, m_settings = settings });

    internal static void HeaderInfo(hkVdbClient* client, int movieMaxFrameCount, IList<int> movieEnabledProcessIds) =>
        SetupCmd(client, mem => new hkVdbSetupCmd { m_kind = hkVdbSetupCmd.Kind.HeaderInfo, m_movieMaxFrameCount = movieMaxFrameCount, m_movieEnabledProcessIds = NewIntArray(movieEnabledProcessIds) });

    private static void SetupCmd(hkVdbClient* client, Func<List<IntPtr>, hkVdbSetupCmd> make)
    {
        var h = (hkVdbSetupHandler*)Module1.ClientStandIn(client).m_setupHandler;
        Queue(client, () =>
        {
            var mem = new List<IntPtr>();
            var c = make(mem);
            var p = &c;
            Module1.hkVdbSetupHandler_cmd(h).Fire((s, slot) => slot((void*)s, p));
            FreeCmd(mem);
        });
    }

    /// <summary>The objects are disposed one by one; then the handler signals that its objects changed.</summary>
    internal static void ObjectsDisposed(hkVdbClient* client, params ulong[] ids)
    {
        var h = Module1.hkVdbClient_getObjectHandler(client);
        Module1.ReleaseReference((hkReferencedObject*)h);
        Queue(client, () =>
        {
            foreach (var id in ids)
                Module1.hkVdbObjectHandler_disposed(h).Fire((s, slot) => slot((void*)s, id));
            Module1.hkVdbObjectHandler_changed(h).Fire((s, slot) => slot((void*)s));
        });
    }
}
