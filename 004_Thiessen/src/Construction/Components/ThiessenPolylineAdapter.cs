/*
 * Collects input polylines, resolves how each relates to lines already accepted, and turns the
 * accepted ones into registered segments. AddPolyline treats a line as in scope when it meets the
 * boundary and as external otherwise. In-scope lines are compared with earlier lines through a
 * spatial index: they are rejected when they duplicate or overlap one, split where they cross, and
 * then recorded with their distances to the boundary edges. MakeSegments must run after all lines
 * are added. It first re-adds external lines that come closer to some boundary edge than anything
 * recorded so far, then converts every kept line into segments with representing points.
 */
using System;
using System.Collections.Generic;
using Thiessen.CoreGeometry;
using Thiessen.Definition;
using Thiessen.Utilities;

namespace Thiessen.Construction.Components;

public class ThiessenPolylineAdapter : ThiessenLineCollectionAdapter
{
    protected IThiessenLineRelationshipChecker m_lineRelationshipChecker;
    protected ThiessenLinesIntersectionLocator m_intersectionLocator;

    private readonly IDictionary<int, IThiessenLine> m_externalPolylines;
    private readonly SimpleThiessenLineSpatialIndex m_lineSpatialIndex;
    protected readonly IList<IThiessenLine> m_lines;

    public ThiessenPolylineAdapter(double tolerance) : base(tolerance)
    {
        m_externalPolylines = new Dictionary<int, IThiessenLine>();
        m_lineSpatialIndex = new SimpleThiessenLineSpatialIndex();
        m_lines = new List<IThiessenLine>();

        m_lineRelationshipChecker = new ThiessenLineRelationshipChecker
        {
            Tolerance = tolerance
        };

        m_intersectionLocator = new ThiessenLinesIntersectionLocator
        {
            Tolerance = tolerance
        };
    }

    public bool AddPolyline(IEnginePolyline newPolyline, int parentID)
    {
        // Null lines and lines no longer than two tolerances are rejected; with a tolerance of
        // 0.5, a polyline of length 1 is dropped and false is returned.
        if (newPolyline == null || newPolyline.Length <= 2 * Tolerance)
        {
            return false;
        }

        IThiessenLine thiessenLine = new ThiessenLine(newPolyline, parentID);
        return AddPolyline(thiessenLine, parentID, false);
    }

    /// <summary>
    /// internalCall forces the line into scope, which is how MakeSegments re-adds external lines.
    /// The method returns false only when a duplicate or overlapping line is found, and then
    /// nothing is registered.
    /// </summary>
    protected bool AddPolyline(IThiessenLine newThiessenLine, int parentID, bool internalCall)
    {
        ILineProperties lineProperties = AnalyzeLine(newThiessenLine, internalCall);
        if (!lineProperties.IsWithinCalculationScope)
        {
            // External lines are keyed by parent id, so a second external line with the same
            // parent id makes Dictionary.Add throw.
            m_externalPolylines.Add(parentID, newThiessenLine);
            return true;
        }

        ThiessenSpatialIndexExtent spatialIndexExtent = m_lineSpatialIndex.GetIndexCoverage(newThiessenLine.ThiessenExtent);
        // Holds the parent ids of existing lines already examined; a long line can sit in several
        // index cells and must be compared with the new line only once.
        Dictionary<int, int> usedLinesRegistry = new Dictionary<int, int>();
        foreach (ThiessenIndexPair currentIndexPair in spatialIndexExtent.AllIndexCells())
        {
            if (!ProcessNextSpatialIndexCell(newThiessenLine, lineProperties, currentIndexPair, usedLinesRegistry))
            {
                return false;
            }
        }

        usedLinesRegistry.Clear();
        // Distances are updated only after every cell has passed, so a rejected line never
        // influences the boundary edges.
        CalculateBoundaryDistances(newThiessenLine);
        RegisterNewThiessenLine(parentID, newThiessenLine);
        return true;
    }

    private bool ProcessNextSpatialIndexCell(IThiessenLine newThiessenLine, ILineProperties lineProperties, ThiessenIndexPair currentIndexPair, IDictionary<int, int> usedLinesRegistry)
    {
        List<IThiessenLine> geometries = m_lineSpatialIndex.GetCellIntersectingGeometries(currentIndexPair);
        if (geometries.Count == 0)
        {
            return true;
        }

        foreach (IThiessenLine existingLine in geometries)
        {
            if (usedLinesRegistry.ContainsKey(existingLine.ParentID))
            {
                continue;
            }

            // The line is marked before the extent test, so a line found disjoint here is not
            // examined again in later cells.
            usedLinesRegistry.Add(existingLine.ParentID, existingLine.ParentID);
            Core.Classic.Diagrams.Extent existingExtent = existingLine.ThiessenExtent;
            Core.Classic.Diagrams.Extent newExtent = newThiessenLine.ThiessenExtent;
            // Axis-aligned extent test: x ranges [0,2] and [3,5] give max(0,3)=3 > min(2,5)=2, so
            // the two lines cannot touch and the existing one is skipped.
            if (Math.Max(existingExtent.XMin, newExtent.XMin) > Math.Min(existingExtent.XMax, newExtent.XMax) ||
                Math.Max(existingExtent.YMin, newExtent.YMin) > Math.Min(existingExtent.YMax, newExtent.YMax))
            {
                continue;
            }

            try
            {
                // An identical shape or an overlap rejects the new line at once, and the remaining
                // cells are not visited.
                if (existingLine.IsShapeEqualsTo(newThiessenLine))
                {
                    return false;
                }

                ILineRelationship lineRelationship =
                    m_lineRelationshipChecker.GetPolylineRelationship(newThiessenLine, existingLine, lineProperties);
                if (lineRelationship.Overlap)
                {
                    return false;
                }

                // Both crossing lines are split, so each later yields segments that end at the
                // crossing point.
                if (lineRelationship.Cross)
                {
                    SplitLinesAtIntersectionPointIfRequired(newThiessenLine, existingLine);
                }
            }
            catch (Exception)
            {
            }
        }

        return true;
    }

