// Stand-in for the engine's native SDK, not the engine itself: the client's custom, patch report,
// file and text command handlers and its progress reporter. Each keeps the subscribers of its
// signal and hands them the commands hkVdbFeed queues, as native data that lives while the
// signal runs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

internal struct hkVdbCustomHandler { }
internal struct hkVdbCustomPatchReportHandler { }
internal struct hkVdbFileHandler { }
internal struct hkVdbTextHandler { }
internal struct hkVdbProgressReporter { }

internal unsafe struct hkVdbPatchedFile { internal ulong m_address; internal sbyte* m_file; }
internal unsafe struct hkVdbPatch { internal ulong m_address; internal sbyte* m_identifier; internal sbyte* m_description; internal StringArrayView* m_tags; internal hkVdbPatchedFile* m_files; internal int m_numFiles; }
internal unsafe struct hkVdbExecutedPath { internal ulong m_patchedFileAddress; internal int m_line; internal sbyte* m_function; }
internal unsafe struct hkVdbPatchReport { internal int m_valueType; internal hkVdbPatch* m_patches; internal int m_numPatches; internal hkVdbExecutedPath* m_paths; internal int m_numPaths; }
internal unsafe struct hkVdbTextCmd { internal ulong m_id; internal int m_processId; internal int m_categoryId; internal bool m_isServerEnabled; internal int m_level; internal sbyte* m_text; internal int m_source; }

internal unsafe delegate void hkVdbCustomSlot(void* subscriber, int protocol, ushort customType, void* data, int size);
internal unsafe delegate void hkVdbPatchReportSlot(void* subscriber, hkVdbPatchReport* report);
internal unsafe delegate void hkVdbFileSlot(void* subscriber, int processId, sbyte* typeName, StringArrayView* extensions, void* data, int size);
internal unsafe delegate void hkVdbTextSlot(void* subscriber, hkVdbTextCmd* cmd);
internal unsafe delegate void hkVdbWorkEstimateSlot(void* subscriber, long workDone, long totalWork);

internal sealed class hkVdbCmdHandlerStandIn<TSlot> : hkStandIn where TSlot : class
{
    internal readonly hkStandInSignal<TSlot> m_received = new hkStandInSignal<TSlot>();
}

internal sealed class hkVdbProgressReporterStandIn : hkStandIn
{
    internal readonly hkStandInSignal<hkVdbWorkEstimateSlot> m_updated = new hkStandInSignal<hkVdbWorkEstimateSlot>();
    internal float m_startNotifyDelay, m_startNotifyCooldown, m_notifyFrequency;
    private double m_started = double.NaN, m_notified = double.NaN;

    /// <summary>
    /// A process starts with the first estimate while idle. Subscribers are notified once the delay
    /// has passed since its start, then at most once per frequency. Once its work is done and the
    /// cooldown has passed since its start, the reporter is idle again.
    /// </summary>
    internal unsafe void Report(double time, long workDone, long totalWork)
    {
        if (double.IsNaN(m_started))
        {
            m_started = time;
            m_notified = double.NaN;
        }
        // Before the first notification m_notified is NaN, so the comparison is false.
        if (time - m_started >= m_startNotifyDelay && !(time - m_notified < m_notifyFrequency))
        {
            m_notified = time;
            m_updated.Fire((s, slot) => slot((void*)s, workDone, totalWork));
        }
        if (workDone >= totalWork && time - m_started >= m_startNotifyCooldown)
            m_started = double.NaN;
    }
}

internal sealed unsafe partial class hkVdbClientStandIn
{
    internal readonly IntPtr m_customHandler = (IntPtr)Module1.NewStandIn<hkVdbCustomHandler>(new hkVdbCmdHandlerStandIn<hkVdbCustomSlot>());
    internal readonly IntPtr m_patchReportHandler = (IntPtr)Module1.NewStandIn<hkVdbCustomPatchReportHandler>(new hkVdbCmdHandlerStandIn<hkVdbPatchReportSlot>());
    internal readonly IntPtr m_fileHandler = (IntPtr)Module1.NewStandIn<hkVdbFileHandler>(new hkVdbCmdHandlerStandIn<hkVdbFileSlot>());
    internal readonly IntPtr m_textHandler = (IntPtr)Module1.NewStandIn<hkVdbTextHandler>(new hkVdbCmdHandlerStandIn<hkVdbTextSlot>());
    internal readonly IntPtr m_progressReporter = (IntPtr)Module1.NewStandIn<hkVdbProgressReporter>(new hkVdbProgressReporterStandIn());
}

