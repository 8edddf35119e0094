/*
 * Wraps one NetTopologySuite coordinate with the factory its geometry is made by; a null
 * coordinate marks the point empty.
 */
using NetTopologySuite.Geometries;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Point adapter; a point without coordinate is empty.
/// </summary>
public class GeoApiPoint : IEnginePoint, IGeoApiGeometry
{
    public GeoApiPoint(Coordinate coordinate, GeometryFactory factory)
    {
        Coordinate = coordinate;
        Factory = factory;
    }

    public Coordinate Coordinate { get; }

    public GeometryFactory Factory { get; }

    /// <summary>
    /// An empty point reads NaN on both axes, not zero.
    /// </summary>
    public double X => Coordinate?.X ?? double.NaN;

    public double Y => Coordinate?.Y ?? double.NaN;

    public bool IsEmpty => Coordinate == null;

    /// <summary>
    /// A box with no area, whose minimum and maximum are both the point.
    /// </summary>
    public Extent ShapeExtent => IsEmpty ? null : new Extent { XMin = X, XMax = X, YMin = Y, YMax = Y };

    public IEngineGeometry CreateClone()
    {
        // The coordinate is copied so the clone does not share it; an empty point clones to
        // another empty point.
        return new GeoApiPoint(Coordinate?.Copy(), Factory);
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    public Geometry ToNtsGeometry()
    {
        return IsEmpty ? Factory.CreatePoint() : Factory.CreatePoint(Coordinate);
    }
}
