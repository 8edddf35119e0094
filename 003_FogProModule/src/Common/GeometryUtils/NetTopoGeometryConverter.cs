/*
 * Converts geometries between the ArcGIS Pro SDK and NetTopologySuite by walking segments and
 * coordinates directly. Going from Esri to NTS, it collects each segment's start point and
 * densifies curve segments into straight-line points through AddCurveToCoordinates. It then
 * appends the final end point for lines, or closes the list back to its first point for rings.
 * Polygon rings are sorted into shells and holes by orientation, and each hole is assigned to a
 * shell that contains it. The reverse direction rebuilds Esri polylines from coordinate lists and
 * builds polygons ring by ring, with outer rings clockwise and holes counterclockwise.
 */
using ArcGIS.Core.Geometry;
using Evdania.Gis.Base;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using NetTopologyGeometryUtils = Evdania.Gis.Base.GeometryUtils;

namespace FogProModule.Common.GeometryUtils
{
    /// <summary>
    /// Helper class to convert between NetTopologySuite and Esri geometries.
    /// </summary>
    internal class NetTopoGeometryConverter : BaseNetTopologyGeometryConverter
    {
        #region Public Methods

        public override Point GetNetTopoPointFromEsriPoint(MapPoint mapPoint)
        {
            // An empty Esri point maps to null rather than to an empty NTS point.
            if (mapPoint.IsEmpty)
            {
                return null;
            }
            return NetTopologyGeometryUtils.CreatePoint(mapPoint.X, mapPoint.Y);
        }

        /// <remarks>
        /// Supports multipart line string but processes only first part,
        /// </remarks>
        public override LineString GetNetTopoLineStringFromEsriPolyline(Polyline polyline)
        {
            if (polyline == null || polyline.IsEmpty)
            {
                return null;
            }
            // Covers a non-empty polyline without parts, giving an empty line string instead of
            // null.
            if (polyline.Parts.Count == 0)
            {
                return NetTopologyGeometryUtils.CreateLineString(Array.Empty<Coordinate>());
            }
            // Later parts are ignored, so a two-part polyline yields only the coordinates of its
            // first part.
            var segmentCollection = polyline.Parts[0];
            return NetTopologyGeometryUtils.CreateLineString(GetCoordinatesFromSegmentCollection(segmentCollection).ToArray());
        }

        public MultiLineString GetNetTopoMultiLineStringFromEsriPolyline(Polyline polyline)
        {
            if (polyline == null || polyline.IsEmpty)
            {
                return null;
            }

            List<LineString> linesStrings = new List<LineString>();
            foreach (var part in polyline.Parts)
            {
                var line = NetTopologyGeometryUtils.CreateLineString(GetCoordinatesFromSegmentCollection(part).ToArray());
                // Parts that produce no coordinates are left out, so the result may hold fewer
                // lines than the polyline has parts.
                if (!line.IsEmpty)
                {
                    linesStrings.Add(line);
                }
            }
            return DotSpatial.Base.GeomFactory.Instance.CreateMultiLineString(linesStrings.ToArray());
        }

        public override MultiPolygon GetNetTopoMultiPolygonFromEsriPolygon(ArcGIS.Core.Geometry.Polygon polygon)
        {
            if (polygon == null || polygon.IsEmpty)
            {
                return null;
            }
            var parts = polygon.Parts;
            List<NetTopologySuite.Geometries.Polygon> polygons = new List<NetTopologySuite.Geometries.Polygon>();
            List<LinearRing> innerParts = new List<LinearRing>();
            foreach (var segmentCollection in parts)
            {
                // GetLinearRingFromSegmentCollection returns null for fewer than three
                // coordinates, so a degenerate part is skipped.
                var linearRing = GetLinearRingFromSegmentCollection(segmentCollection);
                if (linearRing == null)
                {
                    continue;
                }
                // Rings that are not counterclockwise, which is the Esri orientation for outer
                // rings, become shells. Counterclockwise rings are held back as holes.
                if (!linearRing.IsCCW)
                {
                    var poly = NetTopologyGeometryUtils.CreatePolygon(linearRing);
                    polygons.Add(poly);
                }
                else
                {
                    innerParts.Add(linearRing);
                }
            }
            //cancel out if we have no outside ring
            if (polygons.Count < 1)
            {
                // A polygon made only of counterclockwise rings therefore converts to null, and
                // its holes are discarded.
                return null;
            }

            //loop all holes and find their places
            Dictionary<NetTopologySuite.Geometries.Polygon, List<LinearRing>> polyWithHoles = new Dictionary<NetTopologySuite.Geometries.Polygon, List<LinearRing>>();
            foreach (var hole in innerParts)
            {
                // Each hole goes to the first shell that contains it, and a hole outside every
                // shell is dropped. For example, with shells A and B and one hole inside B, only B
                // is rebuilt with a hole.
                var poly = polygons.FirstOrDefault(p => p.Contains(hole));
                if (poly != null)
                {
                    if (!polyWithHoles.ContainsKey(poly))
                    {
                        polyWithHoles[poly] = new List<LinearRing>();
                    }
                    polyWithHoles[poly].Add(hole);
                }
            }
            //create new polys with holes in them
            List<NetTopologySuite.Geometries.Polygon> polysWithHoles = new List<NetTopologySuite.Geometries.Polygon>();
            foreach (var poly in polygons)
            {
                if (polyWithHoles.ContainsKey(poly))
                {
                    // Shells with holes are rebuilt with those holes as interior rings. Shells
                    // without holes keep the polygon created above.
                    var polyNew = new NetTopologySuite.Geometries.Polygon((LinearRing)poly.ExteriorRing, polyWithHoles[poly].ToArray());
                    polysWithHoles.Add(polyNew);
                }
                else
                {
                    polysWithHoles.Add(poly);
                }
            }
            return NetTopologyGeometryUtils.CreateMultiPolygon(polysWithHoles.ToArray());
        }

