/*
 * Copies band 0 of a raster into an int array indexed [column, row]. It reads the raster's size
 * through RasterDatasetHelper, then walks a block cursor over tiles of at most 1000 by 1000
 * pixels. Each pixel is stored at its block's top-left offset plus its position inside the block.
 */
using ArcGIS.Core.Data.Raster;

namespace FogProModule.GALMEVIKTools;

/// <summary>
/// Reads a raster file as integer array.
/// </summary>
internal class RasterReader
{
    /// <summary>
    /// Reads a raster file and returns it as an integer array.
    /// </summary>
    /// <param name="raster">The raster to read</param>
    /// <returns>An array.</returns>
    public int[,] ReadRaster(Raster raster)
    {
        var cellSizesOfRaster = RasterDatasetHelper.GetRasterProperties(raster);
        
        var rasterData = new int[cellSizesOfRaster.Width, cellSizesOfRaster.Height];

        // A 2500 by 1200 raster gets tiles 1000 wide, so the last column of tiles is 500 wide;
        // blockWidth and blockHeight pick up those smaller edge sizes.
        int rasterBlockCursorRowCount = Math.Min(cellSizesOfRaster.Height, 1000);
        int rasterBlockCursorColumnCount = Math.Min(cellSizesOfRaster.Width, 1000);

        using RasterCursor cursor = raster.CreateCursor(rasterBlockCursorColumnCount, rasterBlockCursorRowCount);
        do
        {
            using PixelBlock pixelBlock = cursor.Current;

            int blockWidth = pixelBlock.GetWidth();
            int blockHeight = pixelBlock.GetHeight();

            int xOffset = Convert.ToInt32(cursor.GetTopLeft().Item1);
            int yOffset = Convert.ToInt32(cursor.GetTopLeft().Item2);

            Array rasterPixelData = pixelBlock.GetPixelData(0, false);

            for (int x = 0; x < blockWidth; ++x)
            for (int y = 0; y < blockHeight; ++y)
            {
                // Convert.ToInt32 rounds fractional values and throws OverflowException for values
                // outside the int range.
                var value = Convert.ToInt32(rasterPixelData.GetValue(x, y));
                rasterData[xOffset + x, yOffset + y] = value;
            }
        } while (cursor.MoveNext());
        
        return rasterData;
    }

}
