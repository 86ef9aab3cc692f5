// Stand-in for the engine's reflection (hkReflect, hkVdbReflect), its UTF-8 conversions, string
// buffer and object tweaker, not the engine itself. A record is a native block of named, typed
// fields. Every reflected value (hkReflect.Var, RecordVar, CompoundVar, hkVdbReflect.Var and its
// iterator) is a block whose first 8 bytes hold a GCHandle to what it views: a record, one value
// or an iteration over a record's fields.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Havok.Vdb;

internal enum hkReflectKind { Int, UInt, Long, ULong, Float, Double, Bool, Color, String, Vector, Aabb, Transform, UlongList, IntList, StringList }

/// <summary>A packed ARGB colour, as a record field holds it.</summary>
internal struct hkColor { internal uint m_argb; }

/// <summary>One typed value at a native address: a record's field, or a copy that owns its storage.</summary>
internal sealed class hkReflectValue
{
    internal hkReflectKind m_kind;
    internal IntPtr m_name;
    internal IntPtr m_address;
    internal bool m_owned;
}

/// <summary>A record: its type (a native UTF-8 name shared by the type's records), its fields in order and the block that holds their values.</summary>
internal sealed class hkReflectRecord : hkStandIn
{
    internal IntPtr m_type;
    internal readonly List<hkReflectValue> m_fields = new List<hkReflectValue>();
    internal IntPtr m_data;
}

/// <summary>An iteration over a record's fields. The iterator block holds the current field's var after its handle.</summary>
internal sealed class hkReflectIteration
{
    internal hkReflectRecord m_record;
    internal int m_index = -1;
}

internal unsafe struct Utf8Storage { internal void* m_data; }

internal struct hkUtf8
{
    internal struct Utf8FromWide { internal Utf8Storage m_storage; }
    internal struct WideFromUtf8 { internal Utf8Storage m_storage; }
}

internal unsafe struct hkStringBuf
{
    internal sbyte* m_chars;
    internal int m_length;
}

internal struct hkVdbTweaker { }

/// <summary>The tweaker of one object: it writes values into the object's record.</summary>
internal sealed class hkVdbTweakerStandIn : hkStandIn
{
    internal IntPtr m_object;
}

internal unsafe partial class Module1
{
    /// <summary>Each field's value sits in a slot of this many bytes in the record's block.</summary>
    internal const int ReflectSlot = 64;
    internal static readonly Dictionary<string, IntPtr> s_reflectTypes = new Dictionary<string, IntPtr>();

