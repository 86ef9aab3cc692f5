// Stand-in for the engine's native SDK, not the engine itself: the opaque engine types that only
// Module1's native destructor thunks name, and the engine teardown calls those thunks make.
// The stand-in holds no state in them, so their teardown has nothing to do.
internal struct WeakRoot { }
internal struct WeakRoot2 { }
internal struct WeakRoot3 { }
internal struct WeakRoot4 { }
internal struct WeakRoot5 { }
internal struct WeakRoot6 { }
internal struct WeakRoot7 { }
internal struct WeakRoot8 { }
internal struct WeakRoot9 { }
internal struct WeakRoot10 { }
internal struct WeakRoot11 { }
internal struct WeakRootOwner { }
internal struct PanelWeakRoot { }
internal struct HwndSourceWeakRoot { }
internal struct ActionRoot { }
internal struct ActionRootOwner { }
internal struct ObjectRoot { }
internal struct ObjectRootOwner { }
internal struct PanelRoot { }
internal struct PanelRootOwner { }
internal struct D3DImageRoot { }
internal struct D3DImageRootOwner { }
internal struct ValueTypeRoot { }
internal struct ValueTypeRootOwner { }
internal struct RenderSurfaceRoot { }
internal struct RenderSurfaceRootOwner { }
internal struct RegistryRoot { }
internal struct RegistryRootOwner { }
internal struct ObjectsChangedRoot { }
internal struct ObjectsChangedRootOwner { }
internal struct SignalVariant02 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant03 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant04 { internal struct Subscriber { } internal struct SecondSubscriber { } internal struct Slot { } }
internal struct SignalVariant06 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant07 { }
internal struct SignalVariant08 { }
internal struct SignalVariant09 { }
internal struct SignalVariant10 { }
internal struct SignalVariant11 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant12 { }
internal struct SignalVariant13 { }
internal struct SignalVariant14 { }
internal struct SignalVariant15 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant16 { }
internal struct SignalVariant18 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant19 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant20 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant23 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant24 { internal struct Subscriber { } internal struct Slot { } }
internal struct SignalVariant25 { internal struct Subscriber { } internal struct Slot { } }
internal struct StreamBuffer { internal struct StreamBufferChunk { } internal struct Slot { } }
internal struct MemoryBlock { internal struct MemoryBlockPage { } internal struct Slot { } }
internal struct LinkHandle { }
internal struct EventQueue { internal struct EventEntry { } internal struct Slot { } }
internal struct TickCounter { }
internal struct SignalSlots { internal struct FirstSlot { } internal struct SecondSlot { } internal struct ThirdSlot { } internal struct Slot { } }
internal struct WorkerPool { internal struct WorkerJob { } internal struct Slot { } }
internal struct ChannelState { internal struct ChannelQueue { } internal struct Slot { } }
internal struct ListenerSlot { }
internal struct ListenerSlotBase { }
internal struct CompactObject { }
internal struct hkVdbCmdBlock { }
internal struct hkSignal { }
internal struct hkVdbClientInfo { }
internal struct hkPlatformInfo { }

internal unsafe partial class Module1
{
    internal static void DestroyCmdBlock(hkVdbCmdBlock* e) { }
    internal static void ReleaseCmdBlockMemory(hkVdbCmdBlock* e, ulong size) => FreeNative(e, size);
    internal static void DestroyCompactObject(CompactObject* e) { }
    internal static void ReleaseCompactObjectMemory(CompactObject* e, ulong size) => FreeNative(e, size);
    internal static void DisposeSignal(hkSignal* e) { }
    internal static void DisposeSignalSlot(SignalSlots.Slot* e) { }
    internal static void DisposeWorkerSlot(WorkerPool.Slot* e) { }
    internal static void DisposeChannelSlot(ChannelState.Slot* e) { }
    internal static void DisposeListenerSlot(ListenerSlotBase* e) { }
    internal static void DisposeEventQueueSlot(EventQueue.Slot* e) { }
    internal static void DisposeMemoryBlockSlot(MemoryBlock.Slot* e) { }
    internal static void DisposeStreamBufferSlot(StreamBuffer.Slot* e) { }
    internal static void DisposePlatformInfo(hkPlatformInfo* e) { }
    internal static void DisposeVariant02Slot(SignalVariant02.Slot* e) { }
    internal static void DisposeVariant03Slot(SignalVariant03.Slot* e) { }
    internal static void DisposeVariant04Slot(SignalVariant04.Slot* e) { }
    internal static void DisposeVariant06Slot(SignalVariant06.Slot* e) { }
    internal static void DisposeVariant11Slot(SignalVariant11.Slot* e) { }
    internal static void DisposeVariant15Slot(SignalVariant15.Slot* e) { }
    internal static void DisposeVariant18Slot(SignalVariant18.Slot* e) { }
    internal static void DisposeVariant19Slot(SignalVariant19.Slot* e) { }
    internal static void DisposeVariant20Slot(SignalVariant20.Slot* e) { }
    internal static void DisposeVariant23Slot(SignalVariant23.Slot* e) { }
    internal static void DisposeVariant24Slot(SignalVariant24.Slot* e) { }
    internal static void DisposeVariant25Slot(SignalVariant25.Slot* e) { }
    /// <summary>
    /// Copies only the pointer, so both hold the same string in this stub, while the engine's
    /// hkStringPtr copy duplicates a string it owns.
    /// </summary>
    internal static void CopyStringPtr(hkStringPtr* target, hkStringPtr* source) => *target = *source;
    /// <summary>
    /// Clears the pointer without freeing the string in this stub, while the engine's hkStringPtr
    /// destructor frees a string it owns.
    /// </summary>
    internal static void DestroyStringPtr(hkStringPtr* target) => *target = default(hkStringPtr);
}
