/*
 * Reads the first band of a raster into a two-dimensional array indexed [x, y]. It works tile by
 * tile with a raster cursor and turns each pixel through a caller-given conversion, called once
 * per pixel.
 */
using ArcGIS.Core.Data.Raster;
using System;

namespace FogProModule.Common.RasterProcessing;

internal class RasterReader
{
  public T[,] ReadRaster<T>(Raster raster, Func<object, T> conversionMethod)
  {
    FogProRasterProperties properties = RasterDatasetHelper.GetRasterProperties(raster);

    T[,] rasterValues = new T[properties.Width, properties.Height];

    // Tiles are at most 1000 by 1000 pixels, so a 2500 by 800 raster is read in tiles 1000 wide
    // and 800 high.
    int segmentBandHeight = Math.Min(properties.Height, 1000);
    int segmentBandWidth = Math.Min(properties.Width, 1000);
    using (RasterCursor rasterCursor = raster.CreateCursor(segmentBandWidth, segmentBandHeight))
    {
      // The do-while handles the cursor's current tile before MoveNext, so the first tile is not
      // skipped.
      do
      {
        using (PixelBlock pixelBlock = rasterCursor.Current)
        {
          int pixelBlockWidth = pixelBlock.GetWidth();
          int pixelBlockHeight = pixelBlock.GetHeight();

          int xOffset = rasterCursor.GetTopLeft().Item1;
          int yOffset = rasterCursor.GetTopLeft().Item2;

          // 2D array for storing the bit depth from the first band in the raster "pixel block". Starting position is 0. To read other bands, specify the band index.
          Array pixelValues = pixelBlock.GetPixelData(0, false);

          for (int xInBlock = 0; xInBlock < pixelBlockWidth; xInBlock++)
          {
            for (int yInBlock = 0; yInBlock < pixelBlockHeight; yInBlock++)
            {
              var pixelValue = pixelValues.GetValue(xInBlock, yInBlock);
              var result = conversionMethod.Invoke(pixelValue);

              // The cursor's top-left is the tile offset, so pixel (3, 5) of the tile at (1000, 0)
              // lands at [1003, 5].
              rasterValues[xOffset + xInBlock, yOffset + yInBlock] = result;
            }
          }
        }
      }
      while (rasterCursor.MoveNext());
      
      return rasterValues;
    }
  }
}
