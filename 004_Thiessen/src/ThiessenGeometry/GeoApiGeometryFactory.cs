using System.Collections.Generic;
using System.Linq;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Engine geometry factory over NetTopologySuite. Compatible geometries share the factory (and so
/// the SRID) of the shape they are made for.
/// </summary>
public class GeoApiGeometryFactory : IEngineGeometryFactory
{
    public static GeoApiGeometryFactory GeoApiDefault { get; } = new GeoApiGeometryFactory();

    public GeoApiGeometryFactory() : this(NtsGeometryServices.Instance.CreateGeometryFactory())
    {
    }

    public GeoApiGeometryFactory(GeometryFactory factory)
    {
        Factory = factory;
    }

    public GeometryFactory Factory { get; }

    public IEnginePolygon CreateEngineShape(MultiPolygon multiPolygon)
    {
        return new GeoApiPolygon(multiPolygon);
    }

    public IEnginePolygon CreatePolygon()
    {
        return new GeoApiPolygon(Factory.CreateMultiPolygon());
    }

    /// <summary>
    /// One shell through the points, closed if the last point is not the first.
    /// </summary>
    public IEnginePolygon CreatePolygon(IEnumerable<CoordinateSystemIgnorantEnginePoint> points)
    {
        List<Coordinate> coordinates = points.Select(point => new Coordinate(point.X, point.Y)).ToList();
        if (coordinates.Count > 0 && !coordinates[0].Equals2D(coordinates[^1]))
        {
            coordinates.Add(coordinates[0].Copy());
        }

        return new GeoApiPolygon(Factory.CreateMultiPolygon([Factory.CreatePolygon(coordinates.ToArray())]));
    }

    public IEngineMultipoint CreateCompatibleMultipoint(IEngineGeometry originalShape)
    {
        return new GeoApiMultipoint(GeoApiConversion.FactoryOf(originalShape));
    }

    public IEnginePath CreateCompatiblePath(IEngineGeometry originalShape)
    {
        return new GeoApiPath(GeoApiConversion.FactoryOf(originalShape));
    }

    public IEngineSegment CreateLineSegment(IEnginePoint start, IEnginePoint end)
    {
        return new GeoApiSegment(start.CreateClone<IEnginePoint>(), end.CreateClone<IEnginePoint>(), GeoApiConversion.FactoryOf(start));
    }

    /// <summary>
    /// NetTopologySuite shapes carry no unit; their coordinates are taken as meters.
    /// </summary>
    public double ConvertFromMetersToGeometryUnits(double distanceInMeters, IEngineGeometry geometry)
    {
        return distanceInMeters;
    }
}
