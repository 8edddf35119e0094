/*
 * Builds one rain-depth time series per named building from a scenario's raster files. The first
 * raster of the scenario supplies the grid geometry. Each building polygon is then turned into the
 * list of grid cells it covers. Every timestep raster is read and averaged over those cells by
 * QuickRainSeriesCalculatorHelper, which writes into the shared rainSeries dictionary at that
 * timestep's index. The progressor is split into 13 shares: the first child goes to the mapping
 * and each later child to one timestep raster.
 */
using FogProModule.Common;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using FogProModule.Project;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data.Raster;

namespace FogProModule.GALMEVIKTools;
internal class QuickBuildingRainSeriesCalculator
{
    private readonly FogProProject _project;
    /// <summary>
    /// Folder that holds the scenario's tif files; every raster is opened relative to it.
    /// </summary>
    private readonly string _oakRasterDirectory;
    public QuickBuildingRainSeriesCalculator(FogProProject project, string oakRasterDirectory)
    {
        _project = project;
        _oakRasterDirectory = oakRasterDirectory;
    }

    public IDictionary<string, double[]> GetBuildingRainSeriesFromRasters(EOakScenario scenario, IFogProProgressor progressor)
    {
        progressor.PrepareSimpleTaskSharing(13);
        OakRasterDirectory oakDir = new(_oakRasterDirectory);
        // The first file is opened only to read the extent, width and height. These properties are
        // reused for every timestep, so all files of a scenario are taken to lie on that one grid.
        List<string> tifFiles = oakDir.GetFilesForScenario(scenario);
        string firstTifFile = tifFiles.FirstOrDefault();

        using RasterDataset ds = GetRasterDatasetFromTifFile(firstTifFile);
        using Raster raster = ds.CreateDefaultRaster();
        FogProRasterProperties rasterProperties = RasterDatasetHelper.GetRasterProperties(raster);
        var mapping = CreateMapping(rasterProperties, progressor.GetNextChild());

        // Each mapped building starts with a zeroed array holding one value per timestep, which
        // the helper fills by index.
        Dictionary<string, double[]> rainSeries = [];
        foreach (var buildingName in mapping.Keys)
        {
            rainSeries.Add(buildingName, Enumerable.Repeat(0d, GalmevikConstants.NUMBER_OF_TIMESTEPS).ToArray());
        }

        for (int timeIndex = 0; timeIndex < GalmevikConstants.NUMBER_OF_TIMESTEPS; timeIndex++)
        {
            // tifFiles is indexed by timestep, so the scenario must list at least
            // NUMBER_OF_TIMESTEPS files in time order, or this throws.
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

    private Dictionary<string, List<RasterCoordinates>> CreateMapping(FogProRasterProperties rasterProperties, IFogProProgressor progressor)
    {
        // Only features of Abflusshindernis2D whose Name is neither null nor empty are read, and
        // that name becomes the mapping key.
        var abfFC = _project.EsriGeodatabase.OpenDataset<FeatureClass>("Abflusshindernis2D");
        Dictionary<string, List<RasterCoordinates>> mapping = [];
        var whereClause = QueryHelper.FieldIsNotNullOrEmptyString("Name");
        QueryFilter abfFilter = new QueryFilter { WhereClause = whereClause };

        progressor.PrepareOwnTask(abfFC.GetCount(abfFilter));

        using var cursor = abfFC.Search(abfFilter, true);
        while (cursor.MoveNext())
        {
            progressor.Step();
            string name = (string)cursor.Current["Name"];
            Polygon polygon = (Polygon)((Feature)cursor.Current).GetShape();

            // Assignment is used rather than Add, so a later feature with the same name replaces
            // the cells of an earlier one.
            mapping[name] = GetOverlappingRasterCoordinates(polygon, rasterProperties);
        }
        return mapping;
    }

    private List<RasterCoordinates> GetOverlappingRasterCoordinates(Polygon polygon, FogProRasterProperties rasterProperties)
    {
        List<RasterCoordinates> rasterCoordinates = [];

        double xMin = rasterProperties.Extent.XMin;
        double deltaX = rasterProperties.Extent.Width / rasterProperties.Width;

        double yMax = rasterProperties.Extent.YMax;
        double deltaY = rasterProperties.Extent.Height / rasterProperties.Height;

        Envelope polyEnvelope = polygon.Extent;
        double polyXmin = polyEnvelope.XMin;
        double polyXmax = polyEnvelope.XMax;
        double polyYmin = polyEnvelope.YMin;
        double polyYmax = polyEnvelope.YMax;

        // Columns count rightward from xMin and rows downward from yMax. For example, xMin 1000,
        // deltaX 10 and a polygon from x 1025 to 1048 give columns floor(2.5)=2 to floor(4.8)=4.
        int pixelX_min = (int)System.Math.Floor((polyXmin - xMin) / deltaX);
        int pixelX_max = (int)System.Math.Floor((polyXmax - xMin) / deltaX);

        int pixelY_min = (int)System.Math.Floor((yMax - polyYmax) / deltaY);
        int pixelY_max = (int)System.Math.Floor((yMax - polyYmin) / deltaY);

        // Clamping keeps the indices inside the grid. A polygon lying wholly beyond one edge ends
        // with min above max, so the loops below add nothing.
        pixelX_min = System.Math.Max(pixelX_min, 0);
        pixelX_max = System.Math.Min(pixelX_max, rasterProperties.Width - 1);
        pixelY_min = System.Math.Max(pixelY_min, 0);
        pixelY_max = System.Math.Min(pixelY_max, rasterProperties.Height - 1);

        // When the box fits inside one cell, that cell is kept without the centre test, so a small
        // building still gets a cell even if it misses the cell centre.
        if (pixelX_min == pixelX_max && pixelY_min == pixelY_max)
        {
            rasterCoordinates.Add(new RasterCoordinates { X = pixelX_min, Y = pixelY_max });
            return rasterCoordinates;
        }

        for (int i = pixelX_min; i <= pixelX_max; i++)
        {
            for (int j = pixelY_min; j <= pixelY_max; j++)
            {
                // Cell centres lie half a cell in from the cell's left edge and from its top edge.
                double cellCenterX = xMin + deltaX * i + 0.5 * deltaX;
                double cellCenterY = yMax - deltaY * j - 0.5 * deltaY;

                var pt = MapPointBuilder.CreateMapPoint(cellCenterX, cellCenterY, polygon.SpatialReference);
                // Not disjoint means the centre lies inside the polygon or on its boundary.
                bool isInPoly = !GeometryEngine.Instance.Disjoint(polygon, pt);
                if (isInPoly)
                {
                    rasterCoordinates.Add(new RasterCoordinates { X = i, Y = j });
                }
            }
        }

        return rasterCoordinates;
    }

    private void CalculateRainSeriesValuesForRaster(RasterDataset rasterDataset, FogProRasterProperties rasterProperties, int timeIndex, IDictionary<string, List<RasterCoordinates>> mapping, Dictionary<string, double[]> rainSeries, IFogProProgressor progressor)
    {
        QuickRainSeriesCalculatorHelper<string> helper = new();
        helper.CalculateRainSeriesValuesForRaster(rasterDataset, rasterProperties, timeIndex, mapping, rainSeries, progressor);
    }
}
