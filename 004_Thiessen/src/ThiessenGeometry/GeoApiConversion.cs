using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Conversions between the engine interfaces and NetTopologySuite.
/// </summary>
internal static class GeoApiConversion
{
    public static Extent ToExtent(Envelope envelope)
    {
        if (envelope == null || envelope.IsNull)
        {
            return null;
        }

        return new Extent { XMin = envelope.MinX, XMax = envelope.MaxX, YMin = envelope.MinY, YMax = envelope.MaxY };
    }

    public static Coordinate ToCoordinate(IEnginePoint point)
    {
        return new Coordinate(point.X, point.Y);
    }

    /// <summary>
    /// Adapters hand over their own shape; an unknown engine geometry cannot be converted.
    /// </summary>
    public static Geometry ToNts(IEngineGeometry geometry)
    {
        if (geometry is IGeoApiGeometry geoApiGeometry)
        {
            return geoApiGeometry.ToNtsGeometry();
        }

        throw new ArgumentException("Not a NetTopologySuite adapter: " + geometry?.GetType().Name);
    }

    public static GeometryFactory FactoryOf(IEngineGeometry geometry)
    {
        return (geometry as IGeoApiGeometry)?.Factory ?? GeoApiGeometryFactory.GeoApiDefault.Factory;
    }

    /// <summary>
    /// The polygonal part of any geometry, as a multipolygon (lines and points are dropped).
    /// </summary>
    public static MultiPolygon ToMultiPolygon(Geometry geometry, GeometryFactory factory)
    {
        if (geometry is MultiPolygon multiPolygon)
        {
            return multiPolygon;
        }

        Polygon[] polygons = PolygonExtracter.GetPolygons(geometry).Cast<Polygon>().ToArray();
        return factory.CreateMultiPolygon(polygons);
    }

    public static IEnumerable<IEngineSegment> ToSegments(Coordinate[] coordinates, GeometryFactory factory)
    {
        for (int i = 1; i < coordinates.Length; i++)
        {
            yield return new GeoApiSegment(new GeoApiPoint(coordinates[i - 1], factory), new GeoApiPoint(coordinates[i], factory), factory);
        }
    }
}
