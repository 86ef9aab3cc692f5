/*
 * Four-component double vector whose components each carry a CustomVarPath attribute; the shorter
 * constructors zero the components they omit, so VectorD(1, 2) gives X=1, Y=2, Z=0, W=0.
 */
namespace Havok.Vdb
{
    [CustomVar]
    public struct VectorD
    {
        [CustomVarPath("0")]
        public double X;
        [CustomVarPath("1")]
        public double Y;
        [CustomVarPath("2")]
        public double Z;
        [CustomVarPath("3")]
        public double W;

        public VectorD(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public VectorD(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            // A struct constructor must assign every field, which is why the omitted components
            // are set to zero explicitly.
            W = 0d;
        }

        public VectorD(double x, double y)
        {
            X = x;
            Y = y;
            Z = 0d;
            W = 0d;
        }

        public VectorD(double x)
        {
            X = x;
            Y = 0d;
            Z = 0d;
            W = 0d;
        }

        public override string ToString()
        {
            return "{ X=" + X + ", Y=" + Y + ", Z=" + Z + ", W=" + W + " }";
        }
    }
}