        public static NetTopologySuite.Geometries.Envelope GetNetTopoEnvelopeFromEsriEnvelope(ArcGIS.Core.Geometry.Envelope envelope)
        {
            // The NTS Envelope constructor takes x1, x2, y1, y2, so the arguments run X min, X
            // max, then Y min, Y max.
            return new NetTopologySuite.Geometries.Envelope(envelope.XMin, envelope.XMax, envelope.YMin, envelope.YMax);
        }

        #endregion Public Methods

        #region Private Methods

        private static LinearRing GetLinearRingFromSegmentCollection(ReadOnlySegmentCollection segmentCollection)
        {
            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (var segment in segmentCollection)
            {
                // Only start points are taken per segment. The ring's closing point comes from
                // repeating the first coordinate below, not from the last segment's end point.
                coordinates.Add(new Coordinate(segment.StartPoint.X, segment.StartPoint.Y));
                if (segment.IsCurve)
                {
                    AddCurveToCoordinates(segment, coordinates);
                }
            }
            // Fewer than three points cannot form a ring, so null is returned and the caller skips
            // the part.
            if (coordinates.Count < 3)
            {
                return null;
            }
            //close the ring
            coordinates.Add(coordinates[0]);
            return NetTopologyGeometryUtils.CreateLinearRing(coordinates.ToArray());
        }

        private List<Coordinate> GetCoordinatesFromSegmentCollection(ReadOnlySegmentCollection segmentCollection)
        {
            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (var segment in segmentCollection)
            {
                // Consecutive segments share their joining point, so taking only each start point,
                // plus densified points for curves, avoids duplicates.
                coordinates.Add(new Coordinate(segment.StartPoint.X, segment.StartPoint.Y));
                if (segment.IsCurve)
                {
                    AddCurveToCoordinates(segment, coordinates);
                }
            }
            // The last end point completes the line. For example, segments A to B and B to C give
            // A, B, C.
            if (segmentCollection.Count > 0)
            {
                var endPoint = segmentCollection.Last().EndPoint;
                coordinates.Add(new Coordinate(endPoint.X, endPoint.Y));
            }
            return coordinates;
        }

        /// <summary>
        /// Densifies a curve segment with points at most one unit apart (at least two inner points).
        /// </summary>
        private static void AddCurveToCoordinates(Segment segment, List<Coordinate> coordinateList)
        {
            // The step is a third of the length, capped at one unit. For a curve of length 2.4 the
            // step is 0.8 and 2.4 / 0.8 rounds to 3, giving two inner points at 0.8 and 1.6. For
            // length 10 the step is 1 and nine inner points are added.
            double stepLength = Math.Min(segment.Length / 3d, 1d);
            // A zero-length curve adds no points.
            if (stepLength <= 0d)
            {
                return;
            }
            int pointCount = Convert.ToInt32(Math.Round(segment.Length / stepLength)) - 1;
            // Recomputing the step from the rounded count spreads the points evenly along the
            // whole curve. For example, length 3.6 gives 3 inner points 0.9 apart.
            double distanceStep = segment.Length / (pointCount + 1);
            for (int i = 0; i < pointCount; i++)
            {
                double distance = (i + 1) * distanceStep;
                // Distances are absolute lengths along the segment with no extension, so every
                // queried point lies on the curve.
                MapPoint point = GeometryEngine.Instance.QueryPoint(segment, SegmentExtensionType.NoExtension, distance, AsRatioOrLength.AsLength);
                coordinateList.Add(new Coordinate(point.X, point.Y));
            }
        }

