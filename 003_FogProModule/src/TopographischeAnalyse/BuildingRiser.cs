using ArcGIS.Core.Geometry;
using Evdania.RasterAnalysis;
using FogProModule.Common.RasterProcessing;
using FogProModule.ProxyInterfaces;

namespace FogProModule.TopographischeAnalyse
{
    /// <summary>
    /// Hebt die Gebäude (Abflusshindernisse) im DGM an, damit Fließwege und Senken um sie herum
    /// verlaufen.
    /// </summary>
    internal class BuildingRiser
    {
        /// <summary>
        /// Metres added to the terrain under a building.
        /// </summary>
        private const double BuildingHeight = 10.0;

        /// <summary>
        /// Raises every cell whose centre lies inside a building polygon. The matrix is changed in
        /// place and returned; no-data cells stay no-data.
        /// </summary>
        public IRasterValueProvider RiseBuildingsInRaster(RasterMatrix matrix, FogProRasterProperties rasterProperties, IFeatureClass buildingFeatureClass)
        {
            double xMin = rasterProperties.Extent.XMin;
            double yMax = rasterProperties.Extent.YMax;
            double cellSizeX = rasterProperties.CellSizeX;
            double cellSizeY = rasterProperties.CellSizeY;

            using IRowCursor cursor = buildingFeatureClass.Search();
            while (cursor.MoveNext())
            {
                if (cursor.Current is not IFeature feature || feature.GetShape() is not Polygon polygon || polygon.IsEmpty)
                {
                    continue;
                }

                // Only the cells under the building's extent are tested; rows count down from the
                // top edge.
                Envelope extent = polygon.Extent;
                int columnMin = Math.Max(0, (int)Math.Floor((extent.XMin - xMin) / cellSizeX));
                int columnMax = Math.Min(matrix.Width - 1, (int)Math.Floor((extent.XMax - xMin) / cellSizeX));
                int rowMin = Math.Max(0, (int)Math.Floor((yMax - extent.YMax) / cellSizeY));
                int rowMax = Math.Min(matrix.Height - 1, (int)Math.Floor((yMax - extent.YMin) / cellSizeY));

                for (int x = columnMin; x <= columnMax; x++)
                {
                    for (int y = rowMin; y <= rowMax; y++)
                    {
                        double? height = matrix[x, y];
                        if (height == null)
                        {
                            continue;
                        }

                        MapPoint cellCenter = MapPointBuilderEx.CreateMapPoint(
                            xMin + (x + 0.5) * cellSizeX, yMax - (y + 0.5) * cellSizeY, polygon.SpatialReference);
                        if (GeometryEngine.Instance.Contains(polygon, cellCenter))
                        {
                            matrix[x, y] = height + BuildingHeight;
                        }
                    }
                }
            }

            return matrix;
        }
    }
}
