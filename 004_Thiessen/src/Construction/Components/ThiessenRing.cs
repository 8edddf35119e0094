/*
 * Models a closed ring of polygon edges with a position lookup and a bounding box, used to find
 * the edges two rings share and to merge a neighbouring ring into this one. m_edges keeps edge
 * order and m_edgesRegistry maps each edge to its position; the two must agree, so inserts and
 * deletes are followed by RecalculatePositions. Because edge equality ignores direction, a shared
 * edge is found even when the neighbour stores it reversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thiessen.Core.Classic.Fortune;
using Thiessen.Utilities;

namespace Thiessen.Construction.Components;

public class ThiessenRing : IThiessenRing
{
    private readonly List<IThiessenPolygonEdge> m_edges = [];
    private readonly Dictionary<IThiessenPolygonEdge, int> m_edgesRegistry = [];
    private FortuneVector m_centralPoint;
    /// <summary>
    /// The extremes start inverted, so an empty ring has max below min, and Width, Height, the
    /// centroid and IntersectsLine treat that as no extent.
    /// </summary>
    private double m_xMax = double.MinValue;
    private double m_xMin = double.MaxValue;
    private double m_yMax = double.MinValue;
    private double m_yMin = double.MaxValue;

    public IEnumerable<IThiessenPolygonEdge> Lines => m_edges;

    public int LinesCount => m_edges.Count;

    public IThiessenPolygonEdge this[int index] => m_edges[index];

    /// <summary>
    /// Duplicate edges, in either direction, are ignored.
    /// </summary>
    public void AddEdge(IThiessenPolygonEdge line)
    {
        if (m_edgesRegistry.ContainsKey(line))
        {
            return;
        }

        m_edgesRegistry.Add(line, m_edges.Count);
        m_edges.Add(line);
        AddEdgeToExtent(line);
    }

    /// <summary>
    /// Only the inserted edge's registry entry is written; edges after it keep stale positions
    /// until RecalculatePositions runs.
    /// </summary>
    public void InsertEdge(int position, IThiessenPolygonEdge line)
    {
        if (m_edgesRegistry.ContainsKey(line))
        {
            return;
        }

        m_edges.Insert(position, line);
        m_edgesRegistry.Add(line, position);
        AddEdgeToExtent(line);
    }

    /// <summary>
    /// The bounding box is not shrunk here; it only grows as edges are added.
    /// </summary>
    private void DeleteEdgeAt(int position)
    {
        IThiessenPolygonEdge edge = m_edges[position];
        m_edges.RemoveAt(position);
        m_edgesRegistry.Remove(edge);
    }

    private void RecalculatePositions(int startPosition)
    {
        for (int i = startPosition; i < m_edges.Count; i++)
        {
            m_edgesRegistry[m_edges[i]] = i;
        }
    }

    private void AddEdgeToExtent(IThiessenPolygonEdge line)
    {
        m_xMax = Math.Max(m_xMax, Math.Max(line.Start.X, line.End.X));
        m_yMax = Math.Max(m_yMax, Math.Max(line.Start.Y, line.End.Y));
        m_xMin = Math.Min(m_xMin, Math.Min(line.Start.X, line.End.X));
        m_yMin = Math.Min(m_yMin, Math.Min(line.Start.Y, line.End.Y));
        m_centralPoint = null;
    }

    public double Width => m_xMax >= m_xMin ? m_xMax - m_xMin : 0;

    public double Height => m_yMax >= m_yMin ? m_yMax - m_yMin : 0;

    /// <summary>
    /// Returns the centre of the bounding box, not an area centroid; an empty ring gives (0,0).
    /// </summary>
    public void GetCentroidCoordinates(out double x, out double y)
    {
        x = m_xMax >= m_xMin ? (m_xMax + m_xMin) / 2 : 0;
        y = m_yMax >= m_yMin ? (m_yMax + m_yMin) / 2 : 0;
    }

    public FortuneVector Centroid
    {
        get
        {
            if (m_centralPoint == null)
            {
                GetCentroidCoordinates(out double x, out double y);
                m_centralPoint = new FortuneVector(x, y);
            }

            return m_centralPoint;
        }
    }

    public int GetEdgeIndex(IThiessenPolygonEdge edge)
    {
        return m_edgesRegistry[edge];
    }

    public IThiessenPolygonEdge GetEdgeCyclic(int index)
    {
        return m_edges[UnwrapCyclicIndex(index)];
    }

    /// <summary>
    /// Handles one wrap only: with 5 edges, -1 maps to 4 and 5 maps to 0, so valid inputs run from
    /// -Count to 2*Count-1.
    /// </summary>
    public int UnwrapCyclicIndex(int index)
    {
        if (index < m_edges.Count && index >= 0)
        {
            return index;
        }

        return index < 0 ? index + m_edges.Count : index - m_edges.Count;
    }

    /// <summary>
    /// Walks the other ring in order and groups consecutive edges also found in this ring into
    /// runs, recording each edge's index in both rings. Example: if the other ring's edges 0, 1 and
    /// 4 are shared, the loop produces runs [0,1] and [4].
    /// </summary>
    public IList<IList<IIntersectionPolygonEdge>> Intersection(IThiessenRing polygon)
    {
        IList<IList<IIntersectionPolygonEdge>> subedges = new List<IList<IIntersectionPolygonEdge>>();
        IList<IIntersectionPolygonEdge> current = null;
        for (int i = 0; i < polygon.LinesCount; i++)
        {
            IThiessenPolygonEdge edge = polygon[i];
            if (m_edgesRegistry.ContainsKey(edge))
            {
                if (current == null)
                {
                    current = new List<IIntersectionPolygonEdge>();
                }

                IIntersectionPolygonEdge currentEdge = new IntersectionPolygonEdge(edge)
                {
                    FirstPolygonIndex = GetEdgeIndex(edge),
                    SecondPolygonIndex = i
                };
                current.Add(currentEdge);
            }
            else if (current != null)
            {
                subedges.Add(current);
                current = null;
            }
        }

        // A run still open at the end may continue the first run across index zero. When it is
        // adjacent to the first run in both rings and directly precedes it in the other ring, it
        // is prepended to the first run instead of being kept separate.
        if (current != null)
        {
            if (subedges.Count == 0)
            {
                subedges.Add(current);
            }
            else
            {
                IIntersectionPolygonEdge first = subedges[0][0];
                IIntersectionPolygonEdge last = current[current.Count - 1];
                bool adjacentInThisRing =
                    UnwrapCyclicIndex(last.FirstPolygonIndex + 1) == first.FirstPolygonIndex ||
                    UnwrapCyclicIndex(first.FirstPolygonIndex + 1) == last.FirstPolygonIndex;
                bool adjacentInOtherRing =
                    polygon.UnwrapCyclicIndex(last.SecondPolygonIndex + 1) == first.SecondPolygonIndex ||
                    polygon.UnwrapCyclicIndex(first.SecondPolygonIndex + 1) == last.SecondPolygonIndex;

                if (adjacentInThisRing && adjacentInOtherRing)
                {
                    if (polygon.UnwrapCyclicIndex(last.SecondPolygonIndex + 1) == first.SecondPolygonIndex)
                    {
                        // Inserting from the end of current at position 0 keeps current's order:
                        // [a,b] in front of [c] becomes [a,b,c].
                        for (int i = 0; i < current.Count; i++)
                        {
                            subedges[0].Insert(0, current[^(1 + i)]);
                        }
                    }
                }
                else
                {
                    subedges.Add(current);
                }
            }
        }

        return subedges;
    }

    /// <summary>
    /// Expects one run from Intersection. The other ring's edges outside the run are inserted where
    /// the run starts, then the run's edges are deleted unless they were re-inserted. Example: two
    /// squares sharing one edge give diff 3, leaving 4 + 3 - 1 = 6 edges.
    /// </summary>
    public void UnionByIntersection(IThiessenRing polygon, IList<IIntersectionPolygonEdge> intersectionEdges)
    {
        if (intersectionEdges.Count == 0)
        {
            return;
        }

        // The first shared edge sets the traversal. With opposite directions, the other ring is
        // walked forward from after the run. Otherwise it is walked backward from before the run,
        // and each edge is reversed to follow this ring's direction.
        bool isCoOriented = this[intersectionEdges[0].FirstPolygonIndex]
            .IsCoOriented(polygon[intersectionEdges[0].SecondPolygonIndex]);
        int firstIndex = intersectionEdges.Min(e => e.FirstPolygonIndex);

        HashSet<IThiessenPolygonEdge> expectedEdges = new HashSet<IThiessenPolygonEdge>();
        HashSet<IThiessenPolygonEdge> edgesInserted = new HashSet<IThiessenPolygonEdge>();
        for (int i = 0; i < intersectionEdges.Count; i++)
        {
            expectedEdges.Add(GetEdgeCyclic(firstIndex + i));
        }

        int diff = polygon.LinesCount - intersectionEdges.Count;
        if (diff > 0)
        {
            int insertPosition = intersectionEdges[0].FirstPolygonIndex;
            for (int i = 0; i < diff; i++)
            {
                IThiessenPolygonEdge edge;
                if (!isCoOriented)
                {
                    int secondIndex = intersectionEdges[^1].SecondPolygonIndex + 1 + i;
                    secondIndex = polygon.UnwrapCyclicIndex(secondIndex);
                    edge = polygon[secondIndex];
                }
                else
                {
                    int secondIndex = intersectionEdges[0].SecondPolygonIndex - 1 - i;
                    secondIndex = polygon.UnwrapCyclicIndex(secondIndex);
                    edge = polygon[secondIndex];
                    // This reverses the edge object itself, so the other ring sees it reversed
                    // too; the symmetric hash keeps its registry entries valid.
                    edge.Reverse();
                }

                edgesInserted.Add(edge);
                // Edges already present count as inserted but are not added twice.
                if (!m_edgesRegistry.ContainsKey(edge))
                {
                    InsertEdge(insertPosition, edge);
                    insertPosition++;
                }
            }

            // Indexes from the start of the inserted block onward are refreshed; earlier entries
            // are unchanged by the inserts.
            RecalculatePositions(intersectionEdges[0].FirstPolygonIndex);
        }

        List<int> edgesToDelete = expectedEdges.Where(edge => !edgesInserted.Contains(edge))
            .Select(edge => m_edgesRegistry[edge]).ToList();
        if (edgesToDelete.Count <= 0)
        {
            return;
        }

        // Deleting from the highest index down keeps the lower indexes still to be deleted valid.
        edgesToDelete.Sort();
        for (int i = edgesToDelete.Count - 1; i >= 0; i--)
        {
            DeleteEdgeAt(edgesToDelete[i]);
        }

        RecalculatePositions(Math.Max(0, edgesToDelete[0] - 1));
    }

    /// <summary>
    /// Rejects early when both segment ends lie beyond the same side of a non-empty bounding box,
    /// and accepts when either end lies inside the ring. Otherwise an edge counts only when both
    /// separation tests pass: the edge endpoints against the segment's line, and the segment
    /// endpoints against the edge's line.
    /// </summary>
    public bool IntersectsLine(double x1, double y1, double x2, double y2)
    {
        if (m_xMax >= m_xMin &&
            (x1 > m_xMax && x2 > m_xMax || x1 < m_xMin && x2 < m_xMin ||
             y1 > m_yMax && y2 > m_yMax || y1 < m_yMin && y2 < m_yMin))
        {
            return false;
        }

        if (ContainsPoint(x1, y1) || ContainsPoint(x2, y2))
        {
            return true;
        }

        GeometryLine firstLine = new GeometryLine(x1, y1, x2, y2);
        GeometryLine secondLine = new GeometryLine();
        for (int i = 0; i < m_edges.Count; i++)
        {
            IThiessenPolygonEdge edge = m_edges[i];
            if (!firstLine.SeparatesTwoPoints(edge.Start.X, edge.Start.Y, edge.End.X, edge.End.Y))
            {
                continue;
            }

            secondLine.Initialize(edge.Start.X, edge.Start.Y, edge.End.X, edge.End.Y);
            if (secondLine.SeparatesTwoPoints(x1, y1, x2, y2))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Even-odd ray casting: each edge that straddles y and crosses to the right of x flips the
    /// result.
    /// </summary>
    private bool ContainsPoint(double x, double y)
    {
        bool inside = false;
        for (int i = 0; i < m_edges.Count; i++)
        {
            // ReSharper disable once InlineTemporaryVariable
            IThiessenPolygonEdge edge = m_edges[i];
            // When y lands exactly on an edge endpoint, it is nudged by PRECISION towards that
            // edge's other end so a vertex is not counted twice; the shifted y is kept for the
            // later edges. A horizontal edge at y gets no shift and fails the straddle test, so
            // the division never sees zero.
            if (y == edge.End.Y)
            {
                y += Math.Sign(edge.Start.Y - edge.End.Y) * FortuneComputation.PRECISION;
            }
            else if (y == edge.Start.Y)
            {
                y += Math.Sign(edge.End.Y - edge.Start.Y) * FortuneComputation.PRECISION;
            }

            if ((edge.Start.Y > y) != (edge.End.Y > y) &&
                x < (edge.End.X - edge.Start.X) * (y - edge.Start.Y) / (edge.End.Y - edge.Start.Y) + edge.Start.X)
            {
                inside = !inside;
            }
        }

        return inside;
    }
}
