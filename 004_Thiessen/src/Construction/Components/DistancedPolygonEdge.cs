using System;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Construction.Components;

/// <summary>
/// Boundary edge that remembers, for a few sample points along it, the shortest distance to any
/// line measured so far. A line closer at some sample point may own part of the area near this
/// edge.
/// </summary>
public class DistancedPolygonEdge : ThiessenPolygonEdge
{
    private const int SampleIntervals = 4;
    private FortuneVector[] m_samples;
    private double[] m_distances;

    public void CalculateDistances(IThiessenSegment segment)
    {
        Update(segment.GetDistanceToPoint);
    }

    public void CalculateDistances(SimplifiedPolyline polyline)
    {
        Update(polyline.GetDistanceToPoint);
    }

    public bool IsCloserThanPrevious(SimplifiedPolyline polyline)
    {
        EnsureSamples();
        for (int i = 0; i < m_samples.Length; i++)
        {
            if (polyline.GetDistanceToPoint(m_samples[i]) < m_distances[i])
            {
                return true;
            }
        }

        return false;
    }

    private void Update(Func<FortuneVector, double> distanceTo)
    {
        EnsureSamples();
        for (int i = 0; i < m_samples.Length; i++)
        {
            m_distances[i] = Math.Min(m_distances[i], distanceTo(m_samples[i]));
        }
    }

    private void EnsureSamples()
    {
        if (m_samples != null)
        {
            return;
        }

        m_samples = new FortuneVector[SampleIntervals + 1];
        m_distances = new double[SampleIntervals + 1];
        for (int i = 0; i <= SampleIntervals; i++)
        {
            double t = (double)i / SampleIntervals;
            m_samples[i] = new FortuneVector(Start.X + t * (End.X - Start.X), Start.Y + t * (End.Y - Start.Y));
            m_distances[i] = double.PositiveInfinity;
        }
    }
}
