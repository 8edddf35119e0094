/*
 * Runs the whole line-to-polygon build through Geo.Build and checks the result collection. With
 * the 100 by 60 boundary, the polygon areas must add up to 6000, and the union must equal the
 * rectangle. Each polygon must cover its own line within the tolerance. Other tests check lookups
 * by oid, the unassigned area, how input lines are filtered, argument checks, and progress and
 * cancellation through a recording progress bar.
 */
using NetTopologySuite.Geometries;
using Thiessen.Definition;

namespace Thiessen.Tests;

public class BuilderTests
{
    [Fact]
    public void ThreeLinesInRectangle_OnePolygonEach_CoveringTheBoundary()
    {
        var boundary = Geo.Boundary(0, 0, 100, 60);
        var lines = new[]
        {
            Geo.Input(1, 10, 30, 40, 30),
            Geo.Input(2, 60, 30, 90, 30),
            Geo.Input(3, 50, 45, 50, 55)
        };

        var result = Geo.Build(boundary, 0.25, lines);

        // There is one polygon per input id, whatever order the builder returns them in.
        Assert.Equal([1, 2, 3], result.Oids.OrderBy(o => o));
        // Unions every result polygon so the cover can be compared with the boundary rectangle as
        // one shape.
        Geometry union = result.Polygons.Select(p => (Geometry)Geo.Shape(p)).Aggregate((a, b) => a.Union(b));
        // 100 × 60 = 6000; six decimal places of agreement leave no room for gaps or overlaps of
        // any size.
        Assert.Equal(6000, result.Polygons.Sum(p => Geo.Shape(p).Area), 6);
        Assert.True(union.EqualsTopologically(Geo.Rectangle(0, 0, 100, 60)));
        foreach (var line in lines)
        {
            // Buffering by the 0.25 tolerance lets a line that runs along its polygon's edge still
            // count as covered.
            Assert.True(Geo.Shape(result[line.Id]).Buffer(0.25).Covers(((ThiessenGeometry.GeoApiPolyline)line.Polyline).InternalShape));
        }
        // Lines 1 and 2 mirror each other about line 3, so their polygons are equal in area.
        Assert.Equal(Geo.Shape(result[1]).Area, Geo.Shape(result[2]).Area, 6);
    }

    [Fact]
    public void CrossingLinesThatMirrorEachOther_TheirPolygonsCoverTheBoundary()
    {
        // The two lines cross at (50, 30) and are mirror images about x = 50.
        var result = Geo.Build(Geo.Boundary(0, 0, 100, 60), 0.25, Geo.Input(1, 20, 10, 80, 50), Geo.Input(2, 20, 50, 80, 10));

        Assert.Equal([1, 2], result.Oids.OrderBy(o => o));
        Assert.Equal(6000, result.Polygons.Sum(p => Geo.Shape(p).Area), 6);
    }

    [Fact]
    public void ResultCollection_LookupsSortingAndUnassigned_AsTheCallerReadsThem()
    {
        var result = Geo.Build(Geo.Boundary(0, 0, 100, 60), 0.25,
            Geo.Input(7, 60, 30, 90, 30), Geo.Input(3, 10, 30, 40, 30));

        Assert.Equal(2, result.PolygonCount);
        Assert.Equal(3, result[3].Oid);
        // An oid with no polygon gives null, not an exception.
        Assert.Null(result[5]);
        Assert.True(result.ContainsPolygonOid(7));
        // ToSorted orders by oid, so 3 comes before 7 although 7 was given first.
        Assert.Equal([3, 7], result.ToSorted().Keys);
        Assert.Equal(0, result.UnassignedPolygonCount);

        // Adding an empty polygon under a known oid removes that oid.
        result.Add(new CommonCore.Components.ThiessenResultantPolygon(7));
        Assert.False(result.ContainsPolygonOid(7));

        // With no usable line the whole boundary is unassigned.
        var empty = Geo.Build(Geo.Boundary(0, 0, 100, 60), 0.25, Geo.Input(1, 10, 30, 10.4, 30));
        Assert.Equal(0, empty.PolygonCount);
        // Assert.Single also fails unless the whole boundary comes back as exactly one unassigned
        // polygon.
        Assert.Equal(6000, Geo.Shape(Assert.Single(empty.UnassignedPolygons)).Area, 6);
    }

