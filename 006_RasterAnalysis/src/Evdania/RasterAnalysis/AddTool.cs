namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// Tool pointwise adding two rasters
    /// </summary>
    public class AddTool : ParallelBinaryFunctionTool
    {
        /// <summary>
        /// Addition of two raster cell values.
        /// </summary>
        /// <returns>Sum of value1 and value2, or null if any input is null.</returns>
        protected override double? Compute(double? value1, double? value2)
        {
            // Lifted nullable addition: if either operand is null, the sum is null.
            return value1 + value2;
        }
    }
}