        #endregion Private Methods

        #region Esri Conversion

        public override MapPoint GetEsriPointFromNetTopoPoint(Point point, SpatialReference spatialReference)
        {
            return ArcGIS.Core.Internal.Geometry.MapPointBuilder.CreateMapPoint(point.X, point.Y, spatialReference);
        }

        public override Polyline GetEsriPolylineFromNetTopoLineString(LineString lineString, SpatialReference spatialReference)
        {
            List<MapPoint> points = new List<MapPoint>();
            foreach (var coordinate in lineString.Coordinates)
            {
                // Each point gets the given spatial reference, and only X and Y of the coordinate
                // are used.
                var mapPoint = ArcGIS.Core.Internal.Geometry.MapPointBuilder.CreateMapPoint(coordinate.X, coordinate.Y, spatialReference);
                points.Add(mapPoint);
            }

            return PolylineBuilderEx.CreatePolyline(points);
        }

        public override Polyline GetEsriPolylineFromNetTopoMultiLineString(MultiLineString multiLineString, SpatialReference spatialReference)
        {
            List<Polyline> lines = new List<Polyline>();
            foreach (var lineString in multiLineString)
            {
                if (lineString is LineString line)
                {
                    lines.Add(GetEsriPolylineFromNetTopoLineString(line, spatialReference));
                }
            }

            // Each line string becomes its own polyline, and the list is merged into one multipart
            // polyline in the given spatial reference.
            return PolylineBuilderEx.CreatePolyline(lines, spatialReference);
        }

        public override ArcGIS.Core.Geometry.Polygon GetEsriPolygonFromNetTopoMultiPolygon(MultiPolygon multiPolygon, SpatialReference spatialReference)
        {
            List<ArcGIS.Core.Geometry.Polygon> polygonParts = new List<ArcGIS.Core.Geometry.Polygon>();
            foreach (var geometry in multiPolygon)
            {
                if (geometry is NetTopologySuite.Geometries.Polygon polygon)
                {
                    // Exterior rings are requested clockwise and holes counterclockwise, matching
                    // the Esri orientation for outer rings and holes.
                    polygonParts.Add(GetRingFromNetTopoLineString(polygon.ExteriorRing, true));
                    foreach (LineString hole in polygon.InteriorRings)
                    {
                        polygonParts.Add(GetRingFromNetTopoLineString(hole, false));
                    }
                }
            }
            return PolygonBuilderEx.CreatePolygon(polygonParts, spatialReference);
        }

        private static ArcGIS.Core.Geometry.Polygon GetRingFromNetTopoLineString(LineString lineString, bool clockwise)
        {
            LinearRing ring = null;
            if (lineString is LinearRing linearRing)
            {
                ring = linearRing;
            }
            else
            {
                ring = NetTopologyGeometryUtils.CreateLinearRing(lineString.Coordinates);
            }
            var isCounterClockwise = ring.IsCCW;
            // Reversal is needed when the ring runs opposite to the requested direction: a
            // counterclockwise ring asked to be clockwise, or a clockwise ring asked to be
            // counterclockwise.
            bool reverse = isCounterClockwise == clockwise;
            List<Segment> segments = new List<Segment>();
            List<ArcGIS.Core.Geometry.Coordinate2D> points = new List<ArcGIS.Core.Geometry.Coordinate2D>();
            for (int i = 0; i < lineString.NumPoints; i++)
            {
                var coordinate = lineString.GetCoordinateN(i);
                points.Add(new ArcGIS.Core.Geometry.Coordinate2D(coordinate.X, coordinate.Y));
            }
            if (reverse)
            {
                points.Reverse();
            }
            // A closed ring repeats its first point at the end, so n points give n minus one
            // segments that close the ring. For example, the five points of a square give its four
            // sides.
            for (int i = 0; i < points.Count - 1; i++)
            {
                var lineSegment = LineBuilderEx.CreateLineSegment(points[i], points[i + 1]);
                segments.Add(lineSegment);
            }
            return PolygonBuilderEx.CreatePolygon(segments);
        }
        #endregion Esri Conversion
    }
}
