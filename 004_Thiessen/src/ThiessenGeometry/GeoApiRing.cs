/*
 * Closed chain of segments held in the inherited segment list, built from an NTS line string or
 * grown by appending cloned copies of a path's segments. Segments can be spliced in place and
 * their positions measured. Conversion picks a linear ring or a line string depending on whether
 * the last end point meets the first start point.
 */
using System.Linq;
using NetTopologySuite.Geometries;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Closed chain of segments, marked as the shell or a hole of its polygon.
/// </summary>
public class GeoApiRing : GeoApiSegmentChain, IEngineRing
{
    public GeoApiRing(GeometryFactory factory, bool isExterior) : base(factory)
    {
        IsExterior = isExterior;
    }

    internal GeoApiRing(LineString ring, bool isExterior) : this(ring.Factory, isExterior)
    {
        // The chained constructor leaves the list empty, so the converted coordinates become the
        // whole ring.
        m_segments.AddRange(GeoApiConversion.ToSegments(ring.Coordinates, ring.Factory));
    }

    public bool IsExterior { get; }

    /// <summary>
    /// Compares only X and Y, so differing Z values still count as closed. An empty ring is never
    /// closed.
    /// </summary>
    public bool IsClosed => !IsEmpty && GeoApiConversion.ToCoordinate(m_segments[0].FromPoint).Equals2D(GeoApiConversion.ToCoordinate(m_segments[^1].ToPoint));

    public void ReplaceSegment(int segmentIndex, params IEngineSegment[] newSegments)
    {
        // Removal comes first, so the new segments take the old one's place. Passing none simply
        // deletes it.
        m_segments.RemoveAt(segmentIndex);
        m_segments.InsertRange(segmentIndex, newSegments);
    }

    /// <summary>
    /// Distance to the nearest segment; the position along the ring is measured from the first
    /// point to the nearest point.
    /// </summary>
    public double GetDistanceFromPoint(IEnginePoint point, out double distanceAlongRing)
    {
        Coordinate coordinate = GeoApiConversion.ToCoordinate(point);
        double best = double.PositiveInfinity;
        double travelled = 0;
        distanceAlongRing = 0;
        foreach (IEngineSegment segment in m_segments)
        {
            LineSegment lineSegment = new LineSegment(GeoApiConversion.ToCoordinate(segment.FromPoint), GeoApiConversion.ToCoordinate(segment.ToPoint));
            double distance = lineSegment.Distance(coordinate);
            // The strict comparison keeps the earlier segment when two are equally near.
            if (distance < best)
            {
                best = distance;
                // The clamp keeps the position inside the segment. For (0,0)-(10,0) and point
                // (-3,4), the factor -0.3 becomes 0 and the distance is 5.
                double fraction = System.Math.Max(0, System.Math.Min(1, lineSegment.ProjectionFactor(coordinate)));
                distanceAlongRing = travelled + fraction * lineSegment.Length;
            }

            // Every segment's length is added, nearest or not, so later positions stay measured
            // from the ring's start.
            travelled += lineSegment.Length;
        }

        // With no segments this returns positive infinity, with distanceAlongRing 0.
        return best;
    }

    public IEngineRing CloneEmpty()
    {
        return new GeoApiRing(Factory, IsExterior);
    }

    public void AddEdge(IEnginePath path)
    {
        // Cloning keeps the ring from sharing segment objects with the path.
        m_segments.AddRange(Enumerable.Range(0, path.SegmentCount).Select(index => path.GetSegment(index).CreateClone<IEngineSegment>()));
    }

    public IEngineGeometry CreateClone()
    {
        GeoApiRing clone = new GeoApiRing(Factory, IsExterior);
        clone.m_segments.AddRange(m_segments.Select(segment => segment.CreateClone<IEngineSegment>()));
        return clone;
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    /// <summary>
    /// A closed ring becomes a linear ring; an open one stays a line string.
    /// </summary>
    public override Geometry ToNtsGeometry()
    {
        if (IsEmpty)
        {
            return Factory.CreateLinearRing();
        }

        return IsClosed ? Factory.CreateLinearRing(ToCoordinates()) : Factory.CreateLineString(ToCoordinates());
    }
}