internal unsafe partial class Module1
{
    internal static hkVdbCustomHandler* hkVdbClient_getCustomHandler(hkVdbClient* client) => AddReference((hkVdbCustomHandler*)ClientStandIn(client).m_customHandler);
    internal static hkVdbCustomPatchReportHandler* GetCustomPatchReportHandler(hkVdbClient* client) => AddReference((hkVdbCustomPatchReportHandler*)ClientStandIn(client).m_patchReportHandler);
    internal static hkVdbFileHandler* hkVdbClient_getFileHandler(hkVdbClient* client) => AddReference((hkVdbFileHandler*)ClientStandIn(client).m_fileHandler);
    internal static hkVdbTextHandler* CreateTextHandler(hkVdbClient* client) => AddReference((hkVdbTextHandler*)ClientStandIn(client).m_textHandler);
    internal static hkVdbProgressReporter* hkVdbClient_getProgressReporter(hkVdbClient* client) => AddReference((hkVdbProgressReporter*)ClientStandIn(client).m_progressReporter);

    internal static hkStandInSignal<hkVdbCustomSlot> hkVdbCustomHandler_received(hkVdbCustomHandler* h) => StandIn<hkVdbCmdHandlerStandIn<hkVdbCustomSlot>>(h).m_received;
    internal static hkStandInSignal<hkVdbPatchReportSlot> hkVdbCustomPatchReportHandler_received(hkVdbCustomPatchReportHandler* h) => StandIn<hkVdbCmdHandlerStandIn<hkVdbPatchReportSlot>>(h).m_received;
    internal static hkStandInSignal<hkVdbFileSlot> hkVdbFileHandler_received(hkVdbFileHandler* h) => StandIn<hkVdbCmdHandlerStandIn<hkVdbFileSlot>>(h).m_received;
    internal static hkStandInSignal<hkVdbTextSlot> hkVdbTextHandler_received(hkVdbTextHandler* h) => StandIn<hkVdbCmdHandlerStandIn<hkVdbTextSlot>>(h).m_received;
    internal static hkStandInSignal<hkVdbWorkEstimateSlot> hkVdbProgressReporter_updated(hkVdbProgressReporter* r) => StandIn<hkVdbProgressReporterStandIn>(r).m_updated;

    internal static void hkVdbProgressReporter_setStartNotifyDelay(hkVdbProgressReporter* r, float seconds) => StandIn<hkVdbProgressReporterStandIn>(r).m_startNotifyDelay = seconds;
    internal static void hkVdbProgressReporter_setStartNotifyCooldown(hkVdbProgressReporter* r, float seconds) => StandIn<hkVdbProgressReporterStandIn>(r).m_startNotifyCooldown = seconds;
    internal static void hkVdbProgressReporter_setNotifyFrequency(hkVdbProgressReporter* r, float seconds) => StandIn<hkVdbProgressReporterStandIn>(r).m_notifyFrequency = seconds;
}

internal static unsafe partial class hkVdbFeed
{
    internal static void CustomCmd(hkVdbClient* client, int protocol, ushort customType, byte[] bytes)
    {
        var h = (hkVdbCustomHandler*)Module1.ClientStandIn(client).m_customHandler;
        Queue(client, () =>
        {
            fixed (byte* p = bytes)
            {
                var data = p;
                Module1.hkVdbCustomHandler_received(h).Fire((s, slot) => slot((void*)s, protocol, customType, data, bytes.Length));
            }
        });
    }

