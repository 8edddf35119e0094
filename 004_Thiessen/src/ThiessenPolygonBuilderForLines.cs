using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using NetTopologySuite.Triangulate;
using Thiessen.CommonCore.Components;
using Thiessen.Construction.Components;
using Thiessen.CoreGeometry;
using Thiessen.Definition;
using ThiessenGeometry;

namespace Thiessen
{
    /// <summary>
    /// Builds one polygon per line id: the part of the boundary nearer to that line than to any
    /// other. The lines go through the polyline adapter (short, duplicate and overlapping lines
    /// dropped, crossing lines split, lines outside kept only where they can own area), each kept
    /// segment is sampled at most two tolerances apart, starting one tolerance in from its ends, and
    /// the Voronoi cells of the samples are joined per id and clipped to the boundary, all with
    /// NetTopologySuite: the boundary and lines must be its adapters (namespace ThiessenGeometry),
    /// and <see cref="EngineGeometryFactory.Default"/> must be set.
    /// </summary>
    public class ThiessenPolygonBuilderForLines
    {
        private readonly IEnginePolygon m_boundary;
        private readonly List<InputLine> m_lines;
        private readonly ExtendedThiessenForLineConstructionOptions m_options = new ExtendedThiessenForLineConstructionOptions();

        public ThiessenPolygonBuilderForLines(IEnginePolygon boundary, List<InputLine> lines, ISimplifiedThiessenForLineConstructionOptions options)
        {
            m_boundary = boundary;
            m_lines = lines;
            m_options.AssignFrom(options);
            m_options.InitializeMissingItemsWithDefaults();
        }

        /// <summary>
        /// With no line kept, the whole boundary comes back as the one unassigned polygon.
        /// </summary>
        public IThiessenResultPolygonsCollection BuildPolygons()
        {
            if (m_boundary == null || m_boundary.IsEmpty)
            {
                throw new ArgumentException("The Thiessen boundary is missing or empty.");
            }

            double tolerance = EngineGeometryFactory.Default.ConvertFromMetersToGeometryUnits(m_options.Tolerance, m_boundary);
            if (!(tolerance > 0))
            {
                throw new ArgumentException("The Thiessen tolerance must be positive.");
            }

            IThiessenBoundary boundary = ThiessenBoundary.FromPolygon(m_boundary);
            IThiessenLineCollection lineCollection = CollectLines(boundary, tolerance);

            ThiessenResultPolygonsCollection result = new ThiessenResultPolygonsCollection();
            Dictionary<Coordinate, int> parentBySite = CollectSites(lineCollection, tolerance);
            List<int> parentIds = parentBySite.Values.Distinct().ToList();
            if (parentIds.Count == 0)
            {
                IThiessenResultPredefinedPolygonRawData rawData = (IThiessenResultPredefinedPolygonRawData)boundary.ToRawData();
                result.AddUnassignedPolygon(new ThiessenResultantPolygon(rawData.PolygonId)
                {
                    Shape = rawData.Polygon.CreateClone<IEnginePolygon>()
                });
                return result;
            }

            Geometry boundaryShape = GeoApiConversion.ToNts(m_boundary);
            Dictionary<int, List<Polygon>> cellsByParent = MakeCells(parentBySite, boundaryShape);
            AssemblePolygons(parentIds, cellsByParent, boundaryShape, result);
            return result;
        }

        private IThiessenLineCollection CollectLines(IThiessenBoundary boundary, double tolerance)
        {
            ThiessenLineCollection lineCollection = new ThiessenLineCollection(tolerance);
            lineCollection.SetBoundary(boundary);
            ThiessenPolylineAdapter adapter = new ThiessenPolylineAdapter(tolerance)
            {
                Boundary = boundary,
                LineCollection = lineCollection
            };
            foreach (InputLine line in m_lines)
            {
                adapter.AddPolyline(line.Polyline, line.Id);
            }

            adapter.FillCollection();
            return lineCollection;
        }

        /// <summary>
        /// Sample points of every segment with the parent each belongs to; a point met twice stays
        /// with the first parent.
        /// </summary>
        private static Dictionary<Coordinate, int> CollectSites(IThiessenLineCollection lineCollection, double tolerance)
        {
            Dictionary<Coordinate, int> parentBySite = new Dictionary<Coordinate, int>();
            foreach (IThiessenSegment segment in lineCollection.Segments)
            {
                foreach (IEnginePoint point in SampleSegment(segment, tolerance))
                {
                    parentBySite.TryAdd(new Coordinate(point.X, point.Y), segment.ParentID);
                }
            }

            return parentBySite;
        }