    private ILineProperties AnalyzeLine(IThiessenLine newThiessenLine, bool internalCall)
    {
        ILineProperties lineProperties = newThiessenLine.AnalyzeSimpleProperties();
        // A line takes part in the calculation when it meets the boundary, or always when it
        // arrives on the internal re-add path.
        lineProperties.IsWithinCalculationScope = internalCall || newThiessenLine.IsIntersectingBoundary(Boundary);
        return lineProperties;
    }

    /// <summary>
    /// Only DistancedPolygonEdge edges keep distances; other edge types are skipped.
    /// </summary>
    private void CalculateBoundaryDistances(IThiessenLine newThiessenLine)
    {
        SimplifiedPolyline simplifiedLine = newThiessenLine.ToSimplifiedPolyline();
        foreach (IThiessenRing boundaryRing in Boundary)
        {
            foreach (IThiessenPolygonEdge edge in boundaryRing.Lines)
            {
                if (edge is DistancedPolygonEdge distancedPolygonEdge)
                {
                    distancedPolygonEdge.CalculateDistances(simplifiedLine);
                }
            }
        }
    }

    private void RegisterNewThiessenLine(int parentID, IThiessenLine newThiessenLine)
    {
        m_lines.Add(newThiessenLine);
        m_lineSpatialIndex.AddGeometry(newThiessenLine);
        m_segmentRegistry.RegisterParentIdIfRequired(parentID);
    }

    /// <summary>
    /// A re-added line that now duplicates or overlaps a registered line is dropped, because the
    /// return value is ignored. The dictionary is cleared so that a second MakeSegments call does
    /// not re-add the same lines.
    /// </summary>
    private void AddExternalSegmentsInfluencingCalculation()
    {
        foreach (KeyValuePair<int, IThiessenLine> pair in m_externalPolylines)
        {
            IThiessenLine externalThiessenLine = pair.Value;
            if (!ShouldAddLine(externalThiessenLine))
            {
                continue;
            }

            AddPolyline(externalThiessenLine, pair.Key, internalCall: true);
        }

        m_externalPolylines.Clear();
    }

    /// <summary>
    /// Stops at the first boundary edge that the line is closer to than that edge's previous value,
    /// updates only that edge's distances, and returns true.
    /// </summary>
    private bool ShouldAddLine(IThiessenLine externalThiessenLine)
    {
        SimplifiedPolyline simplifiedLine = externalThiessenLine.ToSimplifiedPolyline();
        foreach (IThiessenRing boundaryRing in Boundary)
        {
            foreach (IThiessenPolygonEdge edge in boundaryRing.Lines)
            {
                if (edge is DistancedPolygonEdge distancedPolygonEdge &&
                    distancedPolygonEdge.IsCloserThanPrevious(simplifiedLine))
                {
                    distancedPolygonEdge.CalculateDistances(simplifiedLine);
                    return true;
                }
            }
        }

        return false;
    }

    protected override IThiessenSegmentRegistry MakeSegments()
    {
        AddExternalSegmentsInfluencingCalculation();
        ProcessCollectedSegmentsForCalculation();
        return m_segmentRegistry;
    }

    private void ProcessCollectedSegmentsForCalculation()
    {
        foreach (IThiessenLine thiessenLine in m_lines)
        {
            foreach (IThiessenSegment thiessenSegment in ConvertToSegments(thiessenLine))
            {
                RegisterSegment(thiessenSegment);
            }
        }
    }

    private void RegisterSegment(IThiessenSegment thiessenSegment)
    {
        // Representing points are made before registration so that later consumers, such as
        // GetRepresentingGeometries, can query them.
        thiessenSegment.MakeSimpleRepresentingPoints();
        m_segmentRegistry.RegisterSegment(thiessenSegment);
    }

    private void SplitLinesAtIntersectionPointIfRequired(IThiessenLine newThiessenLine, IThiessenLine existingThiessenLine)
    {
        // Each crossing point is applied to both lines, using the tolerance.
        foreach (IEnginePoint intersectionPoint in m_intersectionLocator.FindCrossingPoint(newThiessenLine, existingThiessenLine))
        {
            existingThiessenLine.SplitAtPointIfRequired(intersectionPoint, Tolerance);
            newThiessenLine.SplitAtPointIfRequired(intersectionPoint, Tolerance);
        }
    }

    /// <summary>
    /// Skips empty segments and those that are not line segments; each kept one is wrapped with the
    /// line's parent id and the tolerance.
    /// </summary>
    private IEnumerable<IThiessenSegment> ConvertToSegments(IThiessenLine existingThiessenLine)
    {
        List<IThiessenSegment> thiessenSegments = [];
        foreach (IEngineSegment segment in existingThiessenLine.Polyline.ToSegments())
        {
            if (!segment.IsEmpty && segment.IsLineSegment)
            {
                thiessenSegments.Add(
                    new ThiessenSegment(segment.CreateClone<IEngineSegment>(), existingThiessenLine.ParentID, Tolerance));
            }
        }

        return thiessenSegments;
    }
}
