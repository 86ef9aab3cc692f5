/*
 * Static helpers that turn native Havok data into managed Havok.Vdb objects: timer stats, vectors,
 * byte streams, tweakable objects, property paths and wide strings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

internal partial class Module1
{
    internal static unsafe void PopulateTimerStats(Havok.Vdb.StatsHandler target, Havok.Vdb.TimerNodeStateStorage stateStorage, Havok.Vdb.TimerStatsUpdatedEventArgs dst, hkVdbGroupMemoryStats* stats)
    {
        hkVdbStatsDeprecatedTree* tree = hkVdbGroupMemoryStats_getTree(stats);
        // Fills dst as a single-thread view: the root node wraps the native tree, total server
        // time is zero and the per-process root map is empty.
        dst._NumThreads = 1;
        dst._RootTimerNode = new Havok.Vdb.TimerNode(stateStorage, tree);
        dst._ProcessTimersOmitted = target.ProcessTimersOmitted;
        dst._TotalServerTime = 0f;
        dst._ProcessRootTimerNodes = new ReadOnlyDictionary<int, Havok.Vdb.ITimerNode>(new Dictionary<int, Havok.Vdb.ITimerNode>());
    }

    internal static unsafe Havok.Vdb.Vector ReadVector(hkVector4f* hkvec)
    {
        Havok.Vdb.Vector vec = new Havok.Vdb.Vector();
        vec.X = *ComponentAt(hkvec, 0);
        vec.Y = *ComponentAt(hkvec, 1);
        vec.Z = *ComponentAt(hkvec, 2);
        vec.W = *ComponentAt(hkvec, 3);
        return vec;
    }

    internal static unsafe System.IO.Stream CreateNativeStream(void* dataIn, int size)
    {
        ulong byteCount = (ulong)size;
        // The bytes are copied into a fresh hkMalloc block, so the reader is handed that copy
        // rather than dataIn.
        void* dataOwnedByNativeStreamReader = hkMalloc(byteCount, 0u);
        System.Buffer.MemoryCopy(dataIn, dataOwnedByNativeStreamReader, byteCount, byteCount);
        return new Havok.Vdb.Convert.Stream.Reader.NativeStreamReader(dataOwnedByNativeStreamReader, size);
    }

    internal static unsafe Havok.Vdb.TweakableObject CreateTweakableObject(ulong id, hkVdbTweaker* nativeTweaker)
    {
        return new Havok.Vdb.Convert.Object.NativeTweakableObject(id, nativeTweaker);
    }

    internal static unsafe sbyte* MarshalPropertyPath(object cliobject, string cliproppath, hkStringBuf* hkstorage)
    {
        // The path text goes into hkstorage first, then ReplaceWithObjectText is applied to that
        // buffer with cliobject, and the C string is read from the buffer last.
        SetStringBufText(cliproppath, hkstorage);
        ReplaceWithObjectText(cliobject, hkstorage, 0, 0);
        return hkStringBuf_cString(hkstorage);
    }

    internal static unsafe string ReadWideString(hkUtf8.WideFromUtf8* pathFromUtf8)
    {
        // A null wide buffer yields null rather than an empty string; otherwise its characters are
        // copied into a new managed string.
        if (WideChars(pathFromUtf8) == null)
        {
            return null;
        }
        return new string(WideChars(pathFromUtf8));
    }
}
