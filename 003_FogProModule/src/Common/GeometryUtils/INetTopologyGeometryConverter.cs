/*
 * Contract for converting geometries between ArcGIS Core and NetTopologySuite in both directions.
 * Conversions into ArcGIS take the SpatialReference to give the result, while the reverse
 * direction takes none. The aliases below make Geometry and Point mean NetTopologySuite types and
 * Polygon the ArcGIS type, so the ArcGIS base geometry is written fully qualified.
 */
namespace FogProModule.Common.GeometryUtils {
    using ArcGIS.Core.Geometry;

    using NetTopologySuite.Geometries;


    using Geometry = NetTopologySuite.Geometries.Geometry;
    using Point = NetTopologySuite.Geometries.Point;
    using Polygon = ArcGIS.Core.Geometry.Polygon;

    interface INetTopologyGeometryConverter {

        Geometry GetNetTopologyGeometryFromEsriGeometry(ArcGIS.Core.Geometry.Geometry esriShape);
        Point GetNetTopoPointFromEsriPoint(MapPoint mapPoint);
        LineString GetNetTopoLineStringFromEsriPolyline(Polyline polyline);
        MultiPolygon GetNetTopoMultiPolygonFromEsriPolygon(Polygon polygon);
        ArcGIS.Core.Geometry.Geometry GetEsriGeometryFromNetTopoGeometry(Geometry geometry, GeometryType geometryType, SpatialReference spatialReference);
        MapPoint GetEsriPointFromNetTopoPoint(Point point, SpatialReference spatialReference);
        Polyline GetEsriPolylineFromNetTopoLineString(LineString lineString, SpatialReference spatialReference);
        Polyline GetEsriPolylineFromNetTopoMultiLineString(MultiLineString multiLineString, SpatialReference spatialReference);
        Polygon GetEsriPolygonFromNetTopoMultiPolygon(MultiPolygon multiPolygon, SpatialReference spatialReference);
    }
}
