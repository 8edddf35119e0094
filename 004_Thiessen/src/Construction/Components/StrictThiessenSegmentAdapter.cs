namespace Thiessen.Construction.Components;

/// <summary>
/// Keeps only what lies inside the boundary: each segment is clipped to it, and pieces outside are
/// dropped. With an empty boundary every segment is kept whole.
/// </summary>
public class StrictThiessenSegmentAdapter : ThiessenSegmentAdapter
{
    public StrictThiessenSegmentAdapter(double tolerance) : base(tolerance)
    {
    }

    public override bool AddSegment(IThiessenSegment newSegment)
    {
        if (Boundary.IsEmpty)
        {
            CloneAndRegisterSegment(newSegment);
            return true;
        }

        return Engine.SplitByBoundaryAndRegister(newSegment);
    }

    protected override IThiessenSegmentRegistry MakeSegments()
    {
        return m_segmentRegistry;
    }
}
