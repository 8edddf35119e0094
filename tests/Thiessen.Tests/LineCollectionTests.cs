/*
 * Tests the line collection's derived outputs on a 100 by 100 boundary with a tolerance of 1. The
 * constructor fills the collection through an adapter with three polylines: a straight line of
 * three 10-long segments, a line whose last segment is only 2 long, and a vertical line that runs
 * past the top edge. The tests read the points that stand for each line, a subcollection strictly
 * clipped to a smaller boundary, and subcollections chosen by a boundary.
 */
using Thiessen.Construction.Components;
using Thiessen.CoreGeometry;
using ThiessenGeometry;

namespace Thiessen.Tests;

public class LineCollectionTests
{
    private readonly ThiessenLineCollection m_lines = new ThiessenLineCollection(1);

    public LineCollectionTests()
    {
        EngineGeometryFactory.Default = new GeoApiGeometryFactory();
        IThiessenBoundary boundary = ThiessenBoundary.FromPolygon(Geo.Boundary(0, 0, 100, 100));
        m_lines.SetBoundary(boundary);
        var adapter = new ThiessenPolylineAdapter(1) { Boundary = boundary, LineCollection = m_lines };
        adapter.AddPolyline(Geo.Line(10, 10, 20, 10, 30, 10, 40, 10), 1);  // three long segments
        adapter.AddPolyline(Geo.Line(10, 50, 20, 50, 22, 50), 2);           // the last one shorter than 4 tolerances
        adapter.AddPolyline(Geo.Line(60, 90, 60, 130), 3);                  // leaves the boundary
        adapter.FillCollection();
    }

    [Fact]
    public void RepresentingGeometries_OnePointPerSegmentPlusTheLastEnd()
    {
        IThiessenLineBindingCollection bindings = m_lines.GetRepresentingGeometries();

        var first = (GeoApiMultipoint)bindings[1].Shape;
        // Segments 10–20, 20–30 and 30–40 each give their start moved one tolerance in (11, 21,
        // 31), and the last end at 40 gives 39, moved back by one tolerance.
        Assert.Equal([11, 21, 31, 39], first.InternalShape.Coordinates.Select(c => c.X));
        var second = (GeoApiMultipoint)bindings[2].Shape;
        Assert.Equal([11, 21], second.InternalShape.Coordinates.Select(c => c.X));
        // Id 4 was never added, so the lookup gives null.
        Assert.Null(bindings[4]);
    }

    [Fact]
    public void StrictSubcollection_KeepsChosenParentsClippedToTheBoundary()
    {
        IThiessenBoundary lower = ThiessenBoundary.FromPolygon(Geo.Boundary(0, 0, 100, 95));
        IThiessenLineCollection sub = m_lines.MakeStrictlyFilteredSubcollection([1, 3], lower);

        Assert.Equal([1, 3], sub.Segments.Select(s => s.ParentID).Distinct());
        Assert.Equal(30 + 5, sub.TotalLength, 9);
    }

    [Fact]
    public void SubcollectionByBoundary_KeepsMeetingSegmentsWholeAndNearOnes()
    {
        // Only line 3 meets this boundary; line 1 lies beside its lower edge, line 2 beyond line 1.
        IThiessenLineCollection sub = m_lines.MakeSubcollectionByBoundary(Geo.Boundary(0, 0, 100, 9));
        Assert.Equal([1], sub.Segments.Select(s => s.ParentID).Distinct());

        sub = m_lines.MakeSubcollectionByBoundary(Geo.Boundary(50, 80, 100, 100));
        Assert.Equal([3], sub.Segments.Select(s => s.ParentID).Distinct());
        Assert.Equal(40, sub.TotalLength, 9);
    }
}
