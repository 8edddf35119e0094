using System;
using System.Threading.Tasks;

namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// Base of tools that combine two rasters of equal size cell by cell.
    /// </summary>
    public abstract class ParallelBinaryFunctionTool
    {
        /// <summary>
        /// Combines the values of one cell.
        /// </summary>
        protected abstract double? Compute(double? value1, double? value2);

        public IRasterValueProvider Compute(IRasterValueProvider raster1, IRasterValueProvider raster2)
        {
            if (raster1.Width != raster2.Width || raster1.Height != raster2.Height)
                throw new ArgumentException("Die Raster müssen gleich groß sein.", nameof(raster2));

            var result = new RasterMatrix(raster1.Width, raster1.Height);

            Parallel.For(0, raster1.Height, y =>
            {
                for (int x = 0; x < raster1.Width; x++)
                {
                    result[x, y] = Compute(raster1[x, y], raster2[x, y]);
                }
            });

            return result;
        }
    }
}
