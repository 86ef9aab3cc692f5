// Stand-in for the engine's native visual-debugger client (hkVdbClient), not the engine itself:
// its connections, connection signals, server discovery and the step that hands queued commands
// to the subscribers. No game or capture exists here: commands arrive through hkVdbFeed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

internal struct hkVdbClient { }
internal struct hkVdbConnection { }
internal struct hkVdbNoOpConnection { }
internal struct hkVdbSignalResult { }
internal struct hkAsyncThreadPool { }
internal struct hkTaskQueue { }

internal struct hkVdbConnectionUse
{
    internal enum Enum { SOURCE, APPLICATION, CALLING_THREAD }
}

/// <summary>
/// One server heard by discovery. The strings are owned by the stand-in client.
/// </summary>
internal unsafe struct hkVdbServerInfo
{
    internal sbyte* m_name;
    internal sbyte* m_description;
    internal uint m_address;
    internal ushort m_port;
    internal int m_protocol;
    internal int m_minimumProtocol;
    internal int m_sdkVersion;
    internal sbyte* m_platform;
    internal sbyte* m_compiler;
    internal byte m_sizeOfPointer;
    internal bool m_isLittleEndian;
}

internal unsafe delegate void hkVdbConnectingSlot(void* subscriber, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection, hkVdbSignalResult* result);
internal unsafe delegate void hkVdbConnectedSlot(void* subscriber, hkVdbClient* client, hkVdbConnectionUse.Enum use, hkVdbConnection* connection);

internal sealed class hkVdbConnectionStandIn : hkStandIn
{
    internal enum Kind { File, Network, NoOp }
    internal Kind m_kind;
    internal string m_filePath;
    internal string m_machineName;
    internal ushort m_port;
    internal IntPtr m_next;
}

internal sealed partial class hkVdbClientStandIn : hkStandIn
{
    internal readonly Queue<Action> m_commands = new Queue<Action>();
    internal int m_frameStatus;
    internal float m_cmdInputBufferDuration;
    internal readonly Dictionary<hkVdbConnectionUse.Enum, IntPtr> m_connections = new Dictionary<hkVdbConnectionUse.Enum, IntPtr>();
    internal readonly hkStandInSignal<hkVdbConnectingSlot> m_connecting = new hkStandInSignal<hkVdbConnectingSlot>();
    internal readonly hkStandInSignal<hkVdbConnectedSlot> m_connected = new hkStandInSignal<hkVdbConnectedSlot>();
    internal readonly hkStandInSignal<hkVdbConnectingSlot> m_disconnecting = new hkStandInSignal<hkVdbConnectingSlot>();
    internal readonly hkStandInSignal<hkVdbConnectedSlot> m_disconnected = new hkStandInSignal<hkVdbConnectedSlot>();
    internal int m_discoveryPort = -1;
    internal readonly List<IntPtr> m_servers = new List<IntPtr>();
}

internal unsafe partial class Module1
{
    internal static hkAsyncThreadPool* hkAsyncThreadPool_new() => NewStandIn<hkAsyncThreadPool>(new hkStandIn());
    internal static hkTaskQueue* hkTaskQueue_new() => NewStandIn<hkTaskQueue>(new hkStandIn());

    internal static hkVdbClient* hkVdbClient_new(hkAsyncThreadPool* threadPool, hkTaskQueue* taskQueue)
    {
        return NewStandIn<hkVdbClient>(new hkVdbClientStandIn());
    }

    internal static hkVdbClientStandIn ClientStandIn(hkVdbClient* client) => StandIn<hkVdbClientStandIn>(client);

    internal static hkStandInSignal<hkVdbConnectingSlot> hkVdbClient_connecting(hkVdbClient* client) => ClientStandIn(client).m_connecting;
    internal static hkStandInSignal<hkVdbConnectedSlot> hkVdbClient_connected(hkVdbClient* client) => ClientStandIn(client).m_connected;
    internal static hkStandInSignal<hkVdbConnectingSlot> hkVdbClient_disconnecting(hkVdbClient* client) => ClientStandIn(client).m_disconnecting;
    internal static hkStandInSignal<hkVdbConnectedSlot> hkVdbClient_disconnected(hkVdbClient* client) => ClientStandIn(client).m_disconnected;

