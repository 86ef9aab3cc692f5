/*
 * Holds geometry and display update counters and their means as a plain value type that is filled
 * through the constructor.
 */
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
    /// <summary>
    /// Sequential layout keeps the two doubles and then the three uints in declaration order in
    /// memory, so reordering the fields changes that layout.
    /// </summary>
    [StructLayoutAttribute(LayoutKind.Sequential)]
    public struct ProcessStats
    {
        public double         UpdatedGeometriesMean;
        public double         UpdatedDisplayMean;
        public uint           UpdatedGeometries;
        public uint           UpdatedDisplays;
        public uint           LiveGeometries;
        
        // ctor
        public ProcessStats(double updatedGeometriesMean, double updatedDisplayMean, uint updatedGeometries, uint updatedDisplays, uint liveGeometries)
        {
            this.UpdatedGeometriesMean = updatedGeometriesMean;
            this.UpdatedDisplayMean    = updatedDisplayMean;
            this.UpdatedGeometries     = updatedGeometries;
            this.UpdatedDisplays       = updatedDisplays;
            this.LiveGeometries        = liveGeometries;
        }

    }
}
