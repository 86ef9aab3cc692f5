using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Havok.Vdb.Convert.Array;
using Aabb = Havok.Vdb.Aabb;
using Vector = Havok.Vdb.Vector;

internal unsafe partial class Module1
{
    /// <summary>
    /// The value a reflected var holds. The friendly view converts it (Vector, Aabb, Transform,
    /// Color, lists, string); the raw view keeps the stored form: numbers as they are, a colour as
    /// its packed uint, a vector as hkVector4f, an Aabb as two, a transform as hkTransformf, and a
    /// string or list as its native pointer.
    /// </summary>
    internal static object ReadPropertyValue(hkReflect.Var* var, bool raw)
    {
        var a = (byte*)GetObjectPtr(var);
        switch (GetVarKind(var))
        {
            case hkReflectKind.Int: return *(int*)a;
            case hkReflectKind.UInt: return *(uint*)a;
            case hkReflectKind.Long: return *(long*)a;
            case hkReflectKind.ULong: return *(ulong*)a;
            case hkReflectKind.Float: return *(float*)a;
            case hkReflectKind.Double: return *(double*)a;
            case hkReflectKind.Bool: return *(bool*)a;
            case hkReflectKind.Color: return raw ? *(uint*)a : ReadColorValue(*(uint*)a);
            case hkReflectKind.Vector: return raw ? *(hkVector4f*)a : (object)ReadVectorFromHk((hkVector4f*)a);
            case hkReflectKind.Aabb: return raw ? new[] { ((hkVector4f*)a)[0], ((hkVector4f*)a)[1] } : (object)ReadAabbFromHk((float*)a, (float*)a + 4);
            case hkReflectKind.Transform: return raw ? *(hkTransformf*)a : (object)ReadTransformFromHk((hkTransformf*)a);
        }
        if (raw)
            return *(IntPtr*)a;
        switch (GetVarKind(var))
        {
            case hkReflectKind.String: return ReadUtf8String(*(sbyte**)a);
            case hkReflectKind.UlongList: return ReadUlongListFromHk(*(UlongArrayView**)a);
            case hkReflectKind.IntList: return ReadIntListFromHk(*(IntArrayView**)a);
            default: return ReadStringArray(*(StringArrayView**)a);
        }
    }

    /// <summary>
    /// Writes a friendly value into the var's storage. A vector keeps its stored W; a transform
    /// and a string list have no writer.
    /// </summary>
    internal static void WritePropertyValue(hkReflect.Var* var, object value)
    {
        var a = (byte*)GetObjectPtr(var);
        switch (GetVarKind(var))
        {
            case hkReflectKind.Int: *(int*)a = (int)value; break;
            case hkReflectKind.UInt: *(uint*)a = (uint)value; break;
            case hkReflectKind.Long: *(long*)a = (long)value; break;
            case hkReflectKind.ULong: *(ulong*)a = (ulong)value; break;
            case hkReflectKind.Float: *(float*)a = (float)value; break;
            case hkReflectKind.Double: *(double*)a = (double)value; break;
            case hkReflectKind.Bool: *(bool*)a = (bool)value; break;
            case hkReflectKind.Color: *(uint*)a = WriteColorValue(value); break;
            case hkReflectKind.Vector: WriteVectorToHk((Vector)value, (hkVector4f*)a); break;
            case hkReflectKind.Aabb: WriteAabbToHkStorage((Aabb)value, (float*)a, (float*)a + 4); break;
            case hkReflectKind.String:
                // The storage keeps the converted chars, so they are not disposed here.
                hkUtf8.Utf8FromWide chars;
                InitUtf8FromWide(&chars, (string)value);
                *(sbyte**)a = Utf8Chars(&chars);
                break;
            case hkReflectKind.UlongList: WriteUlongArray((IList<ulong>)value, *(UlongStorageArray**)a, default(UlongToNativeConverter)); break;
            case hkReflectKind.IntList: WriteIntArray((IList<int>)value, *(IntStorageArray**)a, default(IntToNativeConverter)); break;
            default: throw new NotSupportedException("No writer for " + GetVarKind(var));
        }
    }

    // Color is WPF's: these keep it out of the callers' bodies, which then run without WPF.
    [MethodImpl(MethodImplOptions.NoInlining)]
    static object ReadColorValue(uint hkcolor) => ReadColorFromHk(hkcolor);
    [MethodImpl(MethodImplOptions.NoInlining)]
    static uint WriteColorValue(object clicolor) => WriteColorToHk((System.Windows.Media.Color)clicolor);

    internal static string ReadUtf8String(sbyte* hkstring)
    {
        hkUtf8.WideFromUtf8 wide;
        InitWideFromUtf8(&wide, hkstring);
        var s = ReadWideString(&wide);
        DisposeUtf8Storage((Utf8Storage*)&wide);
        return s;
    }

    /// <summary>
    /// Sets the buffer to the path's UTF-8 text.
    /// </summary>
    internal static void SetStringBufText(string cliproppath, hkStringBuf* hkstorage)
    {
        hkUtf8.Utf8FromWide path;
        InitUtf8FromWide(&path, cliproppath);
        hkStringBuf_replace(hkstorage, 0, hkstorage->m_length, Utf8Chars(&path));
        DisposeUtf8FromWide(&path);
    }

    /// <summary>
    /// Replaces count bytes of the buffer at index with the object's invariant text (a null object
    /// has none), so MarshalPropertyPath puts the object's text before the path.
    /// </summary>
    internal static void ReplaceWithObjectText(object cliobject, hkStringBuf* hkstorage, int index, int count)
    {
        hkUtf8.Utf8FromWide text;
        InitUtf8FromWide(&text, string.Format(CultureInfo.InvariantCulture, "{0}", cliobject));
        hkStringBuf_replace(hkstorage, index, count, Utf8Chars(&text));
        DisposeUtf8FromWide(&text);
    }
}