    internal static hkVdbConnection* NewConnection(hkVdbConnectionStandIn state) => NewStandIn<hkVdbConnection>(state);

    internal static void hkVdbClient_connectToNetwork(hkVdbClient* client, string machineName, ushort port)
    {
        // This stub opens no socket and resolves no name: the connections only record machineName
        // and port, so any host and port succeed, where a real network client would first have to
        // reach a server.
        Connect(client, hkVdbConnectionStandIn.Kind.Network, null, machineName, port);
    }

    /// <summary>False, with no connection made, when the capture file does not exist.</summary>
    internal static bool hkVdbClient_connectToFile(hkVdbClient* client, string filePath)
    {
        if (!File.Exists(filePath))
            return false;
        // Only the file's existence is checked. The stub never opens or reads the capture, so its
        // contents produce no commands.
        Connect(client, hkVdbConnectionStandIn.Kind.File, filePath, null, 0);
        return true;
    }

    /// <summary>A connection is made for each use: the source, the application and the calling thread.</summary>
    private static readonly hkVdbConnectionUse.Enum[] s_connectionUses = { hkVdbConnectionUse.Enum.SOURCE, hkVdbConnectionUse.Enum.APPLICATION, hkVdbConnectionUse.Enum.CALLING_THREAD };

    private static void Connect(hkVdbClient* client, hkVdbConnectionStandIn.Kind kind, string filePath, string machineName, ushort port)
    {
        hkVdbClient_disconnect(client);
        var c = ClientStandIn(client);
        foreach (var use in s_connectionUses)
            c.m_connections[use] = (IntPtr)NewConnection(new hkVdbConnectionStandIn { m_kind = kind, m_filePath = filePath, m_machineName = machineName, m_port = port });
        hkVdbSignalResult* result = stackalloc hkVdbSignalResult[1];
        foreach (var use in s_connectionUses)
            c.m_connecting.Fire((s, slot) => slot((void*)s, client, use, (hkVdbConnection*)c.m_connections[use], result));
        foreach (var use in s_connectionUses)
            c.m_connected.Fire((s, slot) => slot((void*)s, client, use, (hkVdbConnection*)c.m_connections[use]));
    }

    internal static void hkVdbClient_disconnect(hkVdbClient* client)
    {
        var c = ClientStandIn(client);
        hkVdbSignalResult* result = stackalloc hkVdbSignalResult[1];
        var uses = new List<hkVdbConnectionUse.Enum>(c.m_connections.Keys);
        foreach (var use in uses)
            c.m_disconnecting.Fire((s, slot) => slot((void*)s, client, use, (hkVdbConnection*)c.m_connections[use], result));
        foreach (var use in uses)
            c.m_disconnected.Fire((s, slot) => slot((void*)s, client, use, (hkVdbConnection*)c.m_connections[use]));
        foreach (var use in uses)
            ReleaseReference((hkReferencedObject*)c.m_connections[use]);
        c.m_connections.Clear();
    }

    internal static hkVdbConnection* GetFirstConnection(hkVdbClient* client, hkVdbConnectionUse.Enum use)
    {
        IntPtr p;
        return ClientStandIn(client).m_connections.TryGetValue(use, out p) ? (hkVdbConnection*)p : null;
    }

    internal static hkVdbConnection* hkVdbClient_getConnection(hkVdbClient* client, hkVdbConnectionUse.Enum use) => GetFirstConnection(client, use);

    internal static hkVdbConnectionStandIn ConnectionStandIn(void* connection) => StandIn<hkVdbConnectionStandIn>(connection);

    internal static hkVdbConnection* IsFileStream(hkVdbConnection* c) => ConnectionStandIn(c).m_kind == hkVdbConnectionStandIn.Kind.File ? c : null;
    internal static hkVdbConnection* IsNetworkClient(hkVdbConnection* c) => ConnectionStandIn(c).m_kind == hkVdbConnectionStandIn.Kind.Network ? c : null;
    internal static hkVdbNoOpConnection* IsNoOp(hkVdbConnection* c) => ConnectionStandIn(c).m_kind == hkVdbConnectionStandIn.Kind.NoOp ? (hkVdbNoOpConnection*)c : null;
    internal static hkVdbConnection* GetNextConnection(hkVdbNoOpConnection* c) => (hkVdbConnection*)ConnectionStandIn(c).m_next;
    /// <summary>A file or network connection carries its transport; a no-op connection has none.</summary>
    internal static void* hkVdbConnection_getTransport(hkVdbConnection* c) => IsNoOp(c) != null ? null : c;
    internal static string GetConnectionFilePath(hkVdbConnection* c) => ConnectionStandIn(c).m_filePath;
    internal static string GetConnectionMachineName(hkVdbConnection* c) => ConnectionStandIn(c).m_machineName;
    internal static ushort GetConnectionPort(hkVdbConnection* c) => ConnectionStandIn(c).m_port;

