namespace Havok.Vdb
{
    /// <summary>
    /// A single-precision vector, read from and written to the engine's four-float vectors.
    /// </summary>
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public override string ToString()
        {
            return "{ X=" + X + ", Y=" + Y + ", Z=" + Z + ", W=" + W + " }";
        }
    }

    /// <summary>
    /// An axis-aligned box given by its two corners.
    /// </summary>
    public struct Aabb
    {
        public Vector Min;
        public Vector Max;
    }

    /// <summary>
    /// A 3x3 rotation stored as three column vectors, as the engine stores it.
    /// </summary>
    public struct Rotation
    {
        public Vector Column0;
        public Vector Column1;
        public Vector Column2;

        public override string ToString()
        {
            return "{ Column0=" + Column0 + ", Column1=" + Column1 + ", Column2=" + Column2 + " }";
        }
    }

    public struct Transform
    {
        public Vector Translation;
        public Rotation Rotation;
    }
}
