/*
 * Reads one timestep raster into a full-grid buffer of raw cell values and writes, for each key,
 * the mean of its mapped cells scaled by 0.1 into that key's series at timeIndex. Being generic
 * over the key, it serves any mapping that pairs keys with cell lists. Unlike the per-ID
 * calculator, it filters noData and negatives per key, so such cells are left out of the divisor.
 */
using ArcGIS.Core.Data.Raster;
using FogProModule.Common;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using System.Collections.Generic;

namespace FogProModule.GALMEVIKTools;
internal class QuickRainSeriesCalculatorHelper<T>
{
    public void CalculateRainSeriesValuesForRaster(RasterDataset rasterDataset, FogProRasterProperties rasterProperties, int timeIndex, IDictionary<T, List<RasterCoordinates>> mapping, Dictionary<T, double[]> rainSeries, IFogProProgressor progressor)
    {
        using var raster = rasterDataset.CreateFullRaster();
        {
            // Blocks are at most 1000 by 1000 cells, so small rasters are read as a single block.
            int blockHeight = System.Math.Min(rasterProperties.Height, 1000);
            int blockWidth = System.Math.Min(rasterProperties.Width, 1000);

            var rasterCursor = raster.CreateCursor(blockWidth, blockHeight);
            // The buffer is indexed [column, row] over the whole grid, and block offsets are added
            // to reach grid indices.
            int[,] cellRasterValues = new int[rasterProperties.Width, rasterProperties.Height];

            progressor.PrepareOwnTask(rasterProperties.Width * rasterProperties.Height);
            do
            {
                using var currentBlock = rasterCursor.Current;
                int width = currentBlock.GetWidth();
                int height = currentBlock.GetHeight();
                int topLeftX = rasterCursor.GetTopLeft().Item1;
                int topLeftY = rasterCursor.GetTopLeft().Item2;

                System.Array data = currentBlock.GetPixelData(0, false);
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        progressor.Step();
                        int value = System.Convert.ToInt32(data.GetValue(i, j));

                        int xCoord = topLeftX + i;
                        int yCoord = topLeftY + j;
                        // Raw values, noData included, are stored; filtering happens per key
                        // below.
                        cellRasterValues[xCoord, yCoord] = value;
                    }
                }
            } while (rasterCursor.MoveNext());


            int noDataValue = NoDataHelper.GetNoDataValue(rasterProperties);

            foreach (var keyValuePair in mapping)
            {
                T id = keyValuePair.Key;

                double rainDepth = 0;

                int relevantValuesCount = 0;
                foreach (var coords in keyValuePair.Value)
                {
                    int val = cellRasterValues[coords.X, coords.Y];
                    // Zero counts as a valid value, while negatives and noData are skipped and
                    // left out of the divisor. For example, cells 30, noData and 10 give 40 / 2 =
                    // 20, written as 2.0.
                    if (val >= 0 && val != noDataValue)
                    {
                        rainDepth += val;
                        relevantValuesCount++;
                    }
                }
                // With one valid cell the sum is kept as is; with none the key gets 0.
                if (relevantValuesCount > 1)
                {
                    rainDepth = rainDepth / relevantValuesCount;
                }
                rainSeries[id][timeIndex] = rainDepth * 0.1;
            }
        }
    }
}
