/*
 * Checks how the polyline adapter splits, keeps and drops lines before they reach the line
 * collection. The constructor gives the adapter and the collection the same 100 by 60 boundary and
 * the same 0.25 tolerance. Each test adds polylines under parent ids, then calls FillCollection,
 * then counts the collection's segments per parent id. The return value of AddPolyline shows
 * whether a line was taken.
 */
using Thiessen.Construction.Components;
using Thiessen.CoreGeometry;
using ThiessenGeometry;

namespace Thiessen.Tests;

public class AdapterTests
{
    /// <summary>
    /// The collection and the adapter share this tolerance, so the adapter's splitting and the
    /// collection agree on it.
    /// </summary>
    private readonly ThiessenLineCollection m_lines = new ThiessenLineCollection(0.25);
    private readonly ThiessenPolylineAdapter m_adapter = new ThiessenPolylineAdapter(0.25);

    public AdapterTests()
    {
        // The default engine factory is static, so it is set before the boundary shape is made
        // through it.
        EngineGeometryFactory.Default = new GeoApiGeometryFactory();
        IThiessenBoundary boundary = ThiessenBoundary.FromPolygon(Geo.Boundary(0, 0, 100, 60));
        m_lines.SetBoundary(boundary);
        m_adapter.Boundary = boundary;
        m_adapter.LineCollection = m_lines;
    }

    /// <summary>
    /// Counts the stored segments whose ParentID matches; 0 means the line never reached the
    /// collection.
    /// </summary>
    private int SegmentCount(int parentId) => m_lines.Segments.Count(s => s.ParentID == parentId);

    [Fact]
    public void CrossingLines_AreBothSplitAtTheCrossing()
    {
        Assert.True(m_adapter.AddPolyline(Geo.Line(20, 10, 80, 50), 1));
        Assert.True(m_adapter.AddPolyline(Geo.Line(20, 50, 80, 10), 2));
        m_adapter.FillCollection();

        Assert.Equal(2, SegmentCount(1));
        Assert.Equal(2, SegmentCount(2));
        Assert.Contains(m_lines.Segments, s => s.ParentID == 2 && s.To.Equals(new Core.Classic.Fortune.FortuneVector(50, 30)));
    }

    [Fact]
    public void SharedEndIsNoCrossing_ButAnEndOnTheOtherLineSplitsIt()
    {
        m_adapter.AddPolyline(Geo.Line(10, 10, 50, 10), 1);
        m_adapter.AddPolyline(Geo.Line(50, 10, 50, 50), 2);   // L: meets line 1 at its end
        m_adapter.AddPolyline(Geo.Line(10, 30, 90, 30), 3);
        m_adapter.AddPolyline(Geo.Line(70, 30, 70, 55), 4);   // T: ends on line 3
        m_adapter.FillCollection();

        Assert.Equal(1, SegmentCount(1));
        Assert.Equal(2, SegmentCount(2));    // crossed by line 3 at (50, 30)
        Assert.Equal(3, SegmentCount(3));    // split at x = 50 and x = 70
        Assert.Equal(1, SegmentCount(4));
    }

    [Fact]
    public void OverlappingShortAndDuplicateLines_AreDropped_WithinTheTolerance()
    {
        // Line 1 rises with slope 1/2; lines 3 and 4 run beside it, 0.2 and 0.5 away.
        Assert.True(m_adapter.AddPolyline(Geo.Line(10, 10, 90, 50), 1));
        Assert.False(m_adapter.AddPolyline(Geo.Line(90, 50, 10, 10), 2));                   // duplicate, reversed
        Assert.False(m_adapter.AddPolyline(Geo.Line(29.9106, 20.1789, 69.9106, 40.1789), 3)); // within the tolerance
        Assert.True(m_adapter.AddPolyline(Geo.Line(29.7764, 20.4472, 69.7764, 40.4472), 4));  // beyond it
        Assert.False(m_adapter.AddPolyline(Geo.Line(10, 50, 10.5, 50), 5));                 // not longer than 2 tolerances
        m_adapter.FillCollection();

        Assert.Equal([1, 4], m_lines.Segments.Select(s => s.ParentID).Distinct().Order());
    }

    [Fact]
    public void ExternalLines_KeptOnlyWhenNearerToTheBoundaryThanTheInnerOnes()
    {
        m_adapter.AddPolyline(Geo.Line(10, 30, 40, 30), 1);
        Assert.True(m_adapter.AddPolyline(Geo.Line(101, 10, 101, 50), 2));
        Assert.True(m_adapter.AddPolyline(Geo.Line(-300, 30, -290, 30), 3));
        m_adapter.FillCollection();

        Assert.Equal([1, 2], m_lines.Segments.Select(s => s.ParentID).Distinct().Order());
    }
}
