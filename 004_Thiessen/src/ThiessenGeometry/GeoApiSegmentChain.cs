using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Ordered segments, the common part of the path and ring adapters. The chain is read as
/// connected: its points are the first start point and then every end point.
/// </summary>
public abstract class GeoApiSegmentChain : IGeoApiGeometry
{
    protected readonly List<IEngineSegment> m_segments = [];

    protected GeoApiSegmentChain(GeometryFactory factory)
    {
        Factory = factory;
    }

    public GeometryFactory Factory { get; }

    public int SegmentCount => m_segments.Count;

    public bool IsEmpty => m_segments.Count == 0;

    public double Length => m_segments.Sum(segment => segment.Length);

    public Extent ShapeExtent => IsEmpty ? null : GeoApiConversion.ToExtent(ToNtsGeometry().EnvelopeInternal);

    public IEngineSegment GetSegment(int index)
    {
        return m_segments[index];
    }

    public IEnumerable<IEngineSegment> ToSegments()
    {
        return m_segments;
    }

    public IEnumerable<IEnginePoint> ToPoints()
    {
        if (IsEmpty)
        {
            yield break;
        }

        yield return m_segments[0].FromPoint;
        foreach (IEngineSegment segment in m_segments)
        {
            yield return segment.ToPoint;
        }
    }

    /// <summary>
    /// Reverses the order of the segments and the direction of each.
    /// </summary>
    public void ReverseOrientation()
    {
        m_segments.Reverse();
        foreach (IEngineSegment segment in m_segments)
        {
            (segment.FromPoint, segment.ToPoint) = (segment.ToPoint, segment.FromPoint);
        }
    }

    protected Coordinate[] ToCoordinates()
    {
        return ToPoints().Select(GeoApiConversion.ToCoordinate).ToArray();
    }

    public abstract Geometry ToNtsGeometry();
}