    internal static int GetFrameStatus(hkVdbClient* client) => ClientStandIn(client).m_frameStatus;
    internal static float GetCommandInputBufferDuration(hkVdbClient* client) => ClientStandIn(client).m_cmdInputBufferDuration;

    /// <summary>
    /// Hands every queued command to the subscribers, in order. The frame status is 2 (completed)
    /// when a command was handed, else 0 (not started). The timeout is not waited on: nothing
    /// arrives while the step runs.
    /// </summary>
    internal static int hkVdbClient_step(hkVdbClient* client, int timeoutMs)
    {
        var c = ClientStandIn(client);
        var handed = c.m_commands.Count > 0;
        while (c.m_commands.Count > 0)
            c.m_commands.Dequeue()();
        c.m_frameStatus = handed ? 2 : 0;
        return c.m_frameStatus;
    }

    internal static void hkVdbClient_enableServerDiscovery(hkVdbClient* client, ushort port, int intervalMs)
    {
        var c = ClientStandIn(client);
        // Discovery here only records the port and clears the list. intervalMs is ignored and
        // nothing listens on the network, so servers appear only through
        // hkVdbFeed.ServerAdvertised on this same port.
        c.m_discoveryPort = port;
        c.m_servers.Clear();
    }

    internal static int hkVdbClient_getNumDiscoveredServers(hkVdbClient* client) => ClientStandIn(client).m_servers.Count;
    internal static hkVdbServerInfo* hkVdbClient_getDiscoveredServer(hkVdbClient* client, int i) => (hkVdbServerInfo*)ClientStandIn(client).m_servers[i];
}

/// <summary>
/// The stand-in's input: what a game or a capture file would send. Each call queues one command
/// that the client's next step hands to the subscribers.
/// </summary>
internal static unsafe partial class hkVdbFeed
{
    internal static void Queue(hkVdbClient* client, Action command)
    {
        Module1.ClientStandIn(client).m_commands.Enqueue(command);
    }

    internal static void InputBufferDuration(hkVdbClient* client, float ms)
    {
        Module1.ClientStandIn(client).m_cmdInputBufferDuration = ms;
    }

    /// <summary>
    /// A server's advertisement on a port. Only discovery enabled on that port hears it.
    /// </summary>
    internal static void ServerAdvertised(hkVdbClient* client, ushort discoveryPort, string name, string description, IPAddress address, ushort port,
        int protocol, int minimumProtocol, int sdkVersion, string platform, string compiler, byte sizeOfPointer, bool isLittleEndian)
    {
        var c = Module1.ClientStandIn(client);
        if (c.m_discoveryPort != discoveryPort)
            return;
        var info = (hkVdbServerInfo*)Module1.AllocateNative((ulong)sizeof(hkVdbServerInfo));
        info->m_name = (sbyte*)Marshal.StringToHGlobalAnsi(name);
        info->m_description = (sbyte*)Marshal.StringToHGlobalAnsi(description);
        info->m_address = BitConverter.ToUInt32(address.GetAddressBytes(), 0);
        info->m_port = port;
        info->m_protocol = protocol;
        info->m_minimumProtocol = minimumProtocol;
        info->m_sdkVersion = sdkVersion;
        info->m_platform = (sbyte*)Marshal.StringToHGlobalAnsi(platform);
        info->m_compiler = (sbyte*)Marshal.StringToHGlobalAnsi(compiler);
        info->m_sizeOfPointer = sizeOfPointer;
        info->m_isLittleEndian = isLittleEndian;
        c.m_servers.Add((IntPtr)info);
    }
}
