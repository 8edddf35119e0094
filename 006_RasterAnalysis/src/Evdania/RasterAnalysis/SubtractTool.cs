namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// Tool pointwise subtracting the second raster from the first
    /// </summary>
    public class SubtractTool : ParallelBinaryFunctionTool
    {
        /// <returns>value1 minus value2, or null if any input is null.</returns>
        protected override double? Compute(double? value1, double? value2)
        {
            return value1 - value2;
        }
    }
}