    /// <summary>A patch report; each executed path names the address of a patched file.</summary>
    internal static void PatchReport(hkVdbClient* client, int valueType,
        (ulong address, string identifier, string description, string[] tags, (ulong address, string file)[] files)[] patches,
        (ulong patchedFileAddress, int line, string function)[] paths)
    {
        var h = (hkVdbCustomPatchReportHandler*)Module1.ClientStandIn(client).m_patchReportHandler;
        Queue(client, () =>
        {
            var mem = new List<IntPtr>();
            var r = new hkVdbPatchReport { m_valueType = valueType, m_numPatches = patches.Length, m_numPaths = paths.Length };
            r.m_patches = (hkVdbPatch*)CmdBlock(mem, patches.Length * sizeof(hkVdbPatch));
            r.m_paths = (hkVdbExecutedPath*)CmdBlock(mem, paths.Length * sizeof(hkVdbExecutedPath));
            for (var i = 0; i < patches.Length; i++)
            {
                var p = patches[i];
                var files = (hkVdbPatchedFile*)CmdBlock(mem, p.files.Length * sizeof(hkVdbPatchedFile));
                for (var j = 0; j < p.files.Length; j++)
                    files[j] = new hkVdbPatchedFile { m_address = p.files[j].address, m_file = CmdString(mem, p.files[j].file) };
                r.m_patches[i] = new hkVdbPatch { m_address = p.address, m_identifier = CmdString(mem, p.identifier), m_description = CmdString(mem, p.description),
                    m_tags = NewStringArray(p.tags), m_files = files, m_numFiles = p.files.Length };
            }
            for (var i = 0; i < paths.Length; i++)
                r.m_paths[i] = new hkVdbExecutedPath { m_patchedFileAddress = paths[i].patchedFileAddress, m_line = paths[i].line, m_function = CmdString(mem, paths[i].function) };
            var report = &r;
            Module1.hkVdbCustomPatchReportHandler_received(h).Fire((s, slot) => slot((void*)s, report));
            FreeCmd(mem);
        });
    }

    internal static void FileCmd(hkVdbClient* client, int processId, string typeName, IList<string> extensions, byte[] bytes)
    {
        var h = (hkVdbFileHandler*)Module1.ClientStandIn(client).m_fileHandler;
        Queue(client, () =>
        {
            var mem = new List<IntPtr>();
            var name = CmdString(mem, typeName);
            var ext = NewStringArray(extensions);
            fixed (byte* p = bytes)
            {
                var data = p;
                Module1.hkVdbFileHandler_received(h).Fire((s, slot) => slot((void*)s, processId, name, ext, data, bytes.Length));
            }
            FreeCmd(mem);
        });
    }

    internal static void TextLine(hkVdbClient* client, ulong id, int processId, int categoryId, bool isServerEnabled, int level, string text, int source)
    {
        var h = (hkVdbTextHandler*)Module1.ClientStandIn(client).m_textHandler;
        Queue(client, () =>
        {
            var mem = new List<IntPtr>();
            var cmd = new hkVdbTextCmd { m_id = id, m_processId = processId, m_categoryId = categoryId, m_isServerEnabled = isServerEnabled, m_level = level, m_text = CmdString(mem, text), m_source = source };
            var p = &cmd;
            Module1.hkVdbTextHandler_received(h).Fire((s, slot) => slot((void*)s, p));
            FreeCmd(mem);
        });
    }

    /// <summary>An estimate of the work done, at a time in seconds; the reporter decides whether to notify.</summary>
    internal static void WorkEstimate(hkVdbClient* client, double time, long workDone, long totalWork)
    {
        var r = Module1.StandIn<hkVdbProgressReporterStandIn>((void*)Module1.ClientStandIn(client).m_progressReporter);
        Queue(client, () => r.Report(time, workDone, totalWork));
    }

    private static void* CmdBlock(List<IntPtr> mem, int size)
    {
        var p = Marshal.AllocHGlobal(Math.Max(size, 1));
        mem.Add(p);
        return (void*)p;
    }

    /// <summary>A null-terminated UTF-8 copy; null stays null.</summary>
    private static sbyte* CmdString(List<IntPtr> mem, string s)
    {
        if (s == null)
            return null;
        var b = Encoding.UTF8.GetBytes(s + "\0");
        var p = CmdBlock(mem, b.Length);
        Marshal.Copy(b, 0, (IntPtr)p, b.Length);
        return (sbyte*)p;
    }

    private static void FreeCmd(List<IntPtr> mem)
    {
        foreach (var p in mem)
            Marshal.FreeHGlobal(p);
    }
}
