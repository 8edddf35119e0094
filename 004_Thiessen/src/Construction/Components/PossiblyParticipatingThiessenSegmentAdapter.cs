using System.Collections.Generic;
using System.Linq;

namespace Thiessen.Construction.Components;

/// <summary>
/// Keeps whole every segment meeting the boundary, and of the others those that come closer to some
/// boundary edge than the kept ones, since they can still own area inside.
/// </summary>
public class PossiblyParticipatingThiessenSegmentAdapter : ThiessenSegmentAdapter
{
    private readonly List<IThiessenSegment> m_outsideSegments = [];

    public PossiblyParticipatingThiessenSegmentAdapter(double tolerance) : base(tolerance)
    {
    }

    /// <summary>
    /// False for a segment missing the boundary; it is held back until MakeSegments.
    /// </summary>
    public override bool AddSegment(IThiessenSegment newSegment)
    {
        if (IntersectsBoundaryPolygon(newSegment))
        {
            CloneAndRegisterSegment(newSegment);
            return true;
        }

        m_outsideSegments.Add(newSegment);
        return false;
    }

    protected override IThiessenSegmentRegistry MakeSegments()
    {
        foreach (IThiessenSegment segment in m_outsideSegments)
        {
            SimplifiedPolyline line = new SimplifiedPolyline([segment.From, segment.To]);
            bool closer = Boundary.Any(ring => ring.Lines.OfType<DistancedPolygonEdge>().Any(edge => edge.IsCloserThanPrevious(line)));
            if (closer)
            {
                CloneAndRegisterSegment(segment);
            }
        }

        m_outsideSegments.Clear();
        return m_segmentRegistry;
    }
}
