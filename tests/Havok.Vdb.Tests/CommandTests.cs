/*
 * Checks that commands fed into a native client reach the matching managed handler events with
 * every field intact. Most tests follow the same order: create a client with hkVdbClient_new,
 * attach a handler, subscribe to its event, feed a command through hkVdbFeed, call
 * hkVdbClient_step, then assert on the captured arguments. Payloads arrive as streams and are
 * compared after ReadAll copies them out. One test exercises the native stream type on its own.
 * Another checks that disposed handlers, each disposed twice, raise nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Havok.Vdb;
using Xunit;

public unsafe class CommandTests
{
    /// <summary>
    /// Copies the stream from its current position into a new MemoryStream, so a payload stream can
    /// be compared to a plain byte array.
    /// </summary>
    static byte[] ReadAll(Stream s)
    {
        var m = new MemoryStream();
        s.CopyTo(m);
        return m.ToArray();
    }

    [Fact]
    public void ACustomCommandReachesItsEventWithItsBytes()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new CustomHandler(client);
        CustomCmdReceivedArgs got = null;
        handler.CustomCmdReceived.Event += (h, a) => got = a;

        hkVdbFeed.CustomCmd(client, 7, 300, new byte[] { 1, 2, 3 });
        // The assertions read got only after this step, so the fed command has to be delivered by
        // it; got stays null until then.
        Module1.hkVdbClient_step(client, 0);

        // The custom type 300 is outside the byte range, so it is compared as a ushort; the tuple
        // checks both fields in one assertion.
        Assert.Equal((7, (ushort)300), (got.Protocol, got.CustomType));
        Assert.Equal(new byte[] { 1, 2, 3 }, ReadAll(got.MemoryStream));
    }

    [Fact]
    public void APatchReportReachesItsEventWithItsPathsLinkedToPatchedFiles()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new CustomPatchReportHandler(client);
        CustomPatchReportCmdReceivedArgs got = null;
        handler.CustomPatchReportCmdReceived.Event += (h, a) => got = a;

        // One patch at 0x10 lists two patched files, 0x100 "a.cpp" and 0x200 "b.cpp". The first
        // executed path points at 0x200, and the second at 0x300, which matches no patched file
        // and has a null function.
        hkVdbFeed.PatchReport(client, (int)CommandValueType.Delta,
            new[] { (0x10UL, "fix", "A fix", new[] { "ai", "net" }, new[] { (0x100UL, "a.cpp"), (0x200UL, "b.cpp") }) },
            new[] { (0x200UL, 42, "Update"), (0x300UL, 7, (string)null) });
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal(CommandValueType.Delta, got.ValueType);
        var patch = Assert.Single(got.PatchInfos);
        Assert.Equal((0x10UL, "fix", "A fix"), (patch.Address, patch.Identifier, patch.Description));
        Assert.Equal(new[] { "ai", "net" }, patch.Tags);
        Assert.Equal(new[] { "a.cpp", "b.cpp" }, patch.PatchedFileInfos.Select(f => f.File));
        var path = got.ExecutedPathInfos[0];
        // Paths link to files by address: the first path's 0x200 resolves to "b.cpp" in the
        // patch's own file list.
        Assert.Equal("b.cpp", patch.PatchedFileInfos.Single(f => f.Address == path.PatchedFileInfoAddress).File);
        Assert.Equal((42, "Update"), (path.Line, path.Function));
        // An address with no matching file, 0x300, and a null function both come through
        // unchanged.
        Assert.Equal((0x300UL, 7, (string)null), (got.ExecutedPathInfos[1].PatchedFileInfoAddress, got.ExecutedPathInfos[1].Line, got.ExecutedPathInfos[1].Function));
    }

    [Fact]
    public void AFileCommandReachesItsEventWithItsExtensionsAndBytes()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new FileHandler(client);
        FileCmdReceivedArgs got = null;
        handler.FileCmdReceived.Event += (h, a) => got = a;

        hkVdbFeed.FileCmd(client, 3, "Mesh", new[] { "msh", "bin" }, new byte[] { 9, 8 });
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal((3, "Mesh"), (got.ProcessId, got.TypeName));
        Assert.Equal(new[] { "msh", "bin" }, got.Extensions);
        Assert.Equal(new byte[] { 9, 8 }, ReadAll(got.MemoryStream));
    }

    [Fact]
    public void ATextLineReachesTheTextSignalerWithEveryField()
    {
        var client = Module1.hkVdbClient_new(null, null);
        // TextHandler's constructor needs a WPF Application: the signaler is joined to it here.
        var handler = (TextHandler)FormatterServices.GetUninitializedObject(typeof(TextHandler));
        // The object was made without running its constructor, so its finalizer is suppressed and
        // will not run on it.
        GC.SuppressFinalize(handler);
        // With the constructor skipped, the event source field is still unset, so it is set
        // through reflection before the subscription on the next lines.
        typeof(TextHandler).GetField("TextCmdReceived").SetValue(handler, new TextCmdReceivedEventSource());
        TextCmdReceivedArgs got = null;
        handler.TextCmdReceived.Event += (h, a) => got = a;
        // The signaler is built in memory from Module1.AllocateNative and joined to the handler
        // and client, then deleted once the step has delivered the line.
        var signaler = Module1.CreateTextSignaler((TextHandlerSignaler*)Module1.AllocateNative(256), handler, client);

        // The accented "Héllo" checks that non-ASCII text arrives intact next to the numeric,
        // flag, level and source fields.
        hkVdbFeed.TextLine(client, 5, 2, 9, true, (int)LogLevel.Warning, "Héllo", (int)LogSource.Server);
        Module1.hkVdbClient_step(client, 0);
        Module1.TextHandlerSignaler_delete(signaler);

        Assert.Equal((5UL, 2, 9, true, LogLevel.Warning, "Héllo", LogSource.Server),
            (got.Id, got.ProcessId, got.CategoryId, got.IsServerEnabled, got.Level, got.Text, got.Source));
    }

    [Fact]
    public void AWorkEstimateReachesItsEventOnceTheDelayHasPassedThenPerFrequency()
    {
        var client = Module1.hkVdbClient_new(null, null);
        // Trace with delay 1 and frequency 0.5: times 0.0 and 0.9 fall before the delay and raise
        // nothing. Time 1.0 reaches the delay and raises WorkDone 3. Time 1.2 is only 0.2 after
        // the last notice, so it is skipped. Time 1.5 is 0.5 after 1.0, so it raises WorkDone 5.
        var reporter = new ProgressReporter(client) { StartNotifyDelay = 1f, NotifyFrequency = 0.5f };
        var got = new List<long>();
        reporter.WorkEstimateUpdated.Event += (r, a) => got.Add(a.WorkEstimate.WorkDone);

        foreach (var (time, done) in new[] { (0.0, 1L), (0.9, 2L), (1.0, 3L), (1.2, 4L), (1.5, 5L) })
            hkVdbFeed.WorkEstimate(client, time, done, 10);
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal(new long[] { 3, 5 }, got);
        // The reporter's WorkEstimate property holds the last fed values, 5 of 10.
        Assert.Equal((5L, 10L), (reporter.WorkEstimate.WorkDone, reporter.WorkEstimate.TotalWork));
    }

    [Fact]
    public void ANativeStreamReadsSeeksAndKeepsItsBounds()
    {
        // Trace over 10,20,30,40,50: reading 4 bytes moves to position 4. The next read returns
        // only 1 byte (50, at buffer[0]), and the read after it returns 0 at the end. Seeking -2
        // from End gives position 3, and ReadByte returns 40. Seeking -2 from Current then gives
        // position 2.
        var data = new byte[] { 10, 20, 30, 40, 50 };
        Stream s;
        fixed (byte* p = data)
            s = Module1.CreateNativeStream(p, data.Length);
        var buffer = new byte[4];

        Assert.Equal(4, s.Read(buffer, 0, 4));
        Assert.Equal(1, s.Read(buffer, 0, 4));
        Assert.Equal(50, buffer[0]);
        Assert.Equal(0, s.Read(buffer, 0, 4));
        Assert.Equal(3, s.Seek(-2, SeekOrigin.End));
        Assert.Equal(40, s.ReadByte());
        Assert.Equal(2, s.Seek(-2, SeekOrigin.Current));
        s.Position = 0;
        // After rewinding, 10 and 20 land at buffer indexes 1 and 2. Index 0 still holds 50 and
        // index 3 still holds 40 from earlier reads.
        Assert.Equal(2, s.Read(buffer, 1, 2));
        Assert.Equal(new byte[] { 50, 10, 20, 40 }, buffer);
        // A position past the length is accepted and reads return 0. A seek before the start
        // throws IOException, and offset 2 plus count 3 overrunning the 4-byte buffer throws
        // ArgumentException.
        s.Position = 9;
        Assert.Equal(0, s.Read(buffer, 0, 4));
        Assert.Throws<IOException>(() => s.Seek(-1, SeekOrigin.Begin));
        Assert.Throws<ArgumentException>(() => s.Read(buffer, 2, 3));
        Assert.Throws<NotSupportedException>(() => s.Write(buffer, 0, 1));

        // After Dispose, CanRead turns false and Read throws ObjectDisposedException.
        s.Dispose();
        Assert.False(s.CanRead);
        Assert.Throws<ObjectDisposedException>(() => s.Read(buffer, 0, 1));
    }

    [Fact]
    public void NoCommandReachesAHandlerAfterItIsDisposed()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var custom = new CustomHandler(client);
        var patches = new CustomPatchReportHandler(client);
        var files = new FileHandler(client);
        var progress = new ProgressReporter(client);
        var raised = 0;
        custom.CustomCmdReceived.Event += (h, a) => raised++;
        patches.CustomPatchReportCmdReceived.Event += (h, a) => raised++;
        files.FileCmdReceived.Event += (h, a) => raised++;
        progress.WorkEstimateUpdated.Event += (h, a) => raised++;
        // Each handler is disposed twice, so a second Dispose must not throw.
        foreach (var d in new IDisposable[] { custom, patches, files, progress })
        {
            d.Dispose();
            d.Dispose();
        }

        // One command is fed for each disposed handler's kind, and raised must stay 0 after the
        // step.
        hkVdbFeed.CustomCmd(client, 1, 1, new byte[0]);
        // The empty arrays need explicit tuple types because there are no elements to infer them
        // from.
        hkVdbFeed.PatchReport(client, 0, new (ulong, string, string, string[], (ulong, string)[])[0], new (ulong, int, string)[0]);
        hkVdbFeed.FileCmd(client, 1, "Mesh", new string[0], new byte[0]);
        hkVdbFeed.WorkEstimate(client, 0, 1, 1);
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal(0, raised);
    }
}
