/*
 * Links a managed Client to a native client's connecting, connected, disconnecting and
 * disconnected signals, and turns native connection and server records into managed ConnectionInfo
 * and ServerInfo objects. ClientSignaler_new subscribes the block to all four signals and
 * ClientSignaler_delete unsubscribes the same four before freeing it, so each block must come from
 * new before it goes to delete.
 */
using Havok.Vdb;
using System.Net;

/// <summary>
/// Native counterpart of Client. The first 8 bytes hold a GCHandle to a WeakReference to the
/// client, the next 8 the native client it listens to.
/// </summary>
internal struct ClientSignaler
{
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The two 8-byte slots described on ClientSignaler; FreeNative below releases this many bytes.
    /// </summary>
    internal const ulong ClientSignalerSize = 16ul;

    internal static ClientSignaler* ClientSignaler_new(ClientSignaler* e, Client owner, hkVdbClient* client)
    {
        InitCmdSignaler(e, owner, client);
        // Each lambda gets the subscriber pointer e back as s and casts it to the signaler, so one
        // block serves all four signals.
        hkVdbClient_connecting(client).Subscribe(e, (s, c, use, connection, result) => RaiseClientConnecting((ClientSignaler*)s, c, use, connection, result));
        hkVdbClient_connected(client).Subscribe(e, (s, c, use, connection) => RaiseClientConnected((ClientSignaler*)s, c, use, connection));
        hkVdbClient_disconnecting(client).Subscribe(e, (s, c, use, connection, result) => RaiseClientDisconnecting((ClientSignaler*)s, c, use, connection, result));
        hkVdbClient_disconnected(client).Subscribe(e, (s, c, use, connection) => RaiseClientDisconnected((ClientSignaler*)s, c, use, connection));
        return e;
    }

    internal static void ClientSignaler_delete(ClientSignaler* e)
    {
        // The native client comes from the pointer slot after the handle; it must be the one
        // subscribed to in ClientSignaler_new, or the unsubscriptions below miss.
        var client = *((hkVdbClient**)e + 1);
        hkVdbClient_connecting(client).Unsubscribe(e);
        hkVdbClient_connected(client).Unsubscribe(e);
        hkVdbClient_disconnecting(client).Unsubscribe(e);
        hkVdbClient_disconnected(client).Unsubscribe(e);
        // The unsubscriptions come first so that no signal still refers to the block once it and
        // its handle are freed.
        FreeGcHandle((WeakRoot*)e);
        FreeNative(e, ClientSignalerSize);
    }

    /// <summary>
    /// A file stream reports its path, a network client its machine and port; any other
    /// connection reports ConnectionType.None.
    /// </summary>
    internal static ConnectionInfo CreateConnectionInfo(hkVdbConnection* connection)
    {
        var info = new ConnectionInfo();
        // The file-stream test runs first, so a connection that passes both tests is reported as a
        // file.
        if (IsFileStream(connection) != null)
        {
            info._ConnectionType = ConnectionType.File;
            info._FilePath = GetConnectionFilePath(connection);
        }
        else if (IsNetworkClient(connection) != null)
        {
            info._ConnectionType = ConnectionType.Network;
            info._MachineName = GetConnectionMachineName(connection);
            info._MachinePort = GetConnectionPort(connection);
        }
        return info;
    }

    /// <summary>
    /// Each string field is copied into a new managed string, so the result does not point into the
    /// native record.
    /// </summary>
    internal static ServerInfo CreateServerInfo(hkVdbServerInfo* server)
    {
        var info = new ServerInfo();
        info._Name = new string(server->m_name);
        info._Description = new string(server->m_description);
        info._IpAddress = new IPAddress(server->m_address);
        info._Port = server->m_port;
        info._Protocol = server->m_protocol;
        info._MinimumProtocol = server->m_minimumProtocol;
        info._SdkVersion = server->m_sdkVersion;
        info._PlatformString = new string(server->m_platform);
        info._CompilerString = new string(server->m_compiler);
        info._SizeOfPointer = server->m_sizeOfPointer;
        info._IsLittleEndian = server->m_isLittleEndian;
        return info;
    }
}
