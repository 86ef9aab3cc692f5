/*
 * Checks playback, process, setup and object handlers on a native client. Each test attaches
 * handlers, feeds commands or queues connection calls through hkVdbFeed, runs one step through the
 * Step helper, then asserts on captured event arguments or handler state. Some tests inspect
 * native handler state through Module1 views, such as full-update frames or can-tweak change
 * counts. PlaybackInfoUpdatedArgs flag helpers are tested directly on hand-built arguments. The
 * last test disposes every handler twice and checks that nothing is heard afterwards.
 */
using System;
using System.Collections.Generic;
using Havok.Vdb;
using Xunit;

public unsafe class HandlerTests
{
    static void Step(hkVdbClient* c) => Module1.hkVdbClient_step(c, 0);
    /// <summary>
    /// Reads the count of can-tweak changes seen by the client's native process handler, through
    /// ClientStandIn and StandIn.
    /// </summary>
    static int TweakChanges(hkVdbClient* c) => Module1.StandIn<hkVdbProcessHandlerStandIn>((void*)Module1.ClientStandIn(c).m_processHandler).m_canTweakChanges;

    [Fact]
    public void APlaybackChangeReachesPlaybackInfoUpdatedWithBothSides()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new PlaybackHandler(c);
        var seen = new List<PlaybackInfoUpdatedArgs>();
        h.PlaybackInfoUpdated.Event += (s, a) => seen.Add(a);
        // Two changes are fed, and the second event's previous side is the first change's target.
        // It goes from Playing, Backward, Recording and 12 to Paused, Forward, Scrubbing and 9;
        // CurrentFrame then follows the target, 9.
        hkVdbFeed.PlaybackChanged(c, (int)PlaybackState.Playing, (int)PlaybackDirection.Backward, (uint)PlaybackFlags.Recording, 12, true);
        hkVdbFeed.PlaybackChanged(c, (int)PlaybackState.Paused, (int)PlaybackDirection.Forward, (uint)PlaybackFlags.Scrubbing, 9, false);
        Step(c);

