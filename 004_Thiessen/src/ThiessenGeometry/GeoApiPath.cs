/*
 * Edits an ordered list of segments in place by adding, inserting and replacing ranges, or by
 * putting copies of another path's segments before or after its own. Generalize goes through
 * NetTopologySuite: the path becomes a line string, that line string is simplified, and the
 * segment list is rebuilt from the result's coordinates with this path's factory.
 */
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Simplify;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Open chain of segments.
/// </summary>
public class GeoApiPath : GeoApiSegmentChain, IEnginePath
{
    public GeoApiPath(GeometryFactory factory) : base(factory)
    {
    }

    /// <summary>
    /// Null, not an empty point, when there are no segments; otherwise the start of the first
    /// segment.
    /// </summary>
    public IEnginePoint FromPoint => IsEmpty ? null : m_segments[0].FromPoint;

    public IEnginePoint ToPoint => IsEmpty ? null : m_segments[^1].ToPoint;

    public void AddSegment(IEngineSegment segment)
    {
        m_segments.Add(segment);
    }

    public void InsertSegment(int beforeIndex, IEngineSegment segment)
    {
        m_segments.Insert(beforeIndex, segment);
    }

    public void AppendPathToBeginning(IEnginePath otherPath)
    {
        // The other path's segments are cloned, so later edits to one path leave the other alone;
        // InsertRange at 0 keeps their order.
        m_segments.InsertRange(0, Enumerable.Range(0, otherPath.SegmentCount).Select(index => otherPath.GetSegment(index).CreateClone<IEngineSegment>()));
    }

    public void AppendPathToEnd(IEnginePath otherPath)
    {
        m_segments.AddRange(Enumerable.Range(0, otherPath.SegmentCount).Select(index => otherPath.GetSegment(index).CreateClone<IEngineSegment>()));
    }

    /// <summary>
    /// Douglas-Peucker: drops vertices closer than the tolerance to the simplified chain; the end
    /// points stay.
    /// </summary>
    public void Generalize(double tolerance)
    {
        // With fewer than two segments there is no inner vertex that could be dropped.
        if (SegmentCount < 2)
        {
            return;
        }

        Geometry simplified = DouglasPeuckerSimplifier.Simplify(ToNtsGeometry(), tolerance);
        m_segments.Clear();
        // The rebuilt segments are new objects, so segment references held from before no longer
        // belong to this path.
        m_segments.AddRange(GeoApiConversion.ToSegments(simplified.Coordinates, Factory));
    }

    public void ReplaceSegments(int segmentIndex, int segmentsToRemoveCount, params IEngineSegment[] newSegments)
    {
        // Removal comes before insertion at the same index, so the new segments take the removed
        // ones' place: index 2, count 1 and two new segments turn a 5-segment path into 6.
        m_segments.RemoveRange(segmentIndex, segmentsToRemoveCount);
        m_segments.InsertRange(segmentIndex, newSegments);
    }

    public IEngineGeometry CreateClone()
    {
        GeoApiPath clone = new GeoApiPath(Factory);
        clone.m_segments.AddRange(m_segments.Select(segment => segment.CreateClone<IEngineSegment>()));
        return clone;
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    public override Geometry ToNtsGeometry()
    {
        // An empty path gives an empty line string instead of building one from no coordinates.
        return IsEmpty ? Factory.CreateLineString() : Factory.CreateLineString(ToCoordinates());
    }
}