    private static object VarTarget(void* v) => *(IntPtr*)v == IntPtr.Zero ? null : GCHandle.FromIntPtr(*(IntPtr*)v).Target;
    private static void SetVarTarget(void* v, object target) => *(IntPtr*)v = target == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(target));
    private static hkReflectRecord RecordOf(void* v) => (hkReflectRecord)VarTarget(v);

    internal static IntPtr NewUtf8(string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        var p = (byte*)AllocateNative((ulong)bytes.Length + 1);
        Marshal.Copy(bytes, 0, (IntPtr)p, bytes.Length);
        return (IntPtr)p;
    }

    internal static string Utf8ToString(sbyte* s)
    {
        var n = 0;
        while (s[n] != 0)
            n++;
        return new string(s, 0, n, Encoding.UTF8);
    }

    private static hkReflectValue FieldNamed(hkReflectRecord r, sbyte* name)
    {
        var s = name == null ? null : Utf8ToString(name);
        return r.m_fields.Find(f => Utf8ToString((sbyte*)f.m_name) == s);
    }

    internal static long GetObjectPtr(hkReflect.Var* v)
    {
        var t = VarTarget(v);
        return (long)(t is hkReflectRecord r ? r.m_data : ((hkReflectValue)t).m_address);
    }

    internal static hkReflectKind GetVarKind(hkReflect.Var* v) => ((hkReflectValue)VarTarget(v)).m_kind;
    internal static sbyte* GetVarType(hkReflect.Var* v) => (sbyte*)RecordOf(v).m_type;
    internal static int GetPropertyCount(hkVdbReflect.Var* v) => RecordOf(v).m_fields.Count;
    internal static void ReduceReference(hkVdbReflect.Var* v, int count) => RecordOf(v).m_refCount -= count;

    /// <summary>Makes field a var on the record's field of that name; false when there is none.</summary>
    internal static bool FindField(hkVdbReflect.Var* record, sbyte* name, hkReflect.Var* field)
    {
        var f = FieldNamed(RecordOf(record), name);
        SetVarTarget(field, f);
        return f != null;
    }

    internal static void InitReflectVarIterator(hkVdbReflect.Var._Iterator* it, hkVdbReflect.Var* record)
    {
        SetVarTarget(it, new hkReflectIteration { m_record = RecordOf(record) });
        SetVarTarget(IteratorValue(it), null);
    }

    internal static bool AdvanceReflectVarIterator(hkVdbReflect.Var._Iterator* it)
    {
        var i = (hkReflectIteration)VarTarget(it);
        DestroyReflectVar(IteratorValue(it));
        if (i.m_index < i.m_record.m_fields.Count)
            i.m_index++;
        if (i.m_index == i.m_record.m_fields.Count)
            return false;
        SetVarTarget(IteratorValue(it), i.m_record.m_fields[i.m_index]);
        return true;
    }

    internal static hkReflect.Var* IteratorValue(hkVdbReflect.Var._Iterator* it) => (hkReflect.Var*)((byte*)it + 8);
    internal static sbyte* IteratorName(hkVdbReflect.Var._Iterator* it) => (sbyte*)((hkReflectValue)VarTarget(IteratorValue(it))).m_name;

    private static void CopyVar(void* target, void* source) => SetVarTarget(target, VarTarget(source));
    internal static void CopyReflectVar(hkReflect.Var* target, hkReflect.Var* source) => CopyVar(target, source);
    internal static void CopyReflectVar(hkReflect.RecordVar* target, hkReflect.RecordVar* source) => CopyVar(target, source);
    internal static void DestroyReflectVar(hkReflect.RecordVar* target) => DestroyReflectVar((hkReflect.Var*)target);
    internal static void CopyReflectVar(hkReflect.CompoundVar* target, hkReflect.CompoundVar* source) => CopyVar(target, source);
    internal static void DestroyReflectVar(hkReflect.CompoundVar* target) => DestroyReflectVar((hkReflect.Var*)target);

    internal static void AssignReflectVarCore(hkReflect.Var* target, hkReflect.Var* source)
    {
        if (target == source)
            return;
        DestroyReflectVar(target);
        CopyVar(target, source);
    }

    /// <summary>Frees the var's handle; an iterator also its current field's var, a value copy its storage.</summary>
    internal static void DestroyReflectVar(hkReflect.Var* v)
    {
        var t = VarTarget(v);
        if (t == null)
            return;
        if (t is hkReflectIteration)
            DestroyReflectVar(IteratorValue((hkVdbReflect.Var._Iterator*)v));
        if (t is hkReflectValue x && x.m_owned)
        {
            FreeNative((void*)x.m_address, ReflectSlot);
            x.m_address = IntPtr.Zero;
        }
        GCHandle.FromIntPtr(*(IntPtr*)v).Free();
        *(IntPtr*)v = IntPtr.Zero;
    }

    internal static void InitUtf8FromWide(hkUtf8.Utf8FromWide* e, string s) => e->m_storage.m_data = s == null ? null : (void*)NewUtf8(s);
    internal static sbyte* Utf8Chars(hkUtf8.Utf8FromWide* e) => (sbyte*)e->m_storage.m_data;

    internal static void InitWideFromUtf8(hkUtf8.WideFromUtf8* e, sbyte* s)
    {
        e->m_storage.m_data = null;
        if (s == null)
            return;
        var text = Utf8ToString(s);
        var p = (char*)AllocateNative(((ulong)text.Length + 1) * 2);
        for (var i = 0; i < text.Length; i++)
            p[i] = text[i];
        e->m_storage.m_data = p;
    }

    internal static char* WideChars(hkUtf8.WideFromUtf8* e) => (char*)e->m_storage.m_data;

    internal static void DisposeUtf8Storage(Utf8Storage* e)
    {
        FreeNative(e->m_data, 0);
        e->m_data = null;
    }

    /// <summary>Replaces count bytes at index with the text (null: none).</summary>
    internal static void hkStringBuf_replace(hkStringBuf* b, int index, int count, sbyte* text)
    {
        var n = 0;
        while (text != null && text[n] != 0)
            n++;
        var length = b->m_length - count + n;
        var chars = (sbyte*)AllocateNative((ulong)length + 1);
        Buffer.MemoryCopy(b->m_chars, chars, length, index);
        Buffer.MemoryCopy(text, chars + index, length, n);
        Buffer.MemoryCopy(b->m_chars + index + count, chars + index + n, length, b->m_length - index - count);
        FreeNative(b->m_chars, 0);
        b->m_chars = chars;
        b->m_length = length;
    }

    internal static sbyte* hkStringBuf_cString(hkStringBuf* b) => b->m_chars;

    internal static void hkStringBuf_dispose(hkStringBuf* b)
    {
        FreeNative(b->m_chars, 0);
        b->m_chars = null;
        b->m_length = 0;
    }

    internal static hkReflect.RecordVar* hkVdbTweaker_getObject(hkVdbTweaker* t) => (hkReflect.RecordVar*)StandIn<hkVdbTweakerStandIn>(t).m_object;

    /// <summary>The object lives while its record is referenced.</summary>
    internal static bool hkVdbTweaker_isAlive(hkVdbTweaker* t) => RecordOf(hkVdbTweaker_getObject(t)).m_refCount > 0;

    /// <summary>Makes copy a var on a copy of the value at the path, in storage of its own; a list is copied too.</summary>
    internal static bool hkVdbTweaker_getValue(hkVdbTweaker* t, sbyte* path, hkReflect.Var* copy)
    {
        var f = FieldNamed(RecordOf(hkVdbTweaker_getObject(t)), path);
        if (f == null)
            return false;
        var c = new hkReflectValue { m_kind = f.m_kind, m_name = f.m_name, m_address = (IntPtr)AllocateNative(ReflectSlot), m_owned = true };
        Buffer.MemoryCopy((void*)f.m_address, (void*)c.m_address, ReflectSlot, ReflectSlot);
        if (f.m_kind == hkReflectKind.UlongList || f.m_kind == hkReflectKind.IntList)
        {
            var from = *(hkArrayHeader**)f.m_address;
            var to = (hkArrayHeader*)AllocateNative((ulong)sizeof(hkArrayHeader));
            var elementSize = f.m_kind == hkReflectKind.UlongList ? 8 : 4;
            ResizeNativeArray(to, from->m_size, elementSize);
            Buffer.MemoryCopy(from->m_data, to->m_data, from->m_size * elementSize, from->m_size * elementSize);
            *(hkArrayHeader**)c.m_address = to;
        }
        SetVarTarget(copy, c);
        return true;
    }

    /// <summary>Writes the value into the object's field at the path; false when there is none of the value's kind.</summary>
    internal static bool hkVdbTweaker_setValue(hkVdbTweaker* t, sbyte* path, hkReflect.Var* value)
    {
        var f = FieldNamed(RecordOf(hkVdbTweaker_getObject(t)), path);
        var v = (hkReflectValue)VarTarget(value);
        if (f == null || f.m_kind != v.m_kind)
            return false;
        Buffer.MemoryCopy((void*)v.m_address, (void*)f.m_address, ReflectSlot, ReflectSlot);
        return true;
    }
}

