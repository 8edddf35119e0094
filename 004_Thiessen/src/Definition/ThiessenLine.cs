using System.Linq;
using Thiessen.Construction.Components;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace Thiessen.Definition;

/// <summary>
/// A client polyline with the id of its owner, as the construction sees it.
/// </summary>
public class ThiessenLine : IThiessenLine
{
    public ThiessenLine(IEnginePolyline polyline, int parentId)
    {
        Polyline = polyline;
        ParentID = parentId;
    }

    public int ParentID { get; set; }

    public IEnginePolyline Polyline { get; }

    public bool IsEmpty => Polyline == null || Polyline.IsEmpty;

    public bool IsSingleSegmentLine { get; set; }

    public bool ContainLinesOnly { get; set; }

    /// <summary>
    /// Taken from the polyline each time, since splitting may change it.
    /// </summary>
    public Extent ThiessenExtent => Polyline.ShapeExtent;

    public SimplifiedPolyline ToSimplifiedPolyline()
    {
        return Polyline.ConvertToSimplifiedPolyline();
    }

    public ILineProperties AnalyzeSimpleProperties()
    {
        IsSingleSegmentLine = Polyline.IsConsistingOfSingleSegment;
        ContainLinesOnly = Polyline.ToSegments().All(segment => segment.IsLineSegment);
        return new LineProperties
        {
            IsSingleLineSegment = IsSingleSegmentLine,
            ContainsLinesOnly = ContainLinesOnly
        };
    }

    /// <summary>
    /// An empty boundary bounds nothing, so every line meets it.
    /// </summary>
    public bool IsIntersectingBoundary(IThiessenBoundary boundary)
    {
        if (boundary.IsEmpty)
        {
            return true;
        }

        return Polyline.ToSegments().Any(segment => boundary.Any(ring =>
            ring.IntersectsLine(segment.FromPoint.X, segment.FromPoint.Y, segment.ToPoint.X, segment.ToPoint.Y)));
    }

    public bool IsShapeEqualsTo(IThiessenLine otherLine)
    {
        return Polyline.IsEqualToPolyline(otherLine.Polyline);
    }

    public void SplitAtPointIfRequired(IEnginePoint point, double tolerance)
    {
        Polyline.SplitAtPointIfRequired(point, tolerance);
    }
}
