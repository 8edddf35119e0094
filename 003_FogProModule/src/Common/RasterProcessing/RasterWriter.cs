/*
 * Writes a caller's [x, y] array into the first band of a raster dataset, tile by tile, in the
 * same layout RasterReader produces. Each non-null value is converted to the raster's pixel type,
 * and null cells get the raster's no-data value. On request the no-data mask is rebuilt: every
 * pixel is marked valid, and for integer pixel types the bits of null cells are then cleared.
 */
using ArcGIS.Core.Data.Raster;
using System;

namespace FogProModule.Common.RasterProcessing;

/// <summary>
/// A class for writing values to a raster dataset in tiles
/// </summary>
internal class RasterWriter
{
  public void WriteValues(RasterDataset rasterDataset, object[,] values, bool overwriteNoDataMask = false)
  {
    using var raster = rasterDataset.CreateFullRaster();

    FogProRasterProperties rasterProperties = RasterDatasetHelper.GetRasterProperties(raster);

    // The conversion is chosen once per raster. Convert throws OverflowException when a value does
    // not fit, for example 300 into a U8 raster.
    Func<object, object> conversionMethod = GetConvertToPixelTypeMethod(rasterProperties.RasterPixelType);
    // Float rasters skip the bit clearing and receive only the all-valid mask.
    bool writeNoDataMask = overwriteNoDataMask && IsNoDataMaskWritingNecessary(rasterProperties.RasterPixelType);
    int segmentBandHeight = Math.Min(rasterProperties.Height, 1000);
    int segmentBandWidth = Math.Min(rasterProperties.Width, 1000);

    object noDataValue = GetNoDataValue(raster);

    using (RasterCursor rasterCursor = raster.CreateCursor(segmentBandWidth, segmentBandHeight))
    {
      do
      {
        PixelBlock pixelBlock = rasterCursor.Current;

        int pixelBlockWidth = pixelBlock.GetWidth();
        int pixelBlockHeight = pixelBlock.GetHeight();

        int xOffset = rasterCursor.GetTopLeft().Item1;
        int yOffset = rasterCursor.GetTopLeft().Item2;

        Array pixelValues = pixelBlock.GetPixelData(0, false);
        var dataMask = (byte[])pixelBlock.GetNoDataMask(0, true);
        // 255 sets all eight bits of a byte, marking every pixel valid before null cells are
        // cleared below.
        if (overwriteNoDataMask)
        {
          Array.Fill(dataMask, (byte)(255));
        }
        // Bytes per mask row are the mask length divided by the tile height, for example 125000
        // bytes over 1000 rows give 125.
        int rowLength = dataMask.Length / pixelBlockHeight;

        for (int xInBlock = 0; xInBlock < pixelBlockWidth; xInBlock++)
        {
          for (int yInBlock = 0; yInBlock < pixelBlockHeight; yInBlock++)
          {
            var pixelValue = values[xOffset + xInBlock, yOffset + yInBlock];
            pixelValue = pixelValue != null ? conversionMethod.Invoke(pixelValue) : noDataValue;
            pixelValues.SetValue(pixelValue, xInBlock, yInBlock);
            
            // pixelValue and noDataValue are objects, so == compares references. It matches where
            // a null cell was given noDataValue itself.
            if (writeNoDataMask && pixelValue == noDataValue)
            {
              // Bits run from high to low within a byte: cell (10, 2) with 125 bytes per row
              // clears bit 5 of byte 251.
              int byteIndex = yInBlock * rowLength + xInBlock / 8;
              int bitIndex = xInBlock % 8;
              dataMask[byteIndex] &= (byte)~(1 << (7 - bitIndex));
            }
          }
        }

        // Write the modified pixel block to the raster
        pixelBlock.SetPixelData(0, pixelValues);
        // Without overwriteNoDataMask the mask is read but the tile keeps its existing one.
        if (overwriteNoDataMask)
        {
          pixelBlock.SetNoDataMask(0, dataMask);
        }
        var topLeft = rasterCursor.GetTopLeft();
        raster.Write(topLeft.Item1, topLeft.Item2, pixelBlock);
      }
      while (rasterCursor.MoveNext());

      raster.Refresh();
    }
  }

  private Func<object, object> GetConvertToPixelTypeMethod(RasterPixelType pixelType)
  {
    switch (pixelType)
    {
      case RasterPixelType.U8:
        return i => Convert.ToByte(i);
      case RasterPixelType.S8:
        return i => Convert.ToSByte(i);
      case RasterPixelType.U16:
        return i => Convert.ToUInt16(i);
      case RasterPixelType.S16:
        return i => Convert.ToInt16(i);
      case RasterPixelType.U32:
        return i => Convert.ToUInt32(i);
      case RasterPixelType.S32:
        return i => Convert.ToInt32(i);
      case RasterPixelType.F64:
        return i => Convert.ToDouble(i);
      case RasterPixelType.F32:
        return i => Convert.ToSingle(i);
      // Any pixel type not listed throws here, before any tile is written.
      default:
        throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
    }
  }

  private bool IsNoDataMaskWritingNecessary(RasterPixelType pixelType)
  {
    switch (pixelType)
    {
      case RasterPixelType.U8:
      case RasterPixelType.S8:
      case RasterPixelType.U16:
      case RasterPixelType.S16:
      case RasterPixelType.U32:
      case RasterPixelType.S32:
        return true;
      case RasterPixelType.F64:
      case RasterPixelType.F32:
        return false;
      default:
        throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null);
    }
  }

  /// <summary>
  /// Gets the no-data value of a raster.
  /// </summary>
  /// <param name="raster">The raster to retrieve the no-data value from.</param>
  /// <returns>The no-data value of the raster.</returns>
  private object GetNoDataValue(Raster raster)
  {
    object value = raster.GetNoDataValue();
    // A per-band array yields its first element, matching the band 0 that is written. A single
    // value is returned as it is.
    if (value is Array valueArray && valueArray.Length > 0)
    {
      return valueArray.GetValue(0);
    }
    return value;
  }
}