    [Fact]
    public void OutsideAndDuplicateLines_HandledAsTheAdapterDoes()
    {
        var result = Geo.Build(Geo.Boundary(0, 0, 100, 60), 0.25,
            Geo.Input(1, 10, 30, 40, 30),
            Geo.Input(2, 40, 30, 10, 30),      // the same line, reversed: dropped
            Geo.Input(3, 101, 10, 101, 50),    // just outside, nearest to the right edge: kept
            Geo.Input(4, 500, 500, 510, 500)); // far outside: dropped

        Assert.Equal([1, 3], result.Oids.OrderBy(o => o));
        Assert.Equal(6000, result.Polygons.Sum(p => Geo.Shape(p).Area), 6);
        Assert.True(Geo.Shape(result[3]).Covers(new Point(99, 30)));
    }

    [Fact]
    public void MissingBoundaryOrZeroTolerance_Throws()
    {
        // A null boundary and a zero tolerance are both refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => Geo.Build(null, 0.25, Geo.Input(1, 10, 30, 40, 30)));
        Assert.Throws<ArgumentException>(() => Geo.Build(Geo.Boundary(0, 0, 100, 60), 0, Geo.Input(1, 10, 30, 40, 30)));
    }

    [Fact]
    public void ProgressPerBatchAndCancel()
    {
        CoreGeometry.EngineGeometryFactory.Default = new ThiessenGeometry.GeoApiGeometryFactory();
        var bar = new RecordingProgressBar();
        var options = new ExtendedThiessenForLineConstructionOptions
        {
            Tolerance = 0.25, DiagramScale = 2, ProgressTemplateMessage = "step {0} of {1}", AuxiliaryProgressBar = bar
        };
        List<InputLine> lines = [Geo.Input(1, 10, 10, 40, 10), Geo.Input(2, 10, 30, 40, 30), Geo.Input(3, 10, 50, 40, 50)];

        // With these three lines and DiagramScale 2, Update receives the filled template once per
        // step, two steps in all.
        new ThiessenPolygonBuilderForLines(Geo.Boundary(0, 0, 100, 60), lines, options).BuildPolygons();
        Assert.Equal(["step 1 of 2", "step 2 of 2"], bar.Messages);

        // From here ValidateCanceled throws, and the test expects that exception to come out of
        // BuildPolygons.
        bar.Cancel = true;
        Assert.Throws<OperationCanceledException>(() =>
            new ThiessenPolygonBuilderForLines(Geo.Boundary(0, 0, 100, 60), lines, options).BuildPolygons());
    }

    /// <summary>
    /// Keeps each message passed to Update and tracks a position. Initialize only stores the
    /// maximum, and CoverRest moves the position to that maximum.
    /// </summary>
    private class RecordingProgressBar : IThiessenProgressBar
    {
        public List<string> Messages { get; } = [];
        public bool Cancel { get; set; }
        public string Message { get; set; }
        public double Maximum { get; private set; }
        public double Position { get; private set; }
        public void Initialize(string message, double max) => Maximum = max;
        public void Update(string message, double max) => Messages.Add(message);
        public void CoverRest() => Position = Maximum;
        public void Hide() { }
        public void SetPosition(double position) => Position = position;
        public void Step(double delta) => Position += delta;
        public void Step() => Position++;
        public void ValidateCanceled()
        {
            if (Cancel) { throw new OperationCanceledException(); }
        }
        public void Dispose() { }
    }
}
