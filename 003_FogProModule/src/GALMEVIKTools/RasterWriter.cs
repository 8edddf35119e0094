/*
 * Writes an int array, indexed [column, row] as RasterReader returns it, into band 0 of a
 * dataset's full raster. It tiles the raster with a cursor of at most 1000 by 1000 pixels and
 * casts each value to the raster's integer pixel type. Each filled block is stored and written
 * back at the cursor's top-left, and the raster is refreshed once every block is written.
 */
using ArcGIS.Core.Data.Raster;

namespace FogProModule.GALMEVIKTools;

internal class RasterWriter
{
    public void WriteValues(RasterDataset rasterDataset, int[,] values)
    {
        var newRaster = rasterDataset.CreateFullRaster();
 
        var cellSizesOfRaster = RasterDatasetHelper.GetRasterProperties(newRaster);
        
        int rasterBlockCursorRowCount = Math.Min(cellSizesOfRaster.Height, 1000);
        int rasterBlockCursorColumnCount = Math.Min(cellSizesOfRaster.Width, 1000);

        using var newCursor =  newRaster.CreateCursor(
            rasterBlockCursorColumnCount, rasterBlockCursorRowCount);

        do
        {
            var rasterBlock = newCursor.Current;

            int blockWidth = rasterBlock.GetWidth();
            int blockHeight = rasterBlock.GetHeight();

            int xOffset = Convert.ToInt32(newCursor.GetTopLeft().Item1);
            int yOffset = Convert.ToInt32(newCursor.GetTopLeft().Item2);

            Array rasterPixelData = rasterBlock.GetPixelData(0, false);
            var methodToConvertToPixelType = GetConvertToPixelTypeMethod(cellSizesOfRaster.RasterPixelType);

            for (int x = 0; x < blockWidth; ++x)
            for (int y = 0; y < blockHeight; ++y)
            {
                // values must be at least as wide and as tall as the raster, or this index throws
                // IndexOutOfRangeException.
                var value = values[xOffset + x, yOffset + y];
                var valueConverted = methodToConvertToPixelType(value);
                rasterPixelData.SetValue(valueConverted, x, y);
            }

            rasterBlock.SetPixelData(0, rasterPixelData);

            var topLeft = newCursor.GetTopLeft();
            newRaster.Write(topLeft.Item1, topLeft.Item2, rasterBlock);
        } while (newCursor.MoveNext());
        
        newRaster.Refresh();
    }

    private Func<int, object> GetConvertToPixelTypeMethod(RasterPixelType pixelType)
    {
        switch(pixelType)
        {
            case RasterPixelType.U8:
                // In an unchecked context the cast keeps only the low bits, so 300 becomes 44 and
                // -1 becomes 255.
                return (i) => (byte) i;
            case RasterPixelType.S8:
                return (i) => (sbyte) i;
            case RasterPixelType.U16:
                return (i) => (ushort) i;
            case RasterPixelType.S16:
                return (i) => (short) i;
            case RasterPixelType.U32:
                return (i) => (uint) i;
            case RasterPixelType.S32:
                return (i) => i;
        }
        
        // Floating-point and other unlisted pixel types end up here, so the write fails on the
        // first block before any value is set.
        throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
    }
}
