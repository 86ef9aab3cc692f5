namespace Havok.Vdb.Convert.Array
{
    /// <summary>
    /// Selects the ulong list to native array conversion.
    /// </summary>
    internal struct UlongToNativeConverter { }

    /// <summary>
    /// Selects the int list to native array conversion.
    /// </summary>
    internal struct IntToNativeConverter { }

    /// <summary>
    /// Selects the native array to ulong list conversion.
    /// </summary>
    internal struct UlongFromNativeConverter { }

    /// <summary>
    /// Selects the native array to int list conversion.
    /// </summary>
    internal struct IntFromNativeConverter { }

    /// <summary>
    /// Selects the native UTF-8 string array to string list conversion.
    /// </summary>
    internal struct StringFromNativeConverter { }
}