        Assert.Equal(2, seen.Count);
        var a = seen[1];
        Assert.Equal(new object[] { PlaybackState.Playing, PlaybackState.Paused, PlaybackDirection.Backward, PlaybackDirection.Forward, PlaybackFlags.Recording, PlaybackFlags.Scrubbing, 12L, 9L },
            new object[] { a.PreviousState, a.TargetState, a.PreviousDirection, a.TargetDirection, a.PreviousFlags, a.TargetFlags, a.PreviousFrame, a.TargetFrame });
        Assert.Equal(9L, h.CurrentFrame);
    }

    [Fact]
    public void ASaveRequestReachesPlaybackSaveWithItsConnectionAndRange()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new PlaybackHandler(c);
        PlaybackSaveArgs a = null;
        h.PlaybackSave.Event += (s, args) => a = args;
        // Connecting over the network before the save request gives the save arguments a Network
        // connection named "devkit".
        Module1.hkVdbClient_connectToNetwork(c, "devkit", 25001);
        hkVdbFeed.PlaybackSave(c, (int)PlaybackSaveAction.Discard, 3, 40);
        Step(c);

        Assert.Equal(new object[] { ConnectionType.Network, "devkit", PlaybackSaveAction.Discard, 3L, 40L },
            new object[] { a.Connection.ConnectionType, a.Connection.MachineName, a.Action, a.StartFrame, a.EndFrame });
    }

    [Fact]
    public void IsPartialHoldsForAMissingOrFlaggedFrameOnly()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new PlaybackHandler(c);
        // Frame 1 is fed with zero flags and frame 2 with the top bit set. Frame 3 is never fed,
        // and IsPartial holds for both 2 and 3.
        hkVdbFeed.Frame(c, 1, 0);
        hkVdbFeed.Frame(c, 2, 0x80000000u);
        Step(c);

        Assert.False(h.IsPartial(1));
        Assert.True(h.IsPartial(2));
        Assert.True(h.IsPartial(3));
    }

    [Fact]
    public void ResumeRunsTheFullUpdateThatSuspensionSkipped()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new PlaybackHandler(c);
        // The list of frames the native playback handler gave a full update. Setting frame 4
        // records 4. While updates are suspended, the fed change to 6 and the set to 7 record
        // nothing. Resuming records the current frame, 7.
        var updates = Module1.PlaybackStandIn((hkVdbPlaybackHandler*)Module1.ClientStandIn(c).m_playbackHandler).m_fullUpdates;
        h.CurrentFrame = 4;
        h.SuspendExpensiveFrameUpdates();
        hkVdbFeed.PlaybackChanged(c, (int)PlaybackState.Paused, (int)PlaybackDirection.Forward, 0, 6, false);
        Step(c);
        h.CurrentFrame = 7;

        Assert.Equal(7L, h.CurrentFrame);
        Assert.Equal(new[] { 4L }, updates);
        h.ResumeNormalFrameUpdates();
        Assert.Equal(new[] { 4L, 7L }, updates);
    }

    [Fact]
    public void FlagEdgesNeedEveryBitOfTheFlagClearOnTheOtherSide()
    {
        // Previous holds Recording and target holds Scrubbing. For the combined mask, neither a
        // set nor a clear edge holds, because each side keeps one of the two bits. FlagChanged
        // still holds because the masked bits differ.
        var both = PlaybackFlags.Recording | PlaybackFlags.Scrubbing;
        var a = new PlaybackInfoUpdatedArgs { _PreviousFlags = PlaybackFlags.Recording, _TargetFlags = PlaybackFlags.Scrubbing };
        Assert.False(a.FlagWasSet(both));
        Assert.False(a.FlagWasCleared(both));
        Assert.True(a.FlagChanged(both));
        Assert.True(a.FlagWasSet(PlaybackFlags.Scrubbing));
        Assert.True(a.FlagWasCleared(PlaybackFlags.Recording));
        // Identical flags on both sides give no set, clear or change for any mask.
        var same = new PlaybackInfoUpdatedArgs { _PreviousFlags = both, _TargetFlags = both };
        Assert.False(same.FlagWasSet(PlaybackFlags.Recording) || same.FlagWasCleared(PlaybackFlags.Recording) || same.FlagChanged(both));
    }

    [Fact]
    public void AProcessRegistrationAndACategoryUnregistrationReachTheirEvents()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new ProcessHandler(c, new ObjectHandler(c));
        ProcessRegisteredEventArgs registered = null;
        CategoryUnregisteredEventArgs unregistered = null;
        h.ProcessRegistered.Event += (s, a) => registered = a;
        h.CategoryUnregistered.Event += (s, a) => unregistered = a;
        // The process options arrive as a record, whose "Wireframe" value is read back through
        // Properties.
        hkVdbFeed.ProcessRegistered(c, 3, "Rigid Bodies", hkVdbFeed.NewRecord("ProcessOptions", ("Wireframe", true)));
        hkVdbFeed.CategoryUnregistered(c, 3, 11);
        Step(c);

        Assert.Equal(new object[] { 3, "Rigid Bodies", true }, new object[] { registered.ProcessId, registered.Name, registered.Options.Properties["Wireframe"].Value });
        Assert.Equal(new[] { 3, 11 }, new[] { unregistered.ProcessId, unregistered.CategoryId });
    }

    [Fact]
    public void SetupSettingsAndHeaderInfoReachTheirEventsAndAreKept()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new SetupHandler(c, new ObjectHandler(c));
        var seen = new List<object>();
        h.SetupInfoUpdated.Event += (s, a) => seen.Add(a);
        h.ServerSettingsUpdated.Event += (s, a) => seen.Add(a.Settings.Properties["Port"].Value);
        h.HeaderInfoUpdated.Event += (s, a) => seen.Add(a);
        // Client and server info are each fed as a protocol, SDK version and platform string. The
        // capabilities value is cast to Capabilities unchanged.
        hkVdbFeed.SetupInfo(c, (7, 20240, "x64"), (6, 20231, "arm64"), 5);
        hkVdbFeed.ServerSettings(c, hkVdbFeed.NewRecord("ServerSettings", ("Port", 25001)));
        hkVdbFeed.HeaderInfo(c, 600, new[] { 2, 9 });
        Step(c);

        // The events come in feed order, and their setup and header arguments equal the values the
        // handler keeps.
        Assert.Equal(new object[] { h.SetupInfo, 25001, h.HeaderInfo }, seen);
        var i = h.SetupInfo;
        Assert.Equal(new object[] { 7, 20240, "x64", 6, "arm64", (Capabilities)5 },
            new object[] { i.ClientInfo.Protocol, i.ClientInfo.SdkVersion, i.ClientInfo.PlatformString, i.ServerInfo.Protocol, i.ServerInfo.PlatformString, i.Capabilities });
        Assert.Equal(600, h.HeaderInfo.MovieMaxFrameCount);
        Assert.Equal(new[] { 2, 9 }, h.HeaderInfo.MovieEnabledProcessIds);
    }

    [Fact]
    public void OnlyTheApplicationConnectionReachesCanTweakObjectsChangedAndTheProcessHandler()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var objects = new ObjectHandler(c);
        var processes = new ProcessHandler(c, objects);
        var seen = new List<bool>();
        objects.CanTweakObjectsChanged.Event += (s, can) => seen.Add(can);
        // Connect and disconnect are queued to run during the step. CanTweakObjectsChanged is
        // raised true and then false, and the process handler counts both changes.
        hkVdbFeed.Queue(c, () => Module1.hkVdbClient_connectToNetwork(c, "devkit", 25001));
        hkVdbFeed.Queue(c, () => Module1.hkVdbClient_disconnect(c));
        Step(c);

        Assert.Equal(new[] { true, false }, seen);
        Assert.Equal(2, TweakChanges(c));
    }

    [Fact]
    public void DisposedIdsReachObjectsChangedOncePerReport()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var h = new ObjectHandler(c);
        var seen = new List<IList<ulong>>();
        // Each report raises one ObjectsChanged with a single ObjectsDisposedEvent carrying that
        // report's ids.
        h.ObjectsChanged.Event += (s, a) => seen.Add(((ObjectsDisposedEvent)Assert.Single(a.Events)).Ids);
        hkVdbFeed.ObjectsDisposed(c, 5, 9);
        hkVdbFeed.ObjectsDisposed(c, 2);
        Step(c);

        Assert.Equal(new[] { new ulong[] { 5, 9 }, new ulong[] { 2 } }, seen);
    }

    [Fact]
    public void DisposedHandlersHearNothingAndASecondDisposeDoesNothing()
    {
        var c = Module1.hkVdbClient_new(null, null);
        var objects = new ObjectHandler(c);
        var processes = new ProcessHandler(c, objects);
        var playback = new PlaybackHandler(c);
        var setup = new SetupHandler(c, objects);
        // The process handler is disposed before connecting, so its tweak-change count stays 0.
        processes.Dispose();
        processes.Dispose();
        Module1.hkVdbClient_connectToNetwork(c, "devkit", 25001);
        Assert.Equal(0, TweakChanges(c));

        var heard = 0;
        objects.ObjectsChanged.Event += (s, a) => heard++;
        objects.CanTweakObjectsChanged.Event += (s, a) => heard++;
        playback.PlaybackInfoUpdated.Event += (s, a) => heard++;
        setup.HeaderInfoUpdated.Event += (s, a) => heard++;
        // Each handler is disposed twice in this order. After that, the fed commands and the
        // queued disconnect must raise nothing.
        foreach (var d in new IDisposable[] { playback, setup, objects, playback, setup, objects })
            d.Dispose();
        hkVdbFeed.ObjectsDisposed(c, 1);
        hkVdbFeed.PlaybackChanged(c, 1, 0, 0, 2, false);
        hkVdbFeed.HeaderInfo(c, 1, new int[0]);
        hkVdbFeed.Queue(c, () => Module1.hkVdbClient_disconnect(c));
        Step(c);
        Assert.Equal(0, heard);
    }
}
