/*
 * Tests ThiessenRing using rings built from closed corner lists. One test merges two unit squares
 * that share an edge, once with the shared edge in the same direction and once reversed. The other
 * checks line intersection for a square.
 */
using Thiessen.Construction.Components;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Tests;

public class RingTests
{
    /// <summary>
    /// Joins each corner to the next, and the modulo joins the last corner back to the first, so
    /// the ring is closed.
    /// </summary>
    private static ThiessenRing Ring(params double[] xy)
    {
        var ring = new ThiessenRing();
        int count = xy.Length / 2;
        for (int i = 0; i < count; i++)
        {
            int j = (i + 1) % count;
            ring.AddEdge(new ThiessenPolygonEdge
            {
                Start = new FortuneVector(xy[2 * i], xy[2 * i + 1]),
                End = new FortuneVector(xy[2 * j], xy[2 * j + 1])
            });
        }

        return ring;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UnionOfTwoSquaresSharingAnEdge_IsTheRectangle(bool sameDirection)
    {
        ThiessenRing left = Ring(0, 0, 1, 0, 1, 1, 0, 1);
        // When true, the right square also runs its shared edge from (1, 0) to (1, 1); when false,
        // it runs from (1, 1) to (1, 0).
        ThiessenRing right = sameDirection ? Ring(1, 0, 1, 1, 2, 1, 2, 0) : Ring(1, 0, 2, 0, 2, 1, 1, 1);

        var shared = Assert.Single(left.Intersection(right));
        // Index 1 is the left square's second edge, (1, 0) to (1, 1).
        Assert.Equal(1, Assert.Single(shared).FirstPolygonIndex);
        left.UnionByIntersection(right, shared);

        var corners = left.Lines.Select(edge => (edge.Start.X, edge.Start.Y, edge.End.X, edge.End.Y));
        // The merged ring keeps the left square's start and direction and drops the shared edge,
        // leaving six edges.
        Assert.Equal([(0, 0, 1, 0), (1, 0, 2, 0), (2, 0, 2, 1), (2, 1, 1, 1), (1, 1, 0, 1), (0, 1, 0, 0)], corners);
        // The merged ring spans x from 0 to 2, so its width is 2.
        Assert.Equal(2, left.Width);
    }

    [Fact]
    public void IntersectsLine_InsideCrossingAndOutside()
    {
        ThiessenRing square = Ring(0, 0, 10, 0, 10, 10, 0, 10);

        // The first segment lies fully inside, and the second crosses two opposite sides; both
        // count as intersecting.
        Assert.True(square.IntersectsLine(2, 2, 3, 3));
        Assert.True(square.IntersectsLine(-5, 5, 15, 5));
        // Both of these segments stay outside the square without touching it.
        Assert.False(square.IntersectsLine(-5, 5, -1, 20));
        Assert.False(square.IntersectsLine(11, -1, 20, 5));
    }
}
