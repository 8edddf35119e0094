using System.Collections.Generic;
using Thiessen.Core.Classic.Diagrams;

namespace Thiessen.Utilities;

/// <summary>
/// Uniform grid of lines by the cells their extents cover. The grid origin is the centre of the
/// first extent seen, so every cell index is relative to it.
/// </summary>
public class SimpleThiessenLineSpatialIndex
{
    private readonly Dictionary<ThiessenIndexPair, List<IThiessenLine>> m_linesByCell = [];
    private readonly double m_edgeLength;
    private double m_startX = double.NaN;
    private double m_startY = double.NaN;

    public SimpleThiessenLineSpatialIndex() : this(100.0)
    {
    }

    public SimpleThiessenLineSpatialIndex(double edgeLength)
    {
        m_edgeLength = edgeLength;
    }

    public ThiessenSpatialIndexExtent GetIndexCoverage(Extent extent)
    {
        if (double.IsNaN(m_startX))
        {
            m_startX = (extent.XMin + extent.XMax) / 2;
            m_startY = (extent.YMin + extent.YMax) / 2;
        }

        return new ThiessenSpatialIndexExtent
        {
            From = new ThiessenIndexPair((extent.XMin - m_startX) / m_edgeLength, (extent.YMin - m_startY) / m_edgeLength),
            To = new ThiessenIndexPair((extent.XMax - m_startX) / m_edgeLength, (extent.YMax - m_startY) / m_edgeLength)
        };
    }

    /// <summary>
    /// An empty cell yields a fresh empty list.
    /// </summary>
    public List<IThiessenLine> GetCellIntersectingGeometries(ThiessenIndexPair indexCell)
    {
        return m_linesByCell.TryGetValue(indexCell, out List<IThiessenLine> lines) ? lines : [];
    }

    public void AddGeometry(IThiessenLine line)
    {
        foreach (ThiessenIndexPair cell in GetIndexCoverage(line.ThiessenExtent).AllIndexCells())
        {
            if (!m_linesByCell.TryGetValue(cell, out List<IThiessenLine> lines))
            {
                m_linesByCell[cell] = lines = [];
            }

            lines.Add(line);
        }
    }
}
