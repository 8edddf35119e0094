/*
 * Straight segment over two engine points. A fresh NTS LineSegment is built from their coordinates
 * whenever length, distance or interpolation is asked for. Splitting yields two new segments whose
 * end points are clones, not the originals.
 */
using NetTopologySuite.Geometries;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.Core.Classic.Fortune;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Straight segment adapter between two points; it is empty while an end point is missing.
/// </summary>
public class GeoApiSegment : IEngineSegment, IGeoApiGeometry
{
    public GeoApiSegment(IEnginePoint fromPoint, IEnginePoint toPoint, GeometryFactory factory)
    {
        FromPoint = fromPoint;
        ToPoint = toPoint;
        Factory = factory;
    }

    public GeometryFactory Factory { get; }

    public IEnginePoint FromPoint { get; set; }

    public IEnginePoint ToPoint { get; set; }

    /// <summary>
    /// A null end point and an empty one both make the segment empty.
    /// </summary>
    public bool IsEmpty => FromPoint == null || ToPoint == null || FromPoint.IsEmpty || ToPoint.IsEmpty;

    public bool IsLineSegment => true;

    /// <summary>
    /// Not cached, so later changes to FromPoint or ToPoint are seen at once.
    /// </summary>
    private LineSegment LineSegment => new LineSegment(GeoApiConversion.ToCoordinate(FromPoint), GeoApiConversion.ToCoordinate(ToPoint));

    /// <summary>
    /// The empty check keeps a missing point from reaching coordinate conversion.
    /// </summary>
    public double Length => IsEmpty ? 0 : LineSegment.Length;

    public Extent ShapeExtent => IsEmpty ? null : GeoApiConversion.ToExtent(ToNtsGeometry().EnvelopeInternal);

    public double GetDistanceToPoint(FortuneVector point)
    {
        return LineSegment.Distance(new Coordinate(point.X, point.Y));
    }

    /// <summary>
    /// Measures to the nearest point of the finite segment, end points included.
    /// </summary>
    public double GetDistanceToPoint(IEnginePoint point)
    {
        return LineSegment.Distance(GeoApiConversion.ToCoordinate(point));
    }

    public IEnginePoint CreateCompatiblePoint()
    {
        // Gives a point with no coordinate that shares this segment's factory.
        return new GeoApiPoint(null, Factory);
    }

    /// <summary>
    /// A zero-length segment gives its start point for any distance.
    /// </summary>
    public IEnginePoint GetPointAtAbsoluteDistance(double distance)
    {
        double length = Length;
        // The absolute distance is scaled to a fraction. With length 10 and distance 4, the
        // fraction is 0.4.
        return GetPointAtRelativeDistance(length == 0 ? 0 : distance / length);
    }

    public IEnginePoint GetPointAtRelativeDistance(double distance)
    {
        return new GeoApiPoint(LineSegment.PointAlong(distance), Factory);
    }

    public void SplitAtAbsoluteDistance(double distance, out IEngineSegment fromSegment, out IEngineSegment toSegment)
    {
        IEnginePoint splitPoint = GetPointAtAbsoluteDistance(distance);
        // The new split point ends the first piece, and a clone of it starts the second, so the
        // pieces share no point object.
        fromSegment = new GeoApiSegment(FromPoint.CreateClone<IEnginePoint>(), splitPoint, Factory);
        toSegment = new GeoApiSegment(splitPoint.CreateClone<IEnginePoint>(), ToPoint.CreateClone<IEnginePoint>(), Factory);
    }

    public IEngineGeometry CreateClone()
    {
        // Null-conditional calls let an empty segment be cloned with its null end points kept.
        return new GeoApiSegment(FromPoint?.CreateClone<IEnginePoint>(), ToPoint?.CreateClone<IEnginePoint>(), Factory);
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    public Geometry ToNtsGeometry()
    {
        return IsEmpty
            ? Factory.CreateLineString()
            : Factory.CreateLineString([GeoApiConversion.ToCoordinate(FromPoint), GeoApiConversion.ToCoordinate(ToPoint)]);
    }
}
