/*
 * Converts geometries between the ArcGIS Pro SDK and NetTopologySuite in both directions, and
 * turns WKT text into ArcGIS geometry by parsing it with NetTopologySuite first. The base class
 * only checks for null and dispatches on the runtime geometry type. The coordinate-level
 * conversion is left to the abstract methods that a subclass implements. The two directions treat
 * missing input differently: a null or empty ArcGIS geometry becomes null, while a null
 * NetTopologySuite geometry becomes an empty ArcGIS geometry of the requested type.
 */
using ArcGIS.Core.Geometry;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Geometry = NetTopologySuite.Geometries.Geometry;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;

namespace FogProModule.Common.GeometryUtils
{
    internal abstract class BaseNetTopologyGeometryConverter : INetTopologyGeometryConverter
    {
        public Geometry GetNetTopologyGeometryFromEsriGeometry(ArcGIS.Core.Geometry.Geometry esriShape)
        {
            // A null or empty Esri shape yields null rather than an empty NetTopologySuite
            // geometry, so callers must handle null.
            if (esriShape is null || esriShape.IsEmpty) return null;

            // Geometry is a MapPoint
            if (esriShape is MapPoint mp)
            {
                return GetNetTopoPointFromEsriPoint(mp);
            }

            // Geometry is a polyline
            if (esriShape is Polyline pl)
            {
                // Every Esri polyline goes to a single LineString; how several paths are handled
                // is up to the subclass.
                return GetNetTopoLineStringFromEsriPolyline(pl);
            }

            // Geometry is a polygon
            if (esriShape is Polygon pg)
            {
                // Esri polygons always become a MultiPolygon, so one target type covers shapes
                // with several outer rings.
                return GetNetTopoMultiPolygonFromEsriPolygon(pg);
            }

            // Any other Esri type, such as Multipoint, is rejected with an exception.
            throw new Exception("Unsupported Geometry of type " + esriShape.GetType().FullName);

        }

        public ArcGIS.Core.Geometry.Geometry GetEsriGeometryFromNetTopoGeometry(Geometry geometry, GeometryType geometryType, SpatialReference spatialReference)
        {
            // geometryType is only used here. For non-null input, the NetTopologySuite runtime
            // type picks the result, whatever type was requested.
            if (geometry == null)
            {
                return CreateEmptyGeometry(geometryType, spatialReference);
            }

            //geometry is point
            if (geometry is Point p)
            {
                return GetEsriPointFromNetTopoPoint(p, spatialReference);
            }
            // geometry is Line
            if (geometry is LineString ls)
            {
                return GetEsriPolylineFromNetTopoLineString(ls, spatialReference);
            }

            // geometry is MultiLine
            if (geometry is MultiLineString mls)
            {
                return GetEsriPolylineFromNetTopoMultiLineString(mls, spatialReference);
            }

            //geometry is polygon
            if (geometry is NetTopologySuite.Geometries.Polygon pg)
            {
                // A single polygon is wrapped in a one-member MultiPolygon, built with its own
                // factory. This way one subclass method serves both polygon cases.
                return GetEsriPolygonFromNetTopoMultiPolygon(pg.Factory.CreateMultiPolygon(new[] { pg }), spatialReference);
            }

            //geometry is multipolygon
            if (geometry is MultiPolygon mp)
            {
                return GetEsriPolygonFromNetTopoMultiPolygon(mp, spatialReference);
            }

            // MultiPoint, GeometryCollection and any other NetTopologySuite type end up here.
            throw new Exception("Unsupported Geometry of type " + geometry.GetType().FullName);
        }

        /// <summary>
        /// Builds an empty geometry carrying the spatial reference. Any requested type without a
        /// case, such as Envelope or Multipatch, returns null instead.
        /// </summary>
        private ArcGIS.Core.Geometry.Geometry CreateEmptyGeometry(GeometryType geomType, SpatialReference sr)
        {
            switch (geomType)
            {
                case GeometryType.Point:
                    // Calling CreateMapPoint with only a spatial reference produces a point with
                    // no coordinates, i.e. an empty point.
                    return MapPointBuilderEx.CreateMapPoint(sr);
                case GeometryType.Polyline:
                    var plBuilder = new PolylineBuilderEx(sr);
                    plBuilder.SetEmpty();
                    return plBuilder.ToGeometry();
                case GeometryType.Polygon:
                    var pgBuilder = new PolygonBuilderEx(sr);
                    pgBuilder.SetEmpty();
                    return pgBuilder.ToGeometry();
                case GeometryType.Multipoint:
                    var mpBuilder = new MultipointBuilderEx(sr);
                    mpBuilder.SetEmpty();
                    return mpBuilder.ToGeometry();
                default:
                    return null;
            }
        }

        public ArcGIS.Core.Geometry.Geometry GetEsriGeometryFromWkt(string wkt, GeometryType geometryType, SpatialReference spatialReference)
        {
            // Null or empty WKT returns null, not the empty geometry of geometryType that a null
            // parsed geometry would give.
            if (string.IsNullOrEmpty(wkt))
            {
                return null;
            }

            // WKTReader throws on malformed text, and that exception propagates to the caller.
            var netTopoGeom = new WKTReader().Read(wkt);
            return GetEsriGeometryFromNetTopoGeometry(netTopoGeom, geometryType, spatialReference);
        }

        #region ArcGis To NetTopologySuite

        public abstract Point GetNetTopoPointFromEsriPoint(MapPoint mapPoint);
        public abstract LineString GetNetTopoLineStringFromEsriPolyline(Polyline polyline);
        public abstract MultiPolygon GetNetTopoMultiPolygonFromEsriPolygon(Polygon polygon);
        #endregion

        #region NetTopologySuite To ArcGis

        public abstract MapPoint GetEsriPointFromNetTopoPoint(Point point, SpatialReference spatialReference);
        public abstract Polyline GetEsriPolylineFromNetTopoLineString(LineString lineString, SpatialReference spatialReference);
        public abstract Polyline GetEsriPolylineFromNetTopoMultiLineString(MultiLineString multiLineString, SpatialReference spatialReference);
        public abstract Polygon GetEsriPolygonFromNetTopoMultiPolygon(MultiPolygon multiPolygon, SpatialReference spatialReference);
        #endregion
    }
}
