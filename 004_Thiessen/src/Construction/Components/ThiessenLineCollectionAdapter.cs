/*
 * Base for adapters that build a segment set for a target line collection: subclasses produce a
 * registry in MakeSegments, and FillCollection hands its segments to LineCollection, which must be
 * set beforehand and implement IThiessenLineCollectionEdit.
 */
namespace Thiessen.Construction.Components;

public abstract class ThiessenLineCollectionAdapter
{
    protected readonly ThiessenSegmentRegistry m_segmentRegistry;

    protected ThiessenLineCollectionAdapter(double tolerance)
    {
        m_segmentRegistry = new ThiessenSegmentRegistry();
        Tolerance = tolerance;
    }

    public double Tolerance { get; }

    public IThiessenLineCollection LineCollection { get; set; }

    public void FillCollection()
    {
        IThiessenSegmentRegistry segmentRegistry = MakeSegments();
        ((IThiessenLineCollectionEdit)LineCollection).SetSegments(segmentRegistry.ThiessenSegments);
    }

    public IThiessenBoundary Boundary { get; set; }

    protected abstract IThiessenSegmentRegistry MakeSegments();
}
