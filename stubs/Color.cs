// Stand-in for the engine's native SDK, not the engine itself: its packed 0xAARRGGBB colour
// helpers.
using System;

internal partial class Module1
{
    internal static byte GetAlpha(uint c) => (byte)(c >> 24);
    internal static byte GetRed(uint c) => (byte)(c >> 16);
    internal static byte GetGreen(uint c) => (byte)(c >> 8);
    internal static byte GetBlue(uint c) => (byte)c;
    internal static uint PackColor(byte a, byte r, byte g, byte b) => (uint)(a << 24 | r << 16 | g << 8 | b);

    /// <summary>Hue, saturation, value and alpha in 0..1 to a packed colour.</summary>
    internal static uint PackColorFromHsv(float h, float s, float v, float a)
    {
        var f = h * 6f - (float)Math.Floor(h * 6f);
        var p = v * (1f - s);
        var q = v * (1f - s * f);
        var t = v * (1f - s * (1f - f));
        switch ((int)Math.Floor(h * 6f) % 6)
        {
            case 0: return PackHsvColor(a, v, t, p);
            case 1: return PackHsvColor(a, q, v, p);
            case 2: return PackHsvColor(a, p, v, t);
            case 3: return PackHsvColor(a, p, q, v);
            case 4: return PackHsvColor(a, t, p, v);
            default: return PackHsvColor(a, v, p, q);
        }
    }

    private static uint PackHsvColor(float a, float r, float g, float b) => PackColor((byte)(a * 255f + 0.5f), (byte)(r * 255f + 0.5f), (byte)(g * 255f + 0.5f), (byte)(b * 255f + 0.5f));
}
