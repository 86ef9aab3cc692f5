using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using Havok.Vdb;
using Xunit;

public unsafe class ClientTests
{
    // Client's constructor builds WPF parts that Mono lacks, so the client is assembled one step
    // below: its event sources and stand-in native client, joined by the project's own signaler.
    static Client ClientOn(hkVdbClient* native)
    {
        // No constructor runs here and every field starts at its default, so each field the tests
        // rely on has to be set below.
        var client = (Client)FormatterServices.GetUninitializedObject(typeof(Client));
        foreach (var name in new[] { "Connecting", "Connected", "Disconnecting", "Disconnected" })
            typeof(Client).GetField(name).SetValue(client, new ConnectionEventSource());
        // The IL stores the native pointer into the non-public m_client field; passing true for
        // skipVisibility is what lets the method reach that field.
        var setClient = new DynamicMethod("SetClient", null, new[] { typeof(Client), typeof(IntPtr) }, typeof(Client), true);
        var il = setClient.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Stfld, typeof(Client).GetField("m_client", BindingFlags.NonPublic | BindingFlags.Instance));
        il.Emit(OpCodes.Ret);
        setClient.Invoke(null, new object[] { client, (IntPtr)native });
        // Stops the runtime from finalizing a client whose constructor never ran.
        GC.SuppressFinalize(client);
        Module1.ClientSignaler_new((ClientSignaler*)Module1.AllocateNative(Module1.ClientSignalerSize), client, native);
        return client;
    }

    [Fact]
    public void ConnectingToAFileRaisesEachEventOnceWithItsPathAndAMissingFileNone()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var client = ClientOn(native);
        var seen = new List<string>();
        client.Connecting.Event += (c, info) => seen.Add("connecting " + info.ConnectionType + " " + info.FilePath);
        client.Connected.Event += (c, info) => seen.Add("connected " + info.ConnectionType + " " + info.FilePath);
        client.Disconnecting.Event += (c, info) => seen.Add("disconnecting " + info.ConnectionType);
        client.Disconnected.Event += (c, info) => seen.Add("disconnected " + info.ConnectionType);
        // GetTempFileName creates the file, so this path exists while the ".missing" one does not.
        var path = Path.GetTempFileName();

        // The failed connect must throw before any event is raised: the list checked below holds
        // only one "connecting" entry.
        Assert.Throws<FileNotFoundException>(() => client.ConnectToFile(path + ".missing"));
        client.ConnectToFile(path);
        Assert.Equal(ConnectionType.File, client.ConnectedSource);
        client.Disconnect();

        Assert.Equal(new[] { "connecting File " + path, "connected File " + path, "disconnecting File", "disconnected File" }, seen);
        // After Disconnect the source reads as None again.
        Assert.Equal(ConnectionType.None, client.ConnectedSource);
    }

    [Fact]
    public void ANetworkConnectionReportsItsMachineAndPort()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var client = ClientOn(native);
        ConnectionInfo connected = null;
        client.Connected.Event += (c, info) => connected = info;

        client.ConnectToNetwork("devkit", 25001);

        Assert.Equal(ConnectionType.Network, client.ConnectedSource);
        Assert.Equal(ConnectionType.Network, connected.ConnectionType);
        Assert.Equal("devkit", connected.MachineName);
        Assert.Equal(25001, connected.MachinePort);
        Assert.Null(connected.FilePath);
    }

    [Fact]
    public void ConnectedSourceFollowsNoOpConnectionsAndRefusesUnknownOnes()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var client = ClientOn(native);
        var file = Module1.NewConnection(new hkVdbConnectionStandIn { m_kind = hkVdbConnectionStandIn.Kind.File, m_filePath = "a.hkm" });
        // A no-op connection that points on to the file connection through m_next.
        var noOp = new hkVdbConnectionStandIn { m_kind = hkVdbConnectionStandIn.Kind.NoOp, m_next = (IntPtr)file };
        Module1.ClientStandIn(native).m_connections[hkVdbConnectionUse.Enum.SOURCE] = (IntPtr)Module1.NewConnection(noOp);

        // The connected source is taken from the connection the no-op one points to.
        Assert.Equal(ConnectionType.File, client.ConnectedSource);

        noOp.m_kind = (hkVdbConnectionStandIn.Kind)7;
        Assert.Throws<InvalidOperationException>(() => client.ConnectedSource);
    }

    [Fact]
    public void DiscoveredServersAreBuiltFromTheRecordsHeardOnTheDiscoveryPort()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var client = ClientOn(native);
        client.EnableServerDiscovery(15001);
        // The advertisement arrives on the same port that discovery listens on.
        hkVdbFeed.ServerAdvertised(native, 15001, "Game", "Level 1", IPAddress.Parse("10.1.2.3"), 25001, 7, 5, 20240, "x64", "msvc", 8, true);

        var server = Assert.Single(client.DiscoveredServers);

        Assert.Equal("Game (10.1.2.3:25001)", server.ToString());
        Assert.Equal("Level 1", server.Description);
        // The values are boxed and compared as objects, where an int 8 does not equal a byte 8, so
        // SizeOfPointer is expected as a byte.
        Assert.Equal(new object[] { 7, 5, 20240, "x64", "msvc", (byte)8, true },
            new object[] { server.Protocol, server.MinimumProtocol, server.SdkVersion, server.PlatformString, server.CompilerString, server.SizeOfPointer, server.IsLittleEndian });
    }

    [Fact]
    public void ProcessHandsOnWhatWasFedAndReportsTheFrameState()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var client = ClientOn(native);
        hkVdbFeed.DisplayOptionsSet(native, 0f, 1f, 0f);

        // Process runs the work the feed queued, so the display options are handed on here.
        Assert.Equal(FrameState.Completed, client.Process());
        Assert.Equal(FrameState.Completed, client.FrameState);
        Assert.Equal(FrameState.NotStarted, client.Process(0));
    }
}
