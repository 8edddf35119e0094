/*
 * Converts between ArcGIS Pro and NetTopologySuite geometries by exporting to Well-Known Binary
 * and reading it back on the other side. Going from Esri to NTS, it falls back to the
 * segment-walking NetTopoGeometryConverter when the WKB export throws. Invalid results are passed
 * through GeometryFixer, and the repaired geometry is kept only if it still has the expected type.
 * All NTS-to-Esri conversions share one WKB round trip and cast the imported geometry to the
 * requested Esri type.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace FogProModule.Common.GeometryUtils
{
    /// <summary>
    /// Helper class to convert between NetTopologySuite and Esri geometries.
    /// </summary>
    internal class NetTopoGeometryConverter2 : BaseNetTopologyGeometryConverter
    {
        #region Public Methods

        public override Point GetNetTopoPointFromEsriPoint(MapPoint mapPoint)
        {
            // The point is exported with the point WKB flag, and the parsed geometry is cast to an
            // NTS Point.
            var wkb = GeometryEngine.Instance.ExportToWKB(WkbExportFlags.WkbExportPoint, mapPoint);
            var reader = new WKBReader();
            return (Point)reader.Read(wkb);
        }

        /// <remarks>
        /// Supports multipart line string but processes only first part,
        /// </remarks>
        public override LineString GetNetTopoLineStringFromEsriPolyline(Polyline polyline)
        {
            // Only the first part is kept, rebuilt with the original spatial reference, so the
            // export below sees a single-part line.
            if (polyline.PartCount > 1)
                polyline = ArcGIS.Core.Internal.Geometry.PolylineBuilder.CreatePolyline(polyline.Parts[0], polyline.SpatialReference);

            byte[] wkb;
            try
            {
                // If the export throws, the polyline, already reduced to its first part, is
                // converted by walking its segments instead.
                wkb = GeometryEngine.Instance.ExportToWKB(WkbExportFlags.WkbExportLineString, polyline);
            }
            catch
            {
                //try manual
                return new NetTopoGeometryConverter().GetNetTopoLineStringFromEsriPolyline(polyline);
            }

            var reader = new WKBReader();
            var retV = (LineString)reader.Read(wkb);

            //fix if invalid
            if (!retV.IsValid)
            {
                try
                {
                    // GeometryFixer may return another geometry type, so only a LineString result
                    // replaces the original. An exception during repair leaves the unrepaired line
                    // in place.
                    var fixer = new NetTopologySuite.Geometries.Utilities.GeometryFixer(retV);
                    if (fixer.GetResult() is LineString fixedLine)
                    {
                        retV = fixedLine;
                    }

                }
                catch
                {

                }
            }
            return retV;
        }

        public override MultiPolygon GetNetTopoMultiPolygonFromEsriPolygon(ArcGIS.Core.Geometry.Polygon polygon)
        {
            byte[] wkb;
            try
            {
                // A failed export falls back to the shell-and-hole assignment of
                // NetTopoGeometryConverter.
                wkb = GeometryEngine.Instance.ExportToWKB(WkbExportFlags.WkbExportMultiPolygon, polygon);
            }
            catch
            {
                //try manual
                return new NetTopoGeometryConverter().GetNetTopoMultiPolygonFromEsriPolygon(polygon);
            }

            var reader = new WKBReader();
            var retV = (MultiPolygon)reader.Read(wkb);

            //fix if invalid
            if (!retV.IsValid)
            {
                try
                {
                    var fixer = new NetTopologySuite.Geometries.Utilities.GeometryFixer(retV);
                    var fixedGeom = fixer.GetResult();
                    // A repaired MultiPolygon is used directly, and a single Polygon is wrapped
                    // into a one-member MultiPolygon. Any other result keeps the invalid original.
                    if (fixedGeom is MultiPolygon multiPoly)
                    {
                        retV = multiPoly;
                    }
                    else if (fixedGeom is NetTopologySuite.Geometries.Polygon poly)
                    {
                        retV = DotSpatial.Base.GeomFactory.Instance.CreateMultiPolygon(new[] { poly });
                    }

                }
                catch
                {

                }
            }
            return retV;
        }

        #endregion Public Methods

        #region Esri Conversion

        public override MapPoint GetEsriPointFromNetTopoPoint(Point point, SpatialReference spatialReference)
        {
            return (MapPoint)GetEsriGeometryFromNetTopo(point, spatialReference);
        }

        public override Polyline GetEsriPolylineFromNetTopoLineString(LineString lineString, SpatialReference spatialReference)
        {
            return (Polyline)GetEsriGeometryFromNetTopo(lineString, spatialReference);
        }

        public override Polyline GetEsriPolylineFromNetTopoMultiLineString(MultiLineString multiLineString, SpatialReference spatialReference)
        {
            return (Polyline)GetEsriGeometryFromNetTopo(multiLineString, spatialReference);
        }

        public override ArcGIS.Core.Geometry.Polygon GetEsriPolygonFromNetTopoMultiPolygon(MultiPolygon multiPolygon, SpatialReference spatialReference)
        {
            return (ArcGIS.Core.Geometry.Polygon)GetEsriGeometryFromNetTopo(multiPolygon, spatialReference);
        }
        private ArcGIS.Core.Geometry.Geometry GetEsriGeometryFromNetTopo(NetTopologySuite.Geometries.Geometry geometry, SpatialReference spatialReference)
        {
            var writer = new WKBWriter();
            var wkb = writer.Write(geometry);

            // WKB carries no spatial reference, so the one passed in is applied on import.
            return GeometryEngine.Instance.ImportFromWKB(WkbImportFlags.WkbImportDefaults, wkb, spatialReference);
        }
        #endregion Esri Conversion
    }
}
