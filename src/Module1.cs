/*
 * Bridges native Havok VDB and graphics records and managed .NET objects. Native "root" records
 * keep a GCHandle as a 64-bit value in their first eight bytes. The calls must come in this order
 * for each root: an Allocate method creates an empty handle and stores it there, a Set method
 * points it at a managed object, Get methods read it back through a cast, and a Free method
 * releases it and zeroes the slot. Weak roots hold a handle whose target is a WeakReference, and
 * the client and WPF helpers unwrap that to reach a Client, Panel or HwndSource. The remaining
 * methods convert vectors, boxes, transforms, colors and arrays between managed and native
 * layouts, and forward disposal and destruction of native objects to the routines for their base
 * layouts.
 */
using Havok.Vdb;
using Havok.Vdb.Convert.Array;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Color = System.Windows.Media.Color;
using SizeChangedEventArgs = System.Windows.SizeChangedEventArgs;
using Vector = Havok.Vdb.Vector;
using Transform = Havok.Vdb.Transform;

internal unsafe partial class Module1
{
    /// <summary>
    /// Casts the VDB wrapper to the base reflect layout and destroys it there; the iterator
    /// disposer below goes down the same path.
    /// </summary>
    internal static void DisposeReflectVar(hkVdbReflect.Var *e) => DestroyReflectVar((hkReflect.Var *)e);

    internal static void DisposeReflectVarIterator(hkVdbReflect.Var._Iterator *e) => DestroyReflectVar((hkReflect.Var *)e);

    /// <summary>
    /// Copies other into e through the shared core routine and returns e, so the call can stand
    /// where an assignment result is used.
    /// </summary>
    [SpecialName]
    internal static hkVdbReflect.Var *AssignReflectVar(hkVdbReflect.Var *e, hkVdbReflect.Var *other)
    {
        AssignReflectVarCore((hkReflect.Var *)e, (hkReflect.Var *)other);
        return e;
    }

    internal static void DisposeUtf8FromWide(hkUtf8.Utf8FromWide *e) => DisposeUtf8Storage((Utf8Storage *)e);

