using Havok.Vdb;
using Havok.Vdb.Convert.Array;
using System.Collections.Generic;

internal unsafe partial class Module1
{
    /// <summary>
    /// Each column is read as a full vector, so the three W values come along.
    /// </summary>
    internal static Rotation ReadRotationFromHk(hkRotationf *hkrotation)
    {
        Rotation r;
        r.Column0 = ReadVectorFromHk(&hkrotation->m_col0);
        r.Column1 = ReadVectorFromHk(&hkrotation->m_col1);
        r.Column2 = ReadVectorFromHk(&hkrotation->m_col2);
        return r;
    }

    /// <summary>
    /// The list is presized from the view size, and an empty view returns an empty list. Each
    /// element is decoded as UTF-8 up to its terminator.
    /// </summary>
    internal static IList<string> ConvertHkToStringList(StringArrayView *hkarray, StringFromNativeConverter convert)
    {
        IList<string> h = new List<string>(GetStringViewSize(hkarray));
        var i = 0;
        if (0 < GetStringViewSize(hkarray)) 
            do
            {
                h.Add(ReadUtf8String(*StringViewAt(hkarray, i)));
                i++;
            } while (i < GetStringViewSize(hkarray));
        return h;
    }
}