internal static unsafe partial class hkVdbFeed
{
    /// <summary>
    /// A record of the type with the fields in order, each value in its native form (a Vector as
    /// hkVector4f, an Aabb as two, a Transform as hkTransformf, an hkColor as its packed uint, a string as UTF-8, a list as the
    /// native array). Its reference count starts at 1.
    /// </summary>
    internal static hkReflect.RecordVar* NewRecord(string typeName, params (string Name, object Value)[] fields)
    {
        var r = new hkReflectRecord();
        lock (Module1.s_reflectTypes)
        {
            if (!Module1.s_reflectTypes.TryGetValue(typeName, out r.m_type))
                Module1.s_reflectTypes.Add(typeName, r.m_type = Module1.NewUtf8(typeName));
        }
        r.m_data = (IntPtr)Module1.AllocateNative((ulong)(Module1.ReflectSlot * Math.Max(fields.Length, 1)));
        for (var i = 0; i < fields.Length; i++)
        {
            var a = (byte*)r.m_data + Module1.ReflectSlot * i;
            r.m_fields.Add(new hkReflectValue { m_kind = Store(a, fields[i].Value), m_name = Module1.NewUtf8(fields[i].Name), m_address = (IntPtr)a });
        }
        return Module1.NewStandIn<hkReflect.RecordVar>(r, 24);
    }

    private static hkReflectKind Store(byte* a, object value)
    {
        switch (value)
        {
            case int x: *(int*)a = x; return hkReflectKind.Int;
            case uint x: *(uint*)a = x; return hkReflectKind.UInt;
            case long x: *(long*)a = x; return hkReflectKind.Long;
            case ulong x: *(ulong*)a = x; return hkReflectKind.ULong;
            case float x: *(float*)a = x; return hkReflectKind.Float;
            case double x: *(double*)a = x; return hkReflectKind.Double;
            case bool x: *(bool*)a = x; return hkReflectKind.Bool;
            case hkColor x: *(uint*)a = x.m_argb; return hkReflectKind.Color;
            case string x: *(IntPtr*)a = Module1.NewUtf8(x); return hkReflectKind.String;
            case Vector x: StoreVector((float*)a, x); return hkReflectKind.Vector;
            case Aabb x: StoreVector((float*)a, x.Min); StoreVector((float*)a + 4, x.Max); return hkReflectKind.Aabb;
            case Transform x:
                StoreVector((float*)a, x.Rotation.Column0);
                StoreVector((float*)a + 4, x.Rotation.Column1);
                StoreVector((float*)a + 8, x.Rotation.Column2);
                StoreVector((float*)a + 12, x.Translation);
                return hkReflectKind.Transform;
            case IList<ulong> x: *(UlongArrayView**)a = NewUlongArray(x); return hkReflectKind.UlongList;
            case IList<int> x: *(IntArrayView**)a = NewIntArray(x); return hkReflectKind.IntList;
            case IList<string> x: *(StringArrayView**)a = NewStringArray(x); return hkReflectKind.StringList;
            default: throw new ArgumentException("No reflected kind for " + value);
        }
    }

    private static void StoreVector(float* f, Vector v)
    {
        f[0] = v.X;
        f[1] = v.Y;
        f[2] = v.Z;
        f[3] = v.W;
    }

    /// <summary>A tweaker on the object that the record holds.</summary>
    internal static hkVdbTweaker* NewTweaker(hkReflect.RecordVar* record) => Module1.NewStandIn<hkVdbTweaker>(new hkVdbTweakerStandIn { m_object = (IntPtr)record });
}
