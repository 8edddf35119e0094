/*
 * Runs the raster tools on small hand-made grids, both one at a time and chained as a pipeline
 * from a DEM to streams and filled depressions. Dem and Grid turn a C# array literal, written row
 * by row, into a matrix indexed [x, y], so every expected position reads as (column, row).
 */
using Evdania.RasterAnalysis;
using Xunit;

namespace RasterAnalysis.Tests;

public class RasterAnalysisTests
{
    /// <summary>
    /// N0 is the zero code the tools give to cells with no flow direction, such as outlets and
    /// no-data cells.
    /// </summary>
    private const byte E = (byte)FlowDirection.East, S = (byte)FlowDirection.South,
        SE = (byte)FlowDirection.SouthEast, SW = (byte)FlowDirection.SouthWest, N0 = 0;

    /// <summary>Rows of the literal are raster rows (y), columns are x.</summary>
    private static RasterMatrix Dem(double?[,] rows)
    {
        // The constructor takes the width first, so the column count GetLength(1) is passed before
        // the row count.
        var m = new RasterMatrix(rows.GetLength(1), rows.GetLength(0));
        for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                m[x, y] = rows[y, x];
        return m;
    }

    private static RasterMatrix<T> Grid<T>(T[,] rows)
    {
        var m = new RasterMatrix<T>(rows.GetLength(1), rows.GetLength(0));
        for (int y = 0; y < m.Height; y++)
            for (int x = 0; x < m.Width; x++)
                m[x, y] = rows[y, x];
        return m;
    }

    [Fact]
    public void FillDepressions_RaisesPitToItsSpillLevel_AndKeepsNoData()
    {
        var dem = Dem(new double?[,]
        {
            { 9, 9, 9, 9, 9 },
            { 9, 8, 8, 8, 9 },
            { 9, 8, 2, 8, 9 },
            { 9, 8, 8, 8, 7 },
            { 9, 9, 9, 9, null },
        });

        // A tile size of 2 is passed explicitly for the 5 by 5 grid, while the pipeline test below
        // relies on the default.
        var filled = FillDepressionTool.FillDepressions(dem, tileSize: 2);

        // The 2 at (2,2) is ringed by 8s, and the lowest way out leads over an 8 to the 7 at
        // (4,3), so the pit fills to 8. The six-digit tolerance allows for the slight rise that
        // the next assert requires.
        Assert.Equal(8, filled[2, 2].Value, 6);
        Assert.True(filled[2, 2] > filled[3, 3], "filled flat must slope to the outlet");
        // The edge outlet, the no-data corner and the border 9s come through the fill unchanged.
        Assert.Equal(7, filled[4, 3]);
        Assert.Null(filled[4, 4]);
        Assert.Equal(9, filled[0, 0]);
    }

    [Fact]
    public void FlowDirection_PointsDownSteepestSlope_OutletsAndNoDataGetNone()
    {
        var dem = Dem(new double?[,]
        {
            { 5, 4, 3 },
            { 5, 4, 1 },
            { 5, null, 3 },
        });

        var dir = new FlowDirectionTool().ComputeFlowDirection(dem);

        Assert.Equal(SE, dir[1, 0]);                            // drop 3 over sqrt2 beats 1 over 1
        // From (1,1) at 4, the drop east to 1 is 3 over a distance of 1. That beats the diagonals
        // to the 3s, which drop only 1 over sqrt2.
        Assert.Equal(E, dir[1, 1]);
        Assert.Equal(N0, dir[2, 1]);                            // lowest cell: outlet
        Assert.Equal(N0, dir[1, 2]);                            // no-data
        // Cell (2,2) at 3 can descend only north, to the 1, since (1,1) is higher and (1,2) is
        // null.
        Assert.Equal((byte)FlowDirection.North, dir[2, 2]);     // never into no-data
    }

    [Fact]
    public void FlowAccumulation_CountsUpstreamCells_AndNeverWrapsAcrossRows()
    {
        var dirs = Grid(new byte[,]
        {
            { E, E, E },      // the right edge points off the raster
            { E, E, N0 },
        });

        var acc = new FlowAccumulationTool().ComputeFlowAccumulation(dirs);

        // Each cell counts itself plus every cell upstream of it. If the east edge of row 0
        // wrapped into row 1, acc[0, 1] would come out as 4 instead of 1.
        Assert.Equal(new[] { 1, 2, 3 }, new[] { acc[0, 0], acc[1, 0], acc[2, 0] });
        Assert.Equal(new[] { 1, 2, 3 }, new[] { acc[0, 1], acc[1, 1], acc[2, 1] });
    }

