// Stand-in for the engine's native SDK, not the engine itself: native memory blocks, the
// GCHandle layout of native objects, reference counts, signals and the thread memory state.
// Every stand-in object is an unmanaged block whose first 8 bytes hold a GCHandle to its
// managed state (a hkStandIn).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal struct hkReferencedObject { }

internal enum hkMemoryType { HK_MEMORY_TYPE_HEAP }

/// <summary>
/// Managed state of one stand-in native object. The reference count is the stand-in's own: it
/// is counted, and a block is never freed behind a caller's back.
/// </summary>
internal class hkStandIn
{
    internal int m_refCount = 1;

    /// <summary>Called when the last reference to the object at self is released.</summary>
    internal virtual unsafe void Released(void* self) { }
}

/// <summary>
/// The subscribers of one native signal: a slot per subscriber, called in subscription order.
/// </summary>
internal sealed class hkStandInSignal<TSlot> where TSlot : class
{
    private readonly List<KeyValuePair<IntPtr, TSlot>> m_slots = new List<KeyValuePair<IntPtr, TSlot>>();

    internal unsafe void Subscribe(void* subscriber, TSlot slot)
    {
        m_slots.Add(new KeyValuePair<IntPtr, TSlot>((IntPtr)subscriber, slot));
    }

    internal unsafe void Unsubscribe(void* subscriber)
    {
        m_slots.RemoveAll(s => s.Key == (IntPtr)subscriber);
    }

    internal int Count { get { return m_slots.Count; } }

    internal void Fire(Action<IntPtr, TSlot> call)
    {
        foreach (var s in m_slots.ToArray())
            call(s.Key, s.Value);
    }
}

/// <summary>
/// The memory system a thread allocates from. There is one per process in the stand-in.
/// </summary>
internal sealed class hkMemoryState
{
    internal static readonly hkMemoryState s_process = new hkMemoryState();
    [ThreadStatic] internal static hkMemoryState t_current;
}

internal unsafe partial class Module1
{
    internal static void* AllocateNative(ulong size)
    {
        var p = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
        for (ulong i = 0; i < size; i++)
            p[i] = 0;
        return p;
    }

    internal static void FreeNative(void* p, ulong size)
    {
        if (p != null)
            Marshal.FreeHGlobal((IntPtr)p);
    }

    internal static void delete(void* p, ulong size) => FreeNative(p, size);
    internal static void* hkMalloc(ulong size, uint flags) => AllocateNative(size);
    internal static void hkFreeEx(hkMemoryType type, void* p) => FreeNative(p, 0UL);

    /// <summary>Allocates a block of at least 8 bytes that holds a handle to the state.</summary>
    internal static T* NewStandIn<T>(hkStandIn state, ulong size = 8UL) where T : unmanaged
    {
        return InitStandIn((T*)AllocateNative(Math.Max(size, 8UL)), state);
    }

    /// <summary>Constructs a stand-in object in memory that the caller allocated.</summary>
    internal static T* InitStandIn<T>(T* memory, hkStandIn state) where T : unmanaged
    {
        *(IntPtr*)memory = GCHandle.ToIntPtr(GCHandle.Alloc(state));
        return memory;
    }

    internal static S StandIn<S>(void* p) where S : hkStandIn
    {
        return p == null ? null : (S)GCHandle.FromIntPtr(*(IntPtr*)p).Target;
    }

    internal static T* AddReference<T>(T* p) where T : unmanaged
    {
        StandIn<hkStandIn>(p).m_refCount++;
        return p;
    }

    internal static void ReleaseReference(hkReferencedObject* p)
    {
        if (p != null && --StandIn<hkStandIn>(p).m_refCount == 0)
            StandIn<hkStandIn>(p).Released(p);
    }

    internal static void RemoveReference(hkReferencedObject* p) => ReleaseReference(p);

    internal static hkMemoryState CaptureMemoryState() => hkMemoryState.t_current ?? hkMemoryState.s_process;
    internal static void ApplyMemoryState(hkMemoryState state) => hkMemoryState.t_current = state;
    internal static void InitThreadMemory(hkMemoryState state) => hkMemoryState.t_current = state;
    internal static void RestoreMemoryState(hkMemoryState state) => hkMemoryState.t_current = state;
    internal static void ReleaseMemoryState(hkMemoryState state) => hkMemoryState.t_current = null;
}
