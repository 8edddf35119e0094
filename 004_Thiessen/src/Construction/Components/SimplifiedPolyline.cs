using System;
using System.Collections.Generic;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Construction.Components;

/// <summary>
/// Vertices of a polyline as plain vectors, enough to measure distances without the engine.
/// </summary>
public class SimplifiedPolyline
{
    public SimplifiedPolyline(IList<FortuneVector> vertices)
    {
        Vertices = vertices;
    }

    public IList<FortuneVector> Vertices { get; }

    /// <summary>
    /// Shortest distance from the point to any piece between consecutive vertices; a single vertex
    /// is measured as a point.
    /// </summary>
    public double GetDistanceToPoint(FortuneVector point)
    {
        double best = double.PositiveInfinity;
        if (Vertices.Count == 1)
        {
            return Math.Sqrt(SquaredDistance(point, Vertices[0].X, Vertices[0].Y));
        }

        for (int i = 1; i < Vertices.Count; i++)
        {
            best = Math.Min(best, SquaredDistanceToPiece(point, Vertices[i - 1], Vertices[i]));
        }

        return Math.Sqrt(best);
    }

    private static double SquaredDistanceToPiece(FortuneVector point, FortuneVector from, FortuneVector to)
    {
        double dx = to.X - from.X;
        double dy = to.Y - from.Y;
        double lengthSquared = dx * dx + dy * dy;
        double t = lengthSquared == 0 ? 0 : ((point.X - from.X) * dx + (point.Y - from.Y) * dy) / lengthSquared;
        t = Math.Max(0, Math.Min(1, t));
        return SquaredDistance(point, from.X + t * dx, from.Y + t * dy);
    }

    private static double SquaredDistance(FortuneVector point, double x, double y)
    {
        return (point.X - x) * (point.X - x) + (point.Y - y) * (point.Y - y);
    }
}
