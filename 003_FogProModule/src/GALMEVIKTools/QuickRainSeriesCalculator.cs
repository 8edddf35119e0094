/*
 * Builds one rain-depth time series per model feature ID from a scenario's raster files. The first
 * raster gives the grid geometry. Each feature's shape is mapped to grid cells by testing cell
 * centres against the triangle formed by its first three vertices, and the centroid cell is used
 * when no centre falls inside. Every timestep raster is then read block by block into a full-grid
 * buffer and averaged per ID, and the result is written at that timestep's index in the shared
 * rainSeries. Progress uses 13 shares: one for the mapping and one per timestep raster.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using FogProModule.Common;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using FogProModule.ProxyInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace FogProModule.GALMEVIKTools;
internal class QuickRainSeriesCalculator
{

    private readonly string _oakRasterDirectory;
    /// <summary>
    /// Feature class whose features supply an integer ID field and a polygon shape.
    /// </summary>
    private readonly IFeatureClass _modelFeatureClass;

    public QuickRainSeriesCalculator(string oakRasterDirectory, IFeatureClass modelFeatureClass)
    {
        _oakRasterDirectory = oakRasterDirectory;
        _modelFeatureClass = modelFeatureClass;
    }

    public Dictionary<int, double[]> GetRainSeriesFromRasters(EOakScenario scenario, IFogProProgressor progressor)
    {
        progressor.PrepareSimpleTaskSharing(13);
        OakRasterDirectory oakDir = new(_oakRasterDirectory);
        List<string> tifFiles = oakDir.GetFilesForScenario(scenario);
        // The first file is read only for its grid properties, which are then reused for every
        // timestep, so all files must share that grid.
        string firstTifFile = tifFiles.FirstOrDefault();

        using RasterDataset ds = GetRasterDatasetFromTifFile(firstTifFile);
        using Raster raster = ds.CreateDefaultRaster();
        FogProRasterProperties rasterProperties = RasterDatasetHelper.GetRasterProperties(raster);
        var mapping = CreateMapping(_modelFeatureClass, rasterProperties, progressor.GetNextChild());

        // Every ID starts with a zeroed array holding one value per timestep, which is filled by
        // index later.
        Dictionary<int, double[]> rainSeries = [];
        foreach (var id in mapping.Keys)
        {
            rainSeries.Add(id, Enumerable.Repeat(0d, GalmevikConstants.NUMBER_OF_TIMESTEPS).ToArray());
        }

        for (int timeIndex = 0; timeIndex < GalmevikConstants.NUMBER_OF_TIMESTEPS; timeIndex++)
        {
            // Indexing by timestep requires at least NUMBER_OF_TIMESTEPS files in time order, or
            // this throws.
            string fileName = tifFiles[timeIndex];
            using RasterDataset rasterDataset = GetRasterDatasetFromTifFile(fileName);
            CalculateRainSeriesValuesForRaster(rasterDataset, rasterProperties, timeIndex, mapping, rainSeries, progressor.GetNextChild());
        }
        return rainSeries;
    }

    private RasterDataset GetRasterDatasetFromTifFile(string fileName)
    {
        return RasterDatasetHelper.GetRasterDatasetFromTifFile(_oakRasterDirectory, fileName);
    }

    private Dictionary<int, List<RasterCoordinates>> CreateMapping(IFeatureClass modelFeatureClass, FogProRasterProperties rasterProperties, IFogProProgressor progressor)
    {
        var mapping = new Dictionary<int, List<RasterCoordinates>>();

        Envelope env = rasterProperties.Extent;

        int width = rasterProperties.Width;
        int height = rasterProperties.Height;

        double xMin = rasterProperties.Extent.XMin;
        double deltaX = env.Width / width;
        double yMax = env.YMax;
        double deltaY = env.Height / height;

        // No filter is applied, so every feature is read and counted for progress.
        progressor.PrepareOwnTask(modelFeatureClass.GetCount());

        using var cursor = modelFeatureClass.Search();
        while (cursor.MoveNext())
        {
            progressor.Step();
            // A repeated ID replaces the earlier list. The list is registered before the shape is
            // checked, so a polygon with fewer than three points still appears, has no cells and
            // gets 0 rain.
            int id = (int)cursor.Current["ID"];
            var cellCoordinates = new List<RasterCoordinates>();
            mapping[id] = cellCoordinates;
            Polygon polygon = (Polygon)((IFeature)cursor.Current).GetShape();
            ReadOnlyPointCollection pointCollection = polygon.Points;

            if (pointCollection.Count >= 3)
            {
                // Only the first three vertices are used, so cell centres are tested against the
                // triangle they span, not against the whole polygon.
                var triangle = new Triangle(new Point2D(pointCollection[0].X, pointCollection[0].Y), new Point2D(pointCollection[1].X, pointCollection[1].Y), new Point2D(pointCollection[2].X, pointCollection[2].Y));

                Envelope polyEnvelope = polygon.Extent;
                double polyXmin = polyEnvelope.XMin;
                double polyXmax = polyEnvelope.XMax;
                double polyYmin = polyEnvelope.YMin;
                double polyYmax = polyEnvelope.YMax;

                // Same conversion as for buildings: columns from xMin rightward and rows from yMax
                // downward. For example, xMin 0, deltaX 5 and x from 12 to 19 give columns 2 to 3.
                int pixelX_min = (int)System.Math.Floor((polyXmin - xMin) / deltaX);
                int pixelX_max = (int)System.Math.Floor((polyXmax - xMin) / deltaX);
                int pixelY_min = (int)System.Math.Floor((yMax - polyYmax) / deltaY);
                int pixelY_max = (int)System.Math.Floor((yMax - polyYmin) / deltaY);

                pixelX_min = System.Math.Max(pixelX_min, 0);
                pixelY_min = System.Math.Max(pixelY_min, 0);
                pixelX_max = System.Math.Min(pixelX_max, width - 1);
                pixelY_max = System.Math.Min(pixelY_max, height - 1);

                for (int i = pixelX_min; i <= pixelX_max; i++)
                {
                    for (int j = pixelY_min; j <= pixelY_max; j++)
                    {
                        // Centre of cell (i, j), half a cell in from its left and top edges.
                        double cellCenterX = xMin + deltaX * i + 0.5 * deltaX;
                        double cellCenterY = yMax - deltaY * j - 0.5 * deltaY;

                        var pt = new Point2D(cellCenterX, cellCenterY);
                        bool isInTriangle = triangle.Contains(pt);
                        if (isInTriangle)
                        {
                            cellCoordinates.Add(new RasterCoordinates { X = i, Y = j });
                        }
                    }
                }

                // No cell centre fell inside the triangle, which happens for a triangle smaller
                // than a cell, so the cell under the polygon's centroid is taken instead.
                if (!cellCoordinates.Any())
                {
                    var centroid = GeometryEngine.Instance.Centroid(polygon);
                    double ptX = centroid.X;
                    double ptY = centroid.Y;

                    int pixelX = (int)(System.Math.Floor((ptX - xMin) / deltaX));
                    int pixelY = (int)(System.Math.Floor((yMax - ptY) / deltaY));

                    // The centroid cell is kept only if it lies inside the grid; otherwise the
                    // list stays empty.
                    if (pixelX >= 0 && pixelY >= 0 && pixelX < width && pixelY < height)
                    {
                        cellCoordinates.Add(new RasterCoordinates { X = pixelX, Y = pixelY });
                    }
                }
            }
        }
        return mapping;
    }


    private void CalculateRainSeriesValuesForRaster(RasterDataset rasterDataset, FogProRasterProperties rasterProperties, int timeIndex, IDictionary<int, List<RasterCoordinates>> mapping, Dictionary<int, double[]> rainSeries, IFogProProgressor progressor)
    {
        using var raster = rasterDataset.CreateFullRaster();
        {
            // The cursor walks the raster in blocks of at most 1000 by 1000 cells, and the edge
            // blocks may be smaller.
            int blockHeight = System.Math.Min(rasterProperties.Height, 1000);
            int blockWidth = System.Math.Min(rasterProperties.Width, 1000);

            using var rasterCursor = raster.CreateCursor(blockWidth, blockHeight);
            // The buffer covers the whole grid and is indexed [column, row], matching the block
            // loops below.
            int[,] cellRasterValues = new int[rasterProperties.Width, rasterProperties.Height];

            // One progress step per pixel.
            progressor.PrepareOwnTask(rasterProperties.Width * rasterProperties.Height);
            int noDataValue = NoDataHelper.GetNoDataValue(rasterProperties);
            do
            {
                using var currentBlock = rasterCursor.Current;
                int width = currentBlock.GetWidth();
                int height = currentBlock.GetHeight();
                // Block-local indices plus the block's top-left corner give the grid indices.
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

                        // Values at or below zero and noData are stored as 0, so those cells count
                        // as dry in the average below rather than being skipped.
                        if (value > 0 && value != noDataValue)
                        {
                            cellRasterValues[xCoord, yCoord] = value;
                        }
                        else
                        {
                            cellRasterValues[xCoord, yCoord] = 0;
                        }
                    }
                }
            } while (rasterCursor.MoveNext());


            foreach (var keyValuePair in mapping)
            {
                int id = keyValuePair.Key;
                int allCoordinatesCount = keyValuePair.Value.Count;

                double rainDepth = 0;
                foreach (var coords in keyValuePair.Value)
                {
                    rainDepth += cellRasterValues[coords.X, coords.Y];
                }
                // The sum is divided by all mapped cells, zeros included. For example, cells 20,
                // 0, 40 and 0 give 60 / 4 = 15, written as 1.5. A single cell of 37 is not divided
                // and gives 3.7. An empty list gives 0.
                if (allCoordinatesCount > 1)
                {
                    rainDepth = rainDepth / allCoordinatesCount;
                }
                // The averaged raster value is scaled by 0.1 before it is stored.
                rainSeries[id][timeIndex] = rainDepth * 0.1;
            }


        }
    }
}
