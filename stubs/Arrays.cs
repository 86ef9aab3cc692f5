// Stand-in for the engine's native SDK, not the engine itself: its growable native arrays. The
// storage, base and view types of one element type share one header {data, size, capacity}.
using System.Collections.Generic;
using System.Text;

internal unsafe struct hkArrayHeader
{
    internal void* m_data;
    internal int m_size;
    internal int m_capacity;
}

internal struct UlongStorageArray { internal hkArrayHeader m_array; }
internal struct UlongArrayBase { internal hkArrayHeader m_array; }
internal struct UlongArrayView { internal hkArrayHeader m_array; }
internal struct IntStorageArray { internal hkArrayHeader m_array; }
internal struct IntArrayBase { internal hkArrayHeader m_array; }
internal struct IntArrayView { internal hkArrayHeader m_array; }
/// <summary>Elements are null-terminated UTF-8 strings (sbyte*).</summary>
internal struct StringArrayView { internal hkArrayHeader m_array; }

internal unsafe partial class Module1
{
    /// <summary>Sets the size; growing past the capacity moves the elements to a new block.</summary>
    internal static void ResizeNativeArray(hkArrayHeader* a, int size, int elementSize)
    {
        if (size > a->m_capacity)
        {
            var data = AllocateNative((ulong)(size * elementSize));
            if (a->m_data != null)
                System.Buffer.MemoryCopy(a->m_data, data, a->m_size * elementSize, a->m_size * elementSize);
            FreeNative(a->m_data, (ulong)(a->m_capacity * elementSize));
            a->m_data = data;
            a->m_capacity = size;
        }
        a->m_size = size;
    }

    internal static void ResizeUlongArray(UlongStorageArray* a, int size) => ResizeNativeArray(&a->m_array, size, 8);
    internal static int GetUlongArraySize(UlongArrayBase* a) => a->m_array.m_size;
    internal static ulong* UlongArrayAt(UlongArrayBase* a, int i) => (ulong*)a->m_array.m_data + i;
    internal static void ResizeIntArray(IntStorageArray* a, int size) => ResizeNativeArray(&a->m_array, size, 4);
    internal static int GetIntArraySize(IntArrayBase* a) => a->m_array.m_size;
    internal static int* IntArrayAt(IntArrayBase* a, int i) => (int*)a->m_array.m_data + i;
    internal static int GetUlongViewSize(UlongArrayView* a) => a->m_array.m_size;
    internal static ulong* UlongViewAt(UlongArrayView* a, int i) => (ulong*)a->m_array.m_data + i;
    internal static int GetIntViewSize(IntArrayView* a) => a->m_array.m_size;
    internal static int* IntViewAt(IntArrayView* a, int i) => (int*)a->m_array.m_data + i;
    internal static int GetStringViewSize(StringArrayView* a) => a->m_array.m_size;
    internal static sbyte** StringViewAt(StringArrayView* a, int i) => (sbyte**)a->m_array.m_data + i;
}

internal static unsafe partial class hkVdbFeed
{
    internal static UlongArrayView* NewUlongArray(IList<ulong> items)
    {
        var a = (UlongArrayView*)Module1.AllocateNative((ulong)sizeof(hkArrayHeader));
        Module1.ResizeUlongArray((UlongStorageArray*)a, items.Count);
        for (var i = 0; i < items.Count; i++)
            *Module1.UlongViewAt(a, i) = items[i];
        return a;
    }

    internal static IntArrayView* NewIntArray(IList<int> items)
    {
        var a = (IntArrayView*)Module1.AllocateNative((ulong)sizeof(hkArrayHeader));
        Module1.ResizeIntArray((IntStorageArray*)a, items.Count);
        for (var i = 0; i < items.Count; i++)
            *Module1.IntViewAt(a, i) = items[i];
        return a;
    }

    internal static StringArrayView* NewStringArray(IList<string> items)
    {
        var a = (StringArrayView*)Module1.AllocateNative((ulong)sizeof(hkArrayHeader));
        Module1.ResizeNativeArray(&a->m_array, items.Count, sizeof(sbyte*));
        for (var i = 0; i < items.Count; i++)
        {
            var bytes = Encoding.UTF8.GetBytes(items[i]);
            var s = (sbyte*)Module1.AllocateNative((ulong)bytes.Length + 1UL);
            for (var j = 0; j < bytes.Length; j++)
                s[j] = (sbyte)bytes[j];
            *Module1.StringViewAt(a, i) = s;
        }
        return a;
    }
}
