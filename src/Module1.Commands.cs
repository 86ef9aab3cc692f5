/*
 * Connects native command sources on a client to managed handler objects. Each creator function
 * gets a native handler or reporter from the client, subscribes a callback keyed by the signaler
 * block, then fills the block through InitCmdSignaler. On each notification the callback resolves
 * the managed owner through the weak reference and, only if it is still alive, converts the native
 * data into managed event args and calls the owner. Each delete function unsubscribes using the
 * handler pointer read back from the block before DeleteCmdSignaler releases that handler and
 * frees the block.
 */
using Havok.Vdb;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ExecutedPathInfo = Havok.Vdb.CustomPatchReportCmdReceivedArgs.ExecutedPathInfo;
using PatchedFileInfo = Havok.Vdb.CustomPatchReportCmdReceivedArgs.PatchedFileInfo;
using PatchInfo = Havok.Vdb.CustomPatchReportCmdReceivedArgs.PatchInfo;

/// <summary>
/// Native counterparts of the command handlers and the progress reporter. The first 8 bytes hold
/// a GCHandle to a WeakReference to the managed handler, the next 8 the native handler it listens
/// to, with a reference of its own.
/// </summary>
internal struct CustomHandlerSignaler { }
internal struct CustomPatchReportHandlerSignaler { }
internal struct FileHandlerSignaler { }
internal struct TextHandlerSignaler { }
internal struct ProgressReporterSignaler { }

internal unsafe partial class Module1
{
    /// <summary>
    /// Sixteen bytes is exactly the two 8-byte slots InitCmdSignaler fills, so the progress
    /// signaler's block holds nothing else.
    /// </summary>
    internal const ulong ProgressReporterSignalerSize = 16ul;

    /// <summary>
    /// Slot 0 gets the handle as a 64-bit integer and slot 1 the native handler; the handle holds
    /// the WeakReference, not the owner, so the block never keeps the managed handler alive. The
    /// block is returned so creators can return this call directly.
    /// </summary>
    private static T* InitCmdSignaler<T>(T* e, object owner, void* handler) where T : unmanaged
    {
        *((long*)e) = (long)GCHandle.ToIntPtr(GCHandle.Alloc(new WeakReference(owner)));
        *((void**)e + 1) = handler;
        return e;
    }

    /// <summary>
    /// Null once the managed handler has been collected, so no command reaches it.
    /// </summary>
    private static T CmdOwner<T>(void* e) where T : class => GetHandleTarget((WeakRoot*)e).Target as T;

    /// <summary>
    /// Reads slot 1 back; the type argument only retypes the stored pointer, so it must name the
    /// native handler type the creator stored.
    /// </summary>
    private static T* CmdHandler<T>(void* e) where T : unmanaged => *((T**)e + 1);

    /// <summary>
    /// Releases the signaler's reference to the native handler, then frees the handle and the
    /// block, which must be given the size it was allocated with.
    /// </summary>
    private static void DeleteCmdSignaler(void* e, ulong size)
    {
        // The handler is read from slot 1 before anything is freed, and the block itself goes
        // last, since each earlier step reads from it.
        ReleaseReference(CmdHandler<hkReferencedObject>(e));
        FreeGcHandle((WeakRoot*)e);
        FreeNative(e, size);
    }

