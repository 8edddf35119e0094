using System.Collections;
using System.Collections.Generic;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.Core.Classic.Fortune;
using Thiessen.CoreGeometry;

namespace Thiessen.Construction.Components;

/// <summary>
/// Rings bounding a calculation. Built from a polygon, every ring edge tracks its distances to the
/// lines, and the polygon clips segments. A boundary with no rings is empty.
/// </summary>
public class ThiessenBoundary : IThiessenBoundary, IThiessenBoundaryImpl
{
    /// <summary>
    /// Id of the raw data standing for the whole boundary, which belongs to no line.
    /// </summary>
    public const int UnassignedPolygonId = -1;

    private readonly List<IThiessenRing> m_rings = [];

    public static IThiessenBoundary FromPolygon(IEnginePolygon polygon)
    {
        ThiessenBoundary boundary = new ThiessenBoundary { BoundaryAsPolygon = polygon };
        foreach (IEngineRing exteriorRing in polygon.GetExteriorRings())
        {
            boundary.Add(CreateRing(exteriorRing));
            foreach (IEngineRing interiorRing in polygon.GetInteriorRings(exteriorRing))
            {
                boundary.Add(CreateRing(interiorRing));
            }
        }

        return boundary;
    }

    private static IThiessenRing CreateRing(IEngineRing engineRing)
    {
        ThiessenRing ring = new ThiessenRing();
        foreach (IEngineSegment segment in engineRing.ToSegments())
        {
            ring.AddEdge(new DistancedPolygonEdge
            {
                Start = new FortuneVector(segment.FromPoint.X, segment.FromPoint.Y),
                End = new FortuneVector(segment.ToPoint.X, segment.ToPoint.Y)
            });
        }

        return ring;
    }

    public void Add(IThiessenRing ring)
    {
        m_rings.Add(ring);
    }

    public int RingCount => m_rings.Count;

    public IThiessenRing this[int i] => m_rings[i];

    public bool IsEmpty => m_rings.Count == 0;

    /// <summary>
    /// Null for a polygon-less boundary.
    /// </summary>
    public IEnginePolygon BoundaryAsPolygon { get; private set; }

    /// <summary>
    /// Bounding box of all ring edges; null while there are none.
    /// </summary>
    public Extent CalculateExtent()
    {
        Extent extent = null;
        foreach (IThiessenRing ring in m_rings)
        {
            foreach (IThiessenPolygonEdge edge in ring.Lines)
            {
                foreach (FortuneVector vertex in new[] { edge.Start, edge.End })
                {
                    if (extent == null)
                    {
                        extent = new Extent { XMin = vertex.X, XMax = vertex.X, YMin = vertex.Y, YMax = vertex.Y };
                        continue;
                    }

                    extent.XMin = System.Math.Min(extent.XMin, vertex.X);
                    extent.XMax = System.Math.Max(extent.XMax, vertex.X);
                    extent.YMin = System.Math.Min(extent.YMin, vertex.Y);
                    extent.YMax = System.Math.Max(extent.YMax, vertex.Y);
                }
            }
        }

        return extent;
    }

    /// <summary>
    /// The whole boundary as one predefined polygon under <see cref="UnassignedPolygonId"/>.
    /// </summary>
    public IThiessenResultPolygonRawData ToRawData()
    {
        return new ThiessenResultPredefinedPolygonRawData
        {
            PolygonId = UnassignedPolygonId,
            Polygon = BoundaryAsPolygon
        };
    }

    public IEnumerable<IEngineSegment> Intersect(IThiessenSegment newSegment)
    {
        return BoundaryAsPolygon?.Intersect(newSegment.Segment);
    }

    public IEnumerator<IThiessenRing> GetEnumerator()
    {
        return m_rings.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
