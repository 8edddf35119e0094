/*
 * Represents a polygon edge between two Fortune vectors, with a lazily cached length. Equality
 * ignores direction, so an edge equals its reverse. The XOR hash gives both orders the same value,
 * which keeps dictionary and set lookups consistent with Equals.
 */
using System;
using System.Diagnostics;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.Construction.Components;

[DebuggerDisplay("Length: {Length}")]
public class ThiessenPolygonEdge : IThiessenPolygonEdge
{
    private FortuneVector m_start;
    private FortuneVector m_end;
    private double m_length;

    public ThiessenPolygonEdge()
    {
        // NaN marks the length as not yet computed.
        InvalidateCachedLength();
    }

    public FortuneVector Start
    {
        get => m_start;
        set
        {
            m_start = value;
            InvalidateCachedLength();
        }
    }

    public FortuneVector End
    {
        get => m_end;
        set
        {
            m_end = value;
            InvalidateCachedLength();
        }
    }

    public override bool Equals(object obj)
    {
        if (!(obj is IThiessenPolygonEdge edge))
            return false;

        return (Start.Equals(edge.Start) && End.Equals(edge.End)) ||
               (Start.Equals(edge.End) && End.Equals(edge.Start));
    }

    public override int GetHashCode()
    {
        return Start.GetHashCode() ^ End.GetHashCode();
    }

    /// <summary>
    /// Unlike Equals, this is true only when both endpoints match in the same direction.
    /// </summary>
    public bool IsCoOriented(IThiessenPolygonEdge edge)
    {
        return edge.Start.Equals(Start) && edge.End.Equals(End);
    }

    /// <summary>
    /// The swap goes through the setters so that the cached length is reset.
    /// </summary>
    public void Reverse()
    {
        FortuneVector theStart = Start;
        Start = End;
        End = theStart;
    }

    public double Length
    {
        get
        {
            if (double.IsNaN(m_length))
            {
                m_length = CalculateLength();
            }

            return m_length;
        }
    }

    private void InvalidateCachedLength()
    {
        m_length = double.NaN;
    }

    private double CalculateLength()
    {
        // An edge with a missing endpoint has length zero.
        if (Start == null || End == null)
        {
            return 0;
        }

        return Math.Sqrt((Start.X - End.X) * (Start.X - End.X) + (Start.Y - End.Y) * (Start.Y - End.Y));
    }
}