    #region Custom
    /// <summary>
    /// Because of the null-conditional call, a collected owner skips the whole call, so
    /// CreateCustomCmdArgs never runs and no stream is made.
    /// </summary>
    internal static CustomHandlerSignaler* CustomHandlerSignaler_new(CustomHandlerSignaler* e, CustomHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getCustomHandler(client);
        hkVdbCustomHandler_received(handler).Subscribe(e, (s, protocol, customType, data, size) =>
            CmdOwner<CustomHandler>(s)?.OnCustomCmdReceived(CreateCustomCmdArgs(protocol, customType, data, size)));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void CustomHandlerSignaler_delete(CustomHandlerSignaler* e)
    {
        // Unsubscribes from the handler stored in the block, the same one subscribed to at
        // creation, rather than asking the client again.
        hkVdbCustomHandler_received(CmdHandler<hkVdbCustomHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, 72ul);
    }

    /// <summary>
    /// The stream reads a copy of the bytes, so it outlives the native command.
    /// </summary>
    internal static CustomCmdReceivedArgs CreateCustomCmdArgs(int protocol, ushort customType, void* data, int size)
    {
        return new CustomCmdReceivedArgs { _Protocol = protocol, _CustomType = customType, _MemoryStream = CreateNativeStream(data, size) };
    }
    #endregion

    #region Custom patch report
    internal static CustomPatchReportHandlerSignaler* ConstructCustomPatchReportHandlerSignaler(CustomPatchReportHandlerSignaler* e, CustomPatchReportHandler owner, hkVdbClient* client)
    {
        var handler = GetCustomPatchReportHandler(client);
        hkVdbCustomPatchReportHandler_received(handler).Subscribe(e, (s, report) =>
            CmdOwner<CustomPatchReportHandler>(s)?.processCustomPatchReportCmd(CreatePatchReportArgs(report)));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void CustomPatchReportHandlerSignaler_delete(CustomPatchReportHandlerSignaler* e)
    {
        hkVdbCustomPatchReportHandler_received(CmdHandler<hkVdbCustomPatchReportHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, 72ul);
    }

    /// <summary>
    /// Every array is sized from the report's own counts, so a zero count gives an empty array,
    /// never null, and every native string is turned into a managed string here.
    /// </summary>
    internal static CustomPatchReportCmdReceivedArgs CreatePatchReportArgs(hkVdbPatchReport* report)
    {
        var args = new CustomPatchReportCmdReceivedArgs();
        args._ValueType = (CommandValueType)report->m_valueType;
        args._PatchInfos = new PatchInfo[report->m_numPatches];
        for (var i = 0; i < args._PatchInfos.Length; i++)
        {
            // Pointer arithmetic picks the i-th record of the contiguous m_patches array; its
            // files are indexed up to m_numFiles.
            var p = report->m_patches + i;
            var files = new PatchedFileInfo[p->m_numFiles];
            for (var j = 0; j < files.Length; j++)
                files[j] = new PatchedFileInfo { Address = p->m_files[j].m_address, File = ReadUtf8String(p->m_files[j].m_file) };
            // ToArray reads the tags now, while the native report is at hand.
            args._PatchInfos[i] = new PatchInfo { Address = p->m_address, Identifier = ReadUtf8String(p->m_identifier), Description = ReadUtf8String(p->m_description),
                _Tags = ReadStringArray(p->m_tags).ToArray(), _PatchedFileInfos = files };
        }
        args._ExecutedPathInfos = new ExecutedPathInfo[report->m_numPaths];
        for (var i = 0; i < args._ExecutedPathInfos.Length; i++)
        {
            var x = report->m_paths + i;
            // A path keeps the patched file's address as given, not an index into the patch or
            // file arrays.
            args._ExecutedPathInfos[i] = new ExecutedPathInfo { PatchedFileInfoAddress = x->m_patchedFileAddress, Line = x->m_line, Function = ReadUtf8String(x->m_function) };
        }
        return args;
    }
    #endregion

    #region File
    internal static FileHandlerSignaler* FileHandlerSignaler_new(FileHandlerSignaler* e, FileHandler owner, hkVdbClient* client)
    {
        var handler = hkVdbClient_getFileHandler(client);
        hkVdbFileHandler_received(handler).Subscribe(e, (s, processId, typeName, extensions, data, size) =>
            CmdOwner<FileHandler>(s)?.OnFileCmdReceived(CreateFileCmdArgs(processId, typeName, extensions, data, size)));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void FileHandlerSignaler_delete(FileHandlerSignaler* e)
    {
        hkVdbFileHandler_received(CmdHandler<hkVdbFileHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, 72ul);
    }

    /// <summary>
    /// Unlike the patch tags, the extensions are stored as ReadStringArray returns them, without
    /// ToArray.
    /// </summary>
    internal static FileCmdReceivedArgs CreateFileCmdArgs(int processId, sbyte* typeName, StringArrayView* extensions, void* data, int size)
    {
        return new FileCmdReceivedArgs { _ProcessId = processId, _TypeName = ReadUtf8String(typeName), _Extensions = ReadStringArray(extensions), _MemoryStream = CreateNativeStream(data, size) };
    }
    #endregion

    #region Text
    /// <summary>
    /// The handler comes from CreateTextHandler rather than a client getter; it is stored in the
    /// block and released on delete like the others.
    /// </summary>
    internal static TextHandlerSignaler* CreateTextSignaler(TextHandlerSignaler* e, TextHandler owner, hkVdbClient* client)
    {
        var handler = CreateTextHandler(client);
        hkVdbTextHandler_received(handler).Subscribe(e, (s, cmd) => CmdOwner<TextHandler>(s)?.OnTextCmdReceived(CreateTextCmdArgs(cmd)));
        return InitCmdSignaler(e, owner, handler);
    }

    internal static void TextHandlerSignaler_delete(TextHandlerSignaler* e)
    {
        hkVdbTextHandler_received(CmdHandler<hkVdbTextHandler>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, 256ul);
    }

    internal static TextCmdReceivedArgs CreateTextCmdArgs(hkVdbTextCmd* cmd)
    {
        // Level and Source are plain casts, so a native value with no named member still arrives
        // as that number in the enum.
        return new TextCmdReceivedArgs { _Id = cmd->m_id, _ProcessId = cmd->m_processId, _CategoryId = cmd->m_categoryId, _IsServerEnabled = cmd->m_isServerEnabled,
            _Level = (LogLevel)cmd->m_level, _Text = ReadUtf8String(cmd->m_text), _Source = (LogSource)cmd->m_source };
    }
    #endregion

    #region Progress
    internal static ProgressReporterSignaler* ProgressReporterSignaler_new(ProgressReporterSignaler* e, ProgressReporter owner, hkVdbClient* client)
    {
        var reporter = hkVdbClient_getProgressReporter(client);
        // The callback casts the block back to its signaler type and hands it to
        // RaiseWorkEstimateUpdated, which does the owner lookup itself.
        hkVdbProgressReporter_updated(reporter).Subscribe(e, (s, workDone, totalWork) => RaiseWorkEstimateUpdated((ProgressReporterSignaler*)s, workDone, totalWork));
        return InitCmdSignaler(e, owner, reporter);
    }

    internal static void ProgressReporterSignaler_delete(ProgressReporterSignaler* e)
    {
        hkVdbProgressReporter_updated(CmdHandler<hkVdbProgressReporter>(e)).Unsubscribe(e);
        DeleteCmdSignaler(e, ProgressReporterSignalerSize);
    }

    /// <summary>
    /// The reporter holds the new estimate before its listeners are called.
    /// </summary>
    internal static void RaiseWorkEstimateUpdated(ProgressReporterSignaler* e, long workDone, long totalWork)
    {
        var h = CmdOwner<ProgressReporter>(e);
        if (h == null)
            return;
        // For workDone 30 and totalWork 120, both the args and the reporter end up with an
        // estimate of 30 of 120; if the owner is gone, nothing is built.
        var args = new WorkEstimateUpdatedEventArgs { _WorkEstimate = new WorkEstimate { _WorkDone = workDone, _TotalWork = totalWork } };
        h._WorkEstimate = args._WorkEstimate;
        h.OnWorkEstimateUpdated(args);
    }
    #endregion
}
