/*
 * Double-precision transform pairing a VectorD translation with a Rotation; both fields carry
 * CustomVar path attributes, and ToString prints them as "{ Translation=..., Rotation=... }".
 */
using System.Diagnostics.CodeAnalysis;

namespace Havok.Vdb
{
    [CustomVar]
    public struct PreciseTransform
    {
        [CustomVarPath(12)]
        public VectorD Translation;
        [CustomVarPath(0)]
        public Rotation Rotation;

        public PreciseTransform(VectorD translation, Rotation rotation)
        {
            Translation = translation;
            this.Rotation = rotation;
        }

        public override string ToString()
        {
            return "{ Translation=" + Translation + ", Rotation=" + this.Rotation + " }";
        }
    }
}