    [Fact]
    public void StreamSegments_ConfluenceEndsSegments_BelowThresholdIsNoStream()
    {
        // Two tributaries (column 0 and column 4) meet at (2,2), then flow south and leave.
        var dirs = Grid(new byte[,]
        {
            { S,  N0, N0, N0, S  },
            { SE, N0, N0, N0, SW },
            { N0, E,  S, 16, N0 },
            { N0, N0, S, N0, N0 },
            { N0, N0, N0, N0, N0 },
        });
        var acc = new FlowAccumulationTool().ComputeFlowAccumulation(dirs);

        // With a threshold of 2, the west tributary starts at (0,1) with 2, passes (1,2) with 3
        // and joins at (2,2), where the total is 7. It then runs on through 8 to 9 at (2,4).
        var segments = new StreamSegmentExtractor(dirs, acc, 2).Extract();

        var toConfluence = segments.Where(s => s.EndsAtConfluence).ToList();
        Assert.Equal(2, toConfluence.Count);
        Assert.All(toConfluence, s => Assert.Equal(new GridPosition(2, 2), s.PixelCoordinates.Last()));
        var outflow = Assert.Single(segments, s => s.EndsAtBorder);
        Assert.Equal(new GridPosition(2, 2), outflow.PixelCoordinates.First());
        Assert.Equal(new GridPosition(2, 4), outflow.PixelCoordinates.Last());
        Assert.Equal(acc[2, 4], outflow.FinalAccumulation);
        // A segment that ends at a confluence keeps the accumulation of its last cell before the
        // confluence, here 3, not the 7 of the confluence cell itself.
        Assert.Equal(acc[1, 2], toConfluence.Single(s => s.PixelCoordinates[0] == new GridPosition(0, 1)).FinalAccumulation);
        Assert.Equal(3, segments.Count);
        // Cell (0,0) has an accumulation of 1, which is below the threshold, so it belongs to no
        // segment.
        Assert.DoesNotContain(segments, s => s.PixelCoordinates.Contains(new GridPosition(0, 0)));

        // A flat cell's code (3, no single direction) is no inflow into itself: the stream into
        // it is one headwater segment.
        var flat = Grid(new byte[,] { { E, E, E, 3 } });
        // Accumulation along the row runs 1, 2, 3, 4, so with a threshold of 1 the whole row forms
        // one segment.
        var flatSegment = Assert.Single(new StreamSegmentExtractor(flat, new FlowAccumulationTool().ComputeFlowAccumulation(flat), 1).Extract());
        Assert.Equal(new GridPosition(3, 0), flatSegment.PixelCoordinates.Last());
    }

    [Fact]
    public void Pipeline_FromDemToStreams_AsTopoAnalyzerJoinsIt()
    {
        // A valley draining east with a pit in it: the fill lets flow pass the pit.
        var dem = Dem(new double?[,]
        {
            { 9, 9, 9, 9, 9, 9 },
            { 9, 6, 2, 5, 4, 3 },
            { 9, 9, 9, 9, 9, 9 },
        });

        // The pit of 2 at (2,1) can spill only over the 5 east of it, so the fill raises it by 3,
        // the Max checked below.
        var filled = FillDepressionTool.FillDepressions(dem);
        var dir = new FlowDirectionTool().ComputeFlowDirection(filled);
        var acc = new FlowAccumulationTool().ComputeFlowAccumulation(dir);
        var segments = new StreamSegmentExtractor(dir, acc, 3).Extract();
        // Subtracting the DEM from the filled DEM leaves the fill depth. With a threshold of 0.01,
        // only cells that the fill raised form a region.
        var depressions = RasterRegionAnalyzer.ExtractAllRegions(new SubtractTool().Compute(filled, dem), 0.01);

        var stream = Assert.Single(segments);
        Assert.Equal(new GridPosition(5, 1), stream.PixelCoordinates.Last());
        Assert.True(stream.EndsAtBorder);
        var pit = Assert.Single(depressions);
        Assert.Equal(new[] { new GridPosition(2, 1) }, pit.AllPixels);
        Assert.Equal(3, pit.Max, 6);
    }