        private static IEnumerable<IEnginePoint> SampleSegment(IThiessenSegment segment, double tolerance)
        {
            IEnginePoint first = segment.QueryFirstRepresentingPoint();
            yield return first;
            if (!segment.RepresentedBySeveralPoints)
            {
                yield break;
            }

            double span = segment.GetLength() - 2 * tolerance;
            int pieces = Math.Max(1, (int)Math.Ceiling(span / (2 * tolerance)));
            for (int i = 1; i < pieces; i++)
            {
                yield return segment.Segment.GetPointAtAbsoluteDistance(tolerance + span * i / pieces);
            }

            yield return segment.QueryLastRepresentingPoint();
        }

        /// <summary>
        /// Voronoi cells of all sample points, grouped by parent, over an area well beyond the
        /// boundary so that clipping to the boundary leaves no gap.
        /// </summary>
        private static Dictionary<int, List<Polygon>> MakeCells(Dictionary<Coordinate, int> parentBySite, Geometry boundaryShape)
        {
            Envelope clip = new Envelope(boundaryShape.EnvelopeInternal);
            foreach (Coordinate site in parentBySite.Keys)
            {
                clip.ExpandToInclude(site);
            }

            clip.ExpandBy(Math.Max(clip.Width, clip.Height) + 1);

            Dictionary<int, List<Polygon>> cellsByParent = new Dictionary<int, List<Polygon>>();
            if (parentBySite.Count == 1)
            {
                cellsByParent[parentBySite.Values.Single()] = [(Polygon)boundaryShape.Factory.ToGeometry(clip)];
                return cellsByParent;
            }

            VoronoiDiagramBuilder voronoi = new VoronoiDiagramBuilder { ClipEnvelope = clip };
            voronoi.SetSites(parentBySite.Keys.ToList());
            foreach (Geometry cell in voronoi.GetDiagram(boundaryShape.Factory).Geometries)
            {
                int parentId = parentBySite[(Coordinate)cell.UserData];
                if (!cellsByParent.TryGetValue(parentId, out List<Polygon> cells))
                {
                    cellsByParent[parentId] = cells = [];
                }

                cells.Add((Polygon)cell);
            }

            return cellsByParent;
        }

        /// <summary>
        /// Works through the parents in batches of DiagramScale, one progress step and cancel check
        /// per batch.
        /// </summary>
        private void AssemblePolygons(List<int> parentIds, Dictionary<int, List<Polygon>> cellsByParent, Geometry boundaryShape, ThiessenResultPolygonsCollection result)
        {
            int batchSize = (int)Math.Ceiling(m_options.DiagramScale);
            int steps = (parentIds.Count + batchSize - 1) / batchSize;
            IThiessenProgressBar progressBar = m_options.AuxiliaryProgressBar;
            IUserCancelValidator cancelValidator = m_options.UserCancelValidator ?? progressBar;
            progressBar?.Initialize(string.Format(m_options.ProgressTemplateMessage, 1, steps), steps);
            for (int step = 0; step < steps; step++)
            {
                cancelValidator?.ValidateCanceled();
                progressBar?.Update(string.Format(m_options.ProgressTemplateMessage, step + 1, steps), steps);
                foreach (int parentId in parentIds.Skip(step * batchSize).Take(batchSize))
                {
                    result.Add(new ThiessenResultantPolygon(parentId) { Shape = JoinCells(cellsByParent[parentId], boundaryShape) });
                }

                progressBar?.Step();
            }

            progressBar?.CoverRest();
        }

        /// <summary>
        /// The cells of one parent tile its area edge to edge; a Voronoi cell may come out
        /// self-intersecting (sites placed symmetrically), so each is made valid first and the union
        /// and clip use the robust overlay.
        /// </summary>
        private static IEnginePolygon JoinCells(List<Polygon> cells, Geometry boundaryShape)
        {
            Geometry joined = OverlayNGRobust.Union(boundaryShape.Factory.BuildGeometry(cells.Select(GeometryFixer.Fix)));
            return new GeoApiPolygon(GeoApiConversion.ToMultiPolygon(OverlayNGRobust.Overlay(joined, boundaryShape, SpatialFunction.Intersection), boundaryShape.Factory));
        }
    }
}
