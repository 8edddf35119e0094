/*
 * Wraps one engine line segment with its parent id and tolerance, caches its extent, and computes
 * the one or two points that stand for it in representing geometries. MakeSimpleRepresentingPoints
 * must run before the Query methods.
 */
using Thiessen.Core.Classic.Diagrams;
using Thiessen.Core.Classic.Fortune;
using Thiessen.CoreGeometry;

namespace Thiessen.Construction.Components;

public class ThiessenSegment : IThiessenSegment
{
    protected readonly double m_tolerance;
    protected readonly double m_startOffset;
    private Extent m_extent;

    public ThiessenSegment(
        IEngineSegment segment,
        int parentID,
        double tolerance)
    {
        ParentID = parentID;
        Segment = segment;
        From = new FortuneVector(segment.FromPoint.X, segment.FromPoint.Y);
        To = new FortuneVector(segment.ToPoint.X, segment.ToPoint.Y);
        m_tolerance = tolerance;
        // The representing points sit this far from each end of the segment.
        m_startOffset = tolerance;
    }

    public int ParentID { get; private set; }

    public FortuneVector From { get; protected set; }

    public FortuneVector To { get; protected set; }

    public Extent GetExtent()
    {
        // The extent is computed once from Segment, and assigning Segment later does not refresh
        // it.
        if (m_extent == null)
        {
            m_extent = CreateExtent();
        }

        return m_extent;
    }

    /// <summary>
    /// True only when both end points were set, which happens only on the long-segment path.
    /// </summary>
    public bool RepresentedBySeveralPoints => m_startRepresentationPoint != null && m_endRepresentationPoint != null;

    public IEngineSegment Segment { get; set; }

    private Extent CreateExtent()
    {
        return Segment.ShapeExtent;
    }

    public double GetLength()
    {
        if (Segment == null)
        {
            return 0;
        }

        return Segment.Length;
    }

    private IEnginePoint m_startRepresentationPoint;
    private IEnginePoint m_endRepresentationPoint;

    public void MakeSimpleRepresentingPoints()
    {
        // A negative or NaN tolerance, or an empty segment, leaves no representing points.
        if (Segment.IsEmpty || !(m_tolerance >= 0))
        {
            return;
        }

        // Short segments get one midpoint: with tolerance 1, a segment of length 3 is represented
        // at 1.5. Longer ones get a point one tolerance from each end, so a length of 10 gives
        // points at 1 and 9.
        if (Segment.Length < 4 * m_tolerance)
        {
            IEnginePoint first = Segment.GetPointAtRelativeDistance(0.5);
            if (!first.IsEmpty)
            {
                m_startRepresentationPoint = first;
            }

            return;
        }

        IEnginePoint start = Segment.GetPointAtAbsoluteDistance(m_startOffset);
        if (!start.IsEmpty)
        {
            m_startRepresentationPoint = start;
        }

        IEnginePoint end = Segment.GetPointAtAbsoluteDistance(Segment.Length - m_startOffset);
        if (!end.IsEmpty)
        {
            m_endRepresentationPoint = end;
        }
    }

    public IEnginePoint QueryFirstRepresentingPoint()
    {
        return m_startRepresentationPoint.CreateClone<IEnginePoint>();
    }

    public IEnginePoint QueryLastRepresentingPoint()
    {
        return m_endRepresentationPoint.CreateClone<IEnginePoint>();
    }

    public double GetDistanceToPoint(FortuneVector point)
    {
        return Segment.GetDistanceToPoint(point);
    }
}