    [Fact]
    public void Classify_MapsValuesToTheSmallestUpperBound_OutOfRangeIsNoData()
    {
        var raster = Grid(new double[,] { { 0.5, 1, 10, 15, 20, 21, -9999 } });
        // Per the asserts below, 1 and 10 fall in class 1 and 15 and 20 in class 2. The value 0.5,
        // below the first argument 1, and the value 21, above the highest bound, come out as -1,
        // and so does -9999.
        var definition = new ClassifyDefinition<double>(1, -9999,
            new Dictionary<double, int> { [20] = 2, [10] = 1 }, noDataValue: -1);

        var result = new ClassifyTool().Classify(raster, definition);

        Assert.Equal(new[] { -1, 1, 1, 2, 2, -1, -1 }, Enumerable.Range(0, 7).Select(x => result[x, 0]));
        // A definition with an empty class table is rejected as early as its constructor.
        Assert.Throws<ArgumentException>(() =>
            new ClassifyDefinition<double>(0, -1, new Dictionary<double, int>()));
    }

    [Fact]
    public void AddAndSubtract_WorkCellByCell_NoDataPropagates_SizesMustMatch()
    {
        var a = Dem(new double?[,] { { 5, null, 2 } });
        var b = Dem(new double?[,] { { 3, 1, null } });

        var sum = new AddTool().Compute(a, b);
        var diff = new SubtractTool().Compute(a, b);

        // Here 5 + 3 gives 8 and 5 - 3 gives 2, while a null on either side yields null.
        Assert.Equal(new double?[] { 8, null, null }, new[] { sum[0, 0], sum[1, 0], sum[2, 0] });
        Assert.Equal(new double?[] { 2, null, null }, new[] { diff[0, 0], diff[1, 0], diff[2, 0] });
        // A width of 3 against a width of 2 is refused before any cell is computed.
        Assert.Throws<ArgumentException>(() => new AddTool().Compute(a, new RasterMatrix(2, 1)));
    }

    [Fact]
    public void Watersheds_LabelCellsByTheFirstOutletDownstream()
    {
        var dirs = Grid(new byte[,]
        {
            { E, E, E, N0 },
            { E, E, E, N0 },
            { E, 16, N0, N0 },   // (1,2) and (0,2) run in a cycle and reach no outlet
        });
        var outlets = new List<GridPositionWidthId>
        {
            new(new GridPosition(3, 0), 1),
            new(new GridPosition(2, 1), 2),
        };

        // Row 0 drains east into outlet 1 at (3,0). In row 1, cells stop at outlet 2 at (2,1), and
        // (3,1), which is no outlet, stays 0.
        var sheds = new WatershedTool().ComputeWatersheds(dirs, outlets);

        Assert.Equal(new[] { 1, 1, 1, 1 }, Enumerable.Range(0, 4).Select(x => sheds[x, 0]));
        Assert.Equal(new[] { 2, 2, 2, 0 }, Enumerable.Range(0, 4).Select(x => sheds[x, 1]));
        Assert.Equal(new[] { 0, 0, 0, 0 }, Enumerable.Range(0, 4).Select(x => sheds[x, 2]));
    }

    [Fact]
    public void Regions_AreEightConnected_AndSumTheirValues()
    {
        var depths = Dem(new double?[,]
        {
            { 0.5, 0,   0, 0,    0.2 },
            { 0,   1.5, 0, 0,    0.3 },
            { 0,   0,   0, null, 0.005 },
        });

        // With a threshold of 0.01, the diagonal 0.5 and 1.5 join into one region with a sum of
        // 2.0. The 0.2 and 0.3 form a second region, while 0.005 and the null cell are left out.
        var regions = RasterRegionAnalyzer.ExtractAllRegions(depths, 0.01);

        Assert.Equal(2, regions.Count);
        Assert.Equal(2, regions[0].TotalPixelCount);                // diagonal neighbours join
        Assert.Equal(1.5, regions[0].Max);
        Assert.Equal(2.0, regions[0].Accumulated, 9);
        Assert.Equal(new[] { new GridPosition(4, 0), new GridPosition(4, 1) },
            regions[1].AllPixels.OrderBy(p => p.Y));
    }
}