    /// <summary>
    /// Passes the connecting notification to the managed Client reached through the signaler's weak
    /// root. This happens only for APPLICATION connections; any other use returns without building
    /// connection info or touching the Client.
    /// </summary>
    internal static void RaiseClientConnecting(ClientSignaler *e, hkVdbClient *client, hkVdbConnectionUse.Enum use, hkVdbConnection *connection, hkVdbSignalResult *result)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            // A new connection info object is built from the native connection for each
            // notification.
            var p = CreateConnectionInfo(connection);
            // The signaler's slot holds a handle to a WeakReference whose target is the Client; as
            // gives null when that target is anything other than a Client.
            var h = GetHandleTarget((WeakRoot *)e).Target as Client;
            h.OnConnecting(p);
        }
    }
    /// <summary>
    /// Uses the same APPLICATION filter and weak-root lookup as RaiseClientConnecting, ending in
    /// OnConnected.
    /// </summary>
    internal static void RaiseClientConnected(ClientSignaler *e, hkVdbClient *client, hkVdbConnectionUse.Enum use, hkVdbConnection *connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            var p = CreateConnectionInfo(connection);
            var h = GetHandleTarget((WeakRoot *)e).Target as Client;
            h.OnConnected(p);
        }
    }
    /// <summary>
    /// Uses the same APPLICATION filter and lookup as the other client notifications, ending in
    /// OnDisconnecting.
    /// </summary>
    internal static void RaiseClientDisconnecting(ClientSignaler *e, hkVdbClient *client, hkVdbConnectionUse.Enum use, hkVdbConnection *connection, hkVdbSignalResult *result)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            var p = CreateConnectionInfo(connection);
            var h = GetHandleTarget((WeakRoot *)e).Target as Client;
            h.OnDisconnecting(p);
        }
    }
    /// <summary>
    /// Uses the same APPLICATION filter and lookup, ending in OnDisconnected.
    /// </summary>
    internal static void RaiseClientDisconnected(ClientSignaler *e, hkVdbClient *client, hkVdbConnectionUse.Enum use, hkVdbConnection *connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION)
        {
            var p = CreateConnectionInfo(connection);
            var h = GetHandleTarget((WeakRoot *)e).Target as Client;
            h.OnDisconnected(p);
        }
    }

    internal static void FreeWeakRootOwnerHandle(WeakRootOwner *e) => FreeGcHandle((WeakRoot *)e);

    /// <summary>
    /// Reads the handle from the first eight bytes, frees it and zeroes the slot. Afterwards, any
    /// Get or Free on the same root casts a zero IntPtr to GCHandle, and that cast throws
    /// InvalidOperationException. Each handle is therefore freed once and is not read after that.
    /// </summary>
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeGcHandle(WeakRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }

    [SecuritySafeCritical()]
    internal static WeakReference GetHandleTarget(WeakRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (WeakReference)gch.Target;
    }

    /// <summary>
    /// Copies every pair into a Dictionary first and then enumerates that copy, so the source
    /// enumerator is fully drained before the first pair comes back.
    /// </summary>
    internal static IEnumerator<KeyValuePair<string, IProperty>> ConvertPropertyPairs(IEnumerator<KeyValuePair<string, IProperty>> pairsEnumerator) => ToPropertyDictionary(pairsEnumerator).GetEnumerator();

    internal static void DisposeFirstSlot(SignalSlots.FirstSlot *e) => DisposeSignalSlot((SignalSlots.Slot *)e);

    internal static void DisposeWorkerJob(WorkerPool.WorkerJob *e) => DisposeWorkerSlot((WorkerPool.Slot *)e);

    /// <summary>
    /// Drains the enumerator from its current position. An enumerator with no items gives an empty
    /// dictionary, and a repeated key makes Add throw ArgumentException.
    /// </summary>
    internal static Dictionary<string, IProperty> ToPropertyDictionary(IEnumerator<KeyValuePair<string, IProperty>> pairsEnumerator)
    {
        var result = new Dictionary<string, IProperty>();
        // Calling MoveNext before the loop keeps Current from being read on an empty sequence.
        if (pairsEnumerator.MoveNext()) 
            do
            {
                var p = pairsEnumerator.Current;
                result.Add(p.Key, p.Value);
            } while (pairsEnumerator.MoveNext());
        return result;
    }

    /// <summary>
    /// Runs the destructor, then handles the memory according to flags. Bit 0 asks for the memory
    /// to be freed, and bit 2 chooses delete over ReleaseCmdBlockMemory. For example, flags 0 only
    /// destroys the block, flags 1 calls ReleaseCmdBlockMemory with 40 bytes, and flags 5 calls
    /// delete with 40 bytes. The pointer is returned in every case.
    /// </summary>
    internal static void* DestructCmdBlock(hkVdbCmdBlock* e, uint flags)
    {
        DestroyCmdBlock(e);
        if ((flags & 1u) != 0u) 
            if ((flags & 4u) == 0u) 
                ReleaseCmdBlockMemory(e, 40UL);
            else 
                delete(e, 40UL);
        return e;
    }

    /// <summary>
    /// Copies all four lanes of the native vector, with index 0 going to X through index 3 going to
    /// W; the order of the reads does not change the result.
    /// </summary>
    internal static Vector ReadVectorFromHkStorage(hkVector4f *hkvec)
    {
        Vector r;
        var w = *ComponentAt(hkvec, 3);
        var z = *ComponentAt(hkvec, 2);
        var y = *ComponentAt(hkvec, 1);
        var x = *ComponentAt(hkvec, 0);
        r.X = x;
        r.Y = y;
        r.Z = z;
        r.W = w;
        return r;
    }
	/// <summary>
	/// Writes X, Y and Z into lanes 0 to 2 and leaves lane 3 with the value it already held, then
	/// returns the same storage pointer so calls can be chained.
	/// </summary>
	internal static hkVector4f *WriteVectorToHkStorage(Vector clivec, hkVector4f *hkstorage)
	{
	    *(MutableComponentAt(hkstorage, 0)) = clivec.X;
	    *(MutableComponentAt(hkstorage, 1)) = clivec.Y;
	    *(MutableComponentAt(hkstorage, 2)) = clivec.Z;
	    return hkstorage;
	}
	/// <summary>
	/// Reads each pointer as a full four-lane vector, so hkmin and hkmax must each point at four
	/// floats even though a box corner needs only three.
	/// </summary>
	internal static Aabb ReadAabbFromHkStorage(float *hkmin, float *hkmax)
	{
	    Aabb r;
	    var h = ReadVectorFromHkStorage((hkVector4f *)hkmax);
	    var p = ReadVectorFromHkStorage((hkVector4f *)hkmin);
	    r.Min = p;
	    r.Max = h;
	    return r;
	}
	/// <summary>
	/// Writes three lanes of each corner through WriteVectorToHkStorage; the fourth lane of each
	/// corner keeps its old value.
	/// </summary>
	internal static void WriteAabbToHkStorage(Aabb cliaabb, float *hkminstorage, float *hkmaxstorage)
	{
	    WriteVectorToHkStorage(cliaabb.Min, (hkVector4f *)hkminstorage);
	    WriteVectorToHkStorage(cliaabb.Max, (hkVector4f *)hkmaxstorage);
	}

    /// <summary>
    /// Handles flags the same way as DestructCmdBlock, with 16 bytes. Flags 1 frees through
    /// ReleaseCompactObjectMemory, flags 5 uses delete, and any value without bit 0 only destroys
    /// the object.
    /// </summary>
    internal static void* DestructCompactObject(CompactObject* e, uint flags)
    {
        DestroyCompactObject(e);
        if ((flags & 1u) != 0u) 
            if ((flags & 4u) == 0u) 
                ReleaseCompactObjectMemory(e, 16UL);
            else 
                delete(e, 16UL);
        return e;
    }

    internal static void DisposeDx11Window(hkgWindowDX11Base *e) => DestroyWindowBase((hkgWindow *)e);

    /// <summary>
    /// ReleaseWindow runs first and the context is looked up from the window afterwards, so
    /// ReleaseWindow must leave that context pointer readable.
    /// </summary>
    internal static void DisposeWpfWindow(hkgWindowWpf *e)
    {
        ReleaseWindow((hkgWindow *)e);
        ReleaseWindowContext(GetWindowContext((hkgWindow *)e));
    }
    /// <summary>
    /// Reports the message as handled without doing any other work, whatever inViewportResize is.
    /// </summary>
    internal static HKG_WINDOW_MSG_STATUS HandleViewportResize(hkgWindowWpf *e, bool inViewportResize) => HKG_WINDOW_MSG_STATUS.HKG_WINDOW_MSG_HANDLED;
    /// <summary>
    /// Treats the user context as the owning WPF window; width and height are not passed on, and
    /// the back buffer update gets 0 as its second argument.
    /// </summary>
    internal static void OnNativeWindowResize(hkgWindow *w, uint width, uint height, void *userContext) => UpdateWpfBackBuffer((hkgWindowWpf *)userContext, 0L);

    /// <summary>
    /// Each of these disposers casts its owner record to the matching root layout and frees the
    /// GCHandle stored there, zeroing the slot.
    /// </summary>
    internal static void DisposeRenderSurfaceRef(RenderSurfaceRootOwner *e) => FreeRenderSurfaceHandle((RenderSurfaceRoot *)e);
    internal static void DisposeActionHandle(ActionRootOwner *e) => FreeActionHandle((ActionRoot *)e);
    internal static void DisposeObjectHandle(ObjectRootOwner *e) => FreeObjectHandle((ObjectRoot *)e);
    internal static void DisposePanelHandle(PanelRootOwner *e) => FreePanelHandle((PanelRoot *)e);
    internal static void DisposeD3DImageHandle(D3DImageRootOwner *e) => FreeD3DImageHandle((D3DImageRoot *)e);
    internal static void DisposeValueTypeBinding(ValueTypeRootOwner *e) => FreeValueTypeHandle((ValueTypeRoot *)e);
    internal static void DisposePanelBinding(PanelWeakRoot *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeHwndSourceBinding(HwndSourceWeakRoot *e) => FreeGcHandle((WeakRoot *)e);
    /// <summary>
    /// Always reports failure and creates nothing, whatever arguments are passed.
    /// </summary>
    internal static bool CreateWpfWindow(hkgWindowWpf *e, hkg.flags.HKG_WINDOW_CREATE_FLAG flags, hkg.flags.HKG_WINDOW_BUFFERS buffers, int w, int h, sbyte *name, void *platformHandle, void *platformParentHandle) => false;
    /// <summary>
    /// The base window shutdown runs before the WPF-specific resources are released.
    /// </summary>
    internal static void ShutdownWpfWindow(hkgWindowWpf *e)
    {
        ShutdownWindowBase((hkgWindow *)e);
        ReleaseWpfResources(e);
    }
    /// <summary>
    /// The sender and event data are dropped; only the window pointer goes on to OnWpfResized.
    /// </summary>
    internal static void OnWpfSizeChanged(hkgWindowWpf *h, object sender, SizeChangedEventArgs e) => OnWpfResized(h);
    /// <summary>
    /// The Has helpers return false when the weak target has been collected or is of another type.
    /// The Get helpers return null in the same cases, because is and as both treat null as no
    /// match.
    /// </summary>
    internal static bool HasHwndSource(HwndSourceWeakRoot *e) => GetHandleTarget((WeakRoot *)e).Target is HwndSource;
    internal static HwndSource GetHwndSource(HwndSourceWeakRoot *e) => GetHandleTarget((WeakRoot *)e).Target as HwndSource;
    internal static bool HasPanel(PanelWeakRoot *e) => GetHandleTarget((WeakRoot *)e).Target is Panel;
    internal static Panel GetPanel(PanelWeakRoot *e) => GetHandleTarget((WeakRoot *)e).Target as Panel;
    /// <summary>
    /// Reads back the boxed value stored by SetValueTypeTarget; a handle that has no target yet
    /// gives null.
    /// </summary>
    [SecuritySafeCritical()]
    internal static ValueType GetValueTypeTarget(ValueTypeRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (ValueType)gch.Target;
    }
    /// <summary>
    /// Uses the same free-then-zero steps as FreeGcHandle on a value-type root, so each root is
    /// freed only once.
    /// </summary>
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeValueTypeHandle(ValueTypeRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    [SecuritySafeCritical()]
    internal static D3DImage GetD3DImageTarget(D3DImageRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (D3DImage)gch.Target;
    }
    /// <summary>
    /// Works exactly like GetD3DImageTarget: it reads the same handle and applies the same cast.
    /// </summary>
    [SecuritySafeCritical()]
    internal static D3DImage GetD3DImageHandleTarget(D3DImageRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (D3DImage)gch.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeD3DImageHandle(D3DImageRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    [SecuritySafeCritical()]
    internal static Panel GetPanelTarget(PanelRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (Panel)gch.Target;
    }
    /// <summary>
    /// Works exactly like GetPanelTarget.
    /// </summary>
    [SecuritySafeCritical()]
    internal static Panel GetPanelHandleTarget(PanelRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (Panel)gch.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreePanelHandle(PanelRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    /// <summary>
    /// Returns the raw target without any cast, so this getter cannot throw InvalidCastException.
    /// </summary>
    [SecuritySafeCritical()]
    internal static object GetObjectTarget(ObjectRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return gch.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeObjectHandle(ObjectRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    [SecuritySafeCritical()]
    internal static Action GetActionTarget(ActionRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (Action)gch.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeActionHandle(ActionRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    [SecuritySafeCritical()]
    internal static RenderSurface GetRenderSurfaceTarget(RenderSurfaceRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (RenderSurface)gch.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeRenderSurfaceHandle(RenderSurfaceRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }

    /// <summary>
    /// Replaces the target of the existing handle in place. The handle value stored in the root
    /// stays the same, so nothing needs to be written back to e.
    /// </summary>
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static ValueTypeRoot *SetValueTypeTarget(ValueTypeRoot *e, ValueType t)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Target = t;
        return e;
    }

    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static D3DImageRoot *SetD3DImageTarget(D3DImageRoot *e, D3DImage t)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Target = t;
        return e;
    }
    /// <summary>
    /// Allocates a normal handle with no target and stores its value in the first eight bytes,
    /// replacing whatever was there. Call it once per root, before any Set or Get on that root. A
    /// target set later stays alive until FreeD3DImageHandle releases the handle.
    /// </summary>
    [SecuritySafeCritical()]
    [DebuggerStepThrough()]
    internal static D3DImageRoot *AllocateD3DImageHandle(D3DImageRoot *e)
    {
        // Converting the handle to IntPtr gives the value that the Get, Set and Free methods later
        // cast back to a GCHandle.
        var hip = (IntPtr)GCHandle.Alloc(null);
        *((long *)e) = (long)hip.ToPointer();
        return e;
    }

    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static PanelRoot *SetPanelTarget(PanelRoot *e, Panel t)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Target = t;
        return e;
    }
    [SecuritySafeCritical()]
    [DebuggerStepThrough()]
    internal static PanelRoot *AllocatePanelHandle(PanelRoot *e)
    {
        var hip = (IntPtr)GCHandle.Alloc(null);
        *((long *)e) = (long)hip.ToPointer();
        return e;
    }

    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static ObjectRoot *SetObjectTarget(ObjectRoot *e, object t)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Target = t;
        return e;
    }
    [SecuritySafeCritical()]
    [DebuggerStepThrough()]
    internal static ObjectRoot *AllocateObjectHandle(ObjectRoot *e)
    {
        var hip = (IntPtr)GCHandle.Alloc(null);
        *((long *)e) = (long)hip.ToPointer();
        return e;
    }

    /// <summary>
    /// Works exactly like GetActionTarget.
    /// </summary>
    [SecuritySafeCritical()]
    internal static Action GetActionHandleTarget(ActionRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var gch = (GCHandle)hip;
        return (Action)gch.Target;
    }

    /// <summary>
    /// Uses the same four-lane read as ReadVectorFromHkStorage.
    /// </summary>
    internal static Vector ReadVectorFromHk(hkVector4f *hkvec)
    {
        Vector r;
        var w = *ComponentAt(hkvec, 3);
        var z = *ComponentAt(hkvec, 2);
        var y = *ComponentAt(hkvec, 1);
        var x = *ComponentAt(hkvec, 0);
        r.X = x;
        r.Y = y;
        r.Z = z;
        r.W = w;
        return r;
    }
	/// <summary>
	/// Writes the same three lanes as WriteVectorToHkStorage.
	/// </summary>
	internal static hkVector4f *WriteVectorToHk(Vector clivec, hkVector4f *hkstorage)
	{
	    *(MutableComponentAt(hkstorage, 0)) = clivec.X;
	    *(MutableComponentAt(hkstorage, 1)) = clivec.Y;
	    *(MutableComponentAt(hkstorage, 2)) = clivec.Z;
	    return hkstorage;
	}
	/// <summary>
	/// Reads max and then min, but the result still puts hkmin in Min and hkmax in Max.
	/// </summary>
	internal static Aabb ReadAabbFromHk(float *hkmin, float *hkmax)
	{
	    Aabb r;
	    var h = ReadVectorFromHk((hkVector4f *)hkmax);
	    var p = ReadVectorFromHk((hkVector4f *)hkmin);
	    r.Min = p;
	    r.Max = h;
	    return r;
	}
	/// <summary>
	/// Takes the rotation from ReadRotationFromHk and the translation from a full four-lane vector
	/// read, so the translation's W is whatever native lane 3 holds.
	/// </summary>
	internal static Transform ReadTransformFromHk(hkTransformf *hktransform)
	{
	    Transform r;
	    var h = ReadRotationFromHk(GetTransformRotation(hktransform));
	    var p = ReadVectorFromHk(GetTransformTranslation(hktransform));
	    r.Translation = p;
	    r.Rotation = h;
	    return r;
	}
	/// <summary>
	/// Each channel comes from its own getter applied to the packed value; default(Color) starts
	/// every channel at zero before they are set.
	/// </summary>
	internal static Color ReadColorFromHk(uint hkcolor)
	{
	    Color r;
	    r = default(Color);
	    r.A = GetAlpha(hkcolor);
	    r.R = GetRed(hkcolor);
	    r.G = GetGreen(hkcolor);
	    r.B = GetBlue(hkcolor);
	    return r;
	}
	/// <summary>
	/// Passes the channels to PackColor in A, R, G, B order.
	/// </summary>
	internal static uint WriteColorToHk(Color clicolor) => PackColor(clicolor.A, clicolor.R, clicolor.G, clicolor.B);
	/// <summary>
	/// Returns p to the heap memory type through hkFreeEx.
	/// </summary>
	internal static void FreeHkMemory(void *p, ulong size) => hkFreeEx(hkMemoryType.HK_MEMORY_TYPE_HEAP, p);

    /// <summary>
    /// Each of these disposers casts its object to the shared signal layout and runs the common
    /// signal disposal, whatever the declared type is.
    /// </summary>
    internal static void DisposeSignalVariant01(StreamBuffer *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant02(SignalVariant02 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant03(SignalVariant03 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant04(SignalVariant04 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant05(MemoryBlock *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant06(SignalVariant06 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant07(SignalVariant07 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant08(SignalVariant08 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant09(SignalVariant09 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant10(SignalVariant10 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant11(SignalVariant11 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant12(SignalVariant12 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant13(SignalVariant13 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant14(SignalVariant14 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant15(SignalVariant15 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant16(SignalVariant16 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant17(LinkHandle *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant18(SignalVariant18 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant19(SignalVariant19 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant20(SignalVariant20 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant21(EventQueue *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant22(TickCounter *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant23(SignalVariant23 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant24(SignalVariant24 *e) => DisposeSignal((hkSignal *)e);
    internal static void DisposeSignalVariant25(SignalVariant25 *e) => DisposeSignal((hkSignal *)e);
    internal static void FreeHkBuffer(void *p, ulong size) => hkFreeEx(hkMemoryType.HK_MEMORY_TYPE_HEAP, p);

    /// <summary>
    /// Each numbered weak root frees through FreeGcHandle, so each one must keep its handle in the
    /// same first eight bytes.
    /// </summary>
    internal static void FreeWeakRoot2Handle(WeakRoot2 *e) => FreeGcHandle((WeakRoot *)e);

    /// <summary>
    /// Works like DestructCmdBlock, except that without bit 2 the memory goes back to the heap
    /// through hkFreeEx. With bit 2, delete is called with 432 bytes.
    /// </summary>
    internal static void* DestructCmdSignals(hkVdbCmdSignals* e, uint flags)
    {
        DestroyCmdSignals(e);
        if ((flags & 1u) != 0u) 
            if ((flags & 4u) == 0u) 
                hkFreeEx(hkMemoryType.HK_MEMORY_TYPE_HEAP, e);
            else 
                delete(e, 432UL);
        return e;
    }

    internal static void DisposeChannelQueue(ChannelState.ChannelQueue *e) => DisposeChannelSlot((ChannelState.Slot *)e);

    /// <summary>
    /// Treats a null list as empty, so the native array is resized to zero and nothing is copied.
    /// </summary>
    internal static void WriteUlongArray(IList<ulong> cliarray, UlongStorageArray *hkarray, UlongToNativeConverter convert)
    {
        int count;
        if (cliarray != null) 
            count = cliarray.Count;
        else 
            count = 0;
        // The loop bounds come from the native size after resizing. They match the list count only
        // when the resize yields exactly count elements.
        ResizeUlongArray(hkarray, count);
        var i = 0;
        if (0 < GetUlongArraySize((UlongArrayBase *)hkarray)) 
            do
            {
                // Stores each value as a long; in the default unchecked context the cast keeps the
                // bit pattern, so ulong.MaxValue is written as -1.
                var item = cliarray[i];
                *((long *)(UlongArrayAt((UlongArrayBase *)hkarray, i))) = (long)item;
                i++;
            } while (i < GetUlongArraySize((UlongArrayBase *)hkarray));
    }
	/// <summary>
	/// Follows the same steps as WriteUlongArray for int elements, which are stored without a cast.
	/// </summary>
	internal static void WriteIntArray(IList<int> cliarray, IntStorageArray *hkarray, IntToNativeConverter convert)
	{
	    int count;
	    if (cliarray != null) 
	        count = cliarray.Count;
	    else 
	        count = 0;
	    ResizeIntArray(hkarray, count);
	    var i = 0;
	    if (0 < GetIntArraySize((IntArrayBase *)hkarray)) 
	        do
	        {
	            var item = cliarray[i];
	            *(IntArrayAt((IntArrayBase *)hkarray, i)) = item;
	            i++;
	        } while (i < GetIntArraySize((IntArrayBase *)hkarray));
	}

    internal static void FreeWeakRoot3Handle(WeakRoot3 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeVariant25Subscriber(SignalVariant25.Subscriber *e) => DisposeVariant25Slot((SignalVariant25.Slot *)e);
    internal static void FreeWeakRoot4Handle(WeakRoot4 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeVariant24Subscriber(SignalVariant24.Subscriber *e) => DisposeVariant24Slot((SignalVariant24.Slot *)e);
    /// <summary>
    /// Uses the same four-lane read as ReadVectorFromHkStorage.
    /// </summary>
    internal static Vector ReadVectorFromHkPlain(hkVector4f *hkvec)
    {
        Vector r;
        var w = *ComponentAt(hkvec, 3);
        var z = *ComponentAt(hkvec, 2);
        var y = *ComponentAt(hkvec, 1);
        var x = *ComponentAt(hkvec, 0);
        r.X = x;
        r.Y = y;
        r.Z = z;
        r.W = w;
        return r;
    }
    internal static void DisposeListenerSlot(ListenerSlot *e) => DisposeListenerSlot((ListenerSlotBase *)e);
    internal static void FreeWeakRoot5Handle(WeakRoot5 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeVariant15Subscriber(SignalVariant15.Subscriber *e) => DisposeVariant15Slot((SignalVariant15.Slot *)e);
    internal static void DisposeVariant11Subscriber(SignalVariant11.Subscriber *e) => DisposeVariant11Slot((SignalVariant11.Slot *)e);
    internal static void DisposeSecondSlot(SignalSlots.SecondSlot *e) => DisposeSignalSlot((SignalSlots.Slot *)e);

    /// <summary>
    /// Passes a default converter instance to ConvertHkToStringList and returns its list.
    /// </summary>
    internal static IList<string> ReadStringArray(StringArrayView *hkarray)
    {
        var convert = default(StringFromNativeConverter);
        return ConvertHkToStringList(hkarray, convert);
    }
    internal static void FreeWeakRoot6Handle(WeakRoot6 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeVariant23Subscriber(SignalVariant23.Subscriber *e) => DisposeVariant23Slot((SignalVariant23.Slot *)e);

    internal static Color ReadColorFromHkAlt(uint hkcolor)
    {
        Color r;
        r = default(Color);
        r.A = GetAlpha(hkcolor);
        r.R = GetRed(hkcolor);
        r.G = GetGreen(hkcolor);
        r.B = GetBlue(hkcolor);
        return r;
    }

    /// <summary>
    /// Only APPLICATION connections reach HandleObjectHandlerConnection, which gets 0 as its second
    /// argument; any other use returns without work.
    /// </summary>
    internal static void OnObjectHandlerConnectionUse(ObjectHandlerSignaler *e, hkVdbClient *client, hkVdbConnectionUse.Enum use, hkVdbConnection *connection)
    {
        if (use == hkVdbConnectionUse.Enum.APPLICATION) 
        {
            HandleObjectHandlerConnection(e, 0L);
            return;
        }
    }
    internal static void FreeWeakRoot7Handle(WeakRoot7 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeRegistryHandle(RegistryRootOwner *e) => FreeDisposedRegistryHandle((RegistryRoot *)e);
    internal static void DisposeObjectsChangedHandle(ObjectsChangedRootOwner *e) => FreeObjectsChangedHandle((ObjectsChangedRoot *)e);
    internal static void FreeWeakRoot8Handle(WeakRoot8 *e) => FreeGcHandle((WeakRoot *)e);
    /// <summary>
    /// Returns the event args stored in the root's handle; the Alt getter below behaves
    /// identically.
    /// </summary>
    [SecuritySafeCritical()]
    internal static ObjectsChangedEventArgs GetObjectsChangedArgsTarget(ObjectsChangedRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        return (ObjectsChangedEventArgs)p.Target;
    }
    [SecuritySafeCritical()]
    internal static ObjectsChangedEventArgs GetObjectsChangedArgsTargetAlt(ObjectsChangedRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        return (ObjectsChangedEventArgs)p.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeObjectsChangedHandle(ObjectsChangedRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    /// <summary>
    /// Returns the registry stored in the root's handle; the Alt getter below behaves identically.
    /// </summary>
    [SecuritySafeCritical()]
    internal static DisposedObjectRegistry GetDisposedRegistryTarget(RegistryRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        return (DisposedObjectRegistry)p.Target;
    }
    [SecuritySafeCritical()]
    internal static DisposedObjectRegistry GetDisposedRegistryTargetAlt(RegistryRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        return (DisposedObjectRegistry)p.Target;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static void FreeDisposedRegistryHandle(RegistryRoot *e)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Free();
        *((long *)e) = 0L;
    }
    [SecurityCritical()]
    [DebuggerStepThrough()]
    internal static ObjectsChangedRoot *SetObjectsChangedTarget(ObjectsChangedRoot *e, ObjectsChangedEventArgs t)
    {
        var hip = new IntPtr(*((long *)e));
        var p = (GCHandle)hip;
        p.Target = t;
        return e;
    }

    /// <summary>
    /// Passes a default converter instance to ConvertHkToUlongList.
    /// </summary>
    internal static IList<ulong> ReadUlongListFromHk(UlongArrayView* hkarray)
    {
        var convert = default(UlongFromNativeConverter);
        return ConvertHkToUlongList(hkarray, convert);
    }

    internal static void DisposeVariant04Subscriber(SignalVariant04.Subscriber *e) => DisposeVariant04Slot((SignalVariant04.Slot *)e);
    internal static void DisposeVariant20Subscriber(SignalVariant20.Subscriber *e) => DisposeVariant20Slot((SignalVariant20.Slot *)e);
    internal static void DisposeVariant19Subscriber(SignalVariant19.Subscriber *e) => DisposeVariant19Slot((SignalVariant19.Slot *)e);
    internal static void DisposeEventEntry(EventQueue.EventEntry *e) => DisposeEventQueueSlot((EventQueue.Slot *)e);
    internal static void DisposeVariant18Subscriber(SignalVariant18.Subscriber *e) => DisposeVariant18Slot((SignalVariant18.Slot *)e);
    internal static void DisposeThirdSlot(SignalSlots.ThirdSlot *e) => DisposeSignalSlot((SignalSlots.Slot *)e);

    /// <summary>
    /// Presizes the list to the native count and reads each element's eight bytes as a ulong, so a
    /// stored -1 comes back as ulong.MaxValue. An empty view returns an empty list.
    /// </summary>
    internal static IList<ulong> ConvertHkToUlongList(UlongArrayView *hkarray, UlongFromNativeConverter convert)
    {
        IList<ulong> h = new List<ulong>(GetUlongViewSize(hkarray));
        var i = 0;
        if (0 < GetUlongViewSize(hkarray)) 
            do
            {
                var p = UlongViewAt(hkarray, i);
                var item = (ulong)(*((long *)p));
                h.Add(item);
                i++;
            } while (i < GetUlongViewSize(hkarray));
        return h;
    }

    internal static void FreeWeakRoot9Handle(WeakRoot9 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeMemoryBlockPage(MemoryBlock.MemoryBlockPage *e) => DisposeMemoryBlockSlot((MemoryBlock.Slot *)e);
    internal static void DisposeVariant04SecondSubscriber(SignalVariant04.SecondSubscriber *e) => DisposeVariant04Slot((SignalVariant04.Slot *)e);
    internal static void FreeWeakRoot10Handle(WeakRoot10 *e) => FreeGcHandle((WeakRoot *)e);
    internal static void DisposeVariant06Subscriber(SignalVariant06.Subscriber *e) => DisposeVariant06Slot((SignalVariant06.Slot *)e);
    internal static void FreeWeakRoot11Handle(WeakRoot11 *e) => FreeGcHandle((WeakRoot *)e);
    /// <summary>
    /// Disposes the platform-info part of the record and returns the same pointer.
    /// </summary>
    internal static hkVdbClientInfo *DisposeClientInfo(hkVdbClientInfo *e)
    {
        DisposePlatformInfo((hkPlatformInfo *)e);
        return e;
    }

    /// <summary>
    /// Passes a default converter instance to ConvertHkToIntList.
    /// </summary>
    internal static IList<int> ReadIntListFromHk(IntArrayView *hkarray)
    {
        var convert = default(IntFromNativeConverter);
        return ConvertHkToIntList(hkarray, convert);
    }
    internal static void DisposeVariant03Subscriber(SignalVariant03.Subscriber *e) => DisposeVariant03Slot((SignalVariant03.Slot *)e);
    internal static void DisposeVariant02Subscriber(SignalVariant02.Subscriber *e) => DisposeVariant02Slot((SignalVariant02.Slot *)e);
    internal static void DisposeStreamBufferChunk(StreamBuffer.StreamBufferChunk *e) => DisposeStreamBufferSlot((StreamBuffer.Slot *)e);

    /// <summary>
    /// Copies each int from the native view into a presized list in index order; an empty view
    /// returns an empty list.
    /// </summary>
    internal static IList<int> ConvertHkToIntList(IntArrayView *hkarray, IntFromNativeConverter convert)
    {
        IList<int> h = new List<int>(GetIntViewSize(hkarray));
        var i = 0;
        if (0 < GetIntViewSize(hkarray)) 
            do
            {
                var p = IntViewAt(hkarray, i);
                h.Add(*p);
                i++;
            } while (i < GetIntViewSize(hkarray));
        return h;
    }
	/// <summary>
	/// Works exactly like ReadColorFromHk: one getter per channel on a zeroed Color.
	/// </summary>
	internal static Color ReadColorFromHkLast(uint hkcolor)
	{
	    Color r;
	    r = default(Color);
	    r.A = GetAlpha(hkcolor);
	    r.R = GetRed(hkcolor);
	    r.G = GetGreen(hkcolor);
	    r.B = GetBlue(hkcolor);
	    return r;
	}
}
