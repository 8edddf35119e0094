/*
 * Snaps the vertices of polygons to nearby vertices within a tolerance. A vertex first snaps to
 * points already emitted for the same ring and then to vertices of polygons stored in an ArcGIS
 * feature class. SnapVertices reads the neighbours once per call, using the input's extent widened
 * by the tolerance, and then rebuilds each shell and hole from snapped coordinates. Rings left
 * with fewer than three coordinates are dropped, and a dropped shell drops its whole polygon
 * together with its holes.
 */
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using Evdania.Gis.Base;
using NetTopologySuite.Geometries;
using Coordinate = NetTopologySuite.Geometries.Coordinate;
using Envelope = ArcGIS.Core.Geometry.Envelope;
using Polygon = ArcGIS.Core.Geometry.Polygon;


namespace FogProModule.Tools
{
    internal class SnapTool
    {
        private readonly FeatureClass _originalFeatureClass;
        private readonly double _tolerance;
        private readonly double _squareTolerance;
        private readonly SpatialReference _spatialReference;

        public SnapTool(FeatureClass originalFeatureClass, double tolerance)
        {
            _originalFeatureClass = originalFeatureClass;
            _tolerance = tolerance;
            // The squared tolerance lets distance checks compare squared distances without taking
            // square roots; with tolerance 0.5, a point snaps only when dx²+dy² < 0.25.
            _squareTolerance = tolerance * tolerance;

            using (FeatureClassDefinition featureClassDefinition = _originalFeatureClass.GetDefinition())
            {
                _spatialReference = featureClassDefinition.GetSpatialReference();
            }
        }


        public MultiPolygon SnapVertices(MultiPolygon netTopoPolygon)
        {
            // Widening by the tolerance also finds neighbours just outside the input's box that
            // are still within snapping distance of an edge vertex.
            Envelope extent = GetExtent(netTopoPolygon).Expand(_tolerance, _tolerance, false);
            List<Polygon> neighborPolygons = GetNeighborPolygons(extent);

            List<NetTopologySuite.Geometries.Polygon> snappedPolygons = new List<NetTopologySuite.Geometries.Polygon>();
            foreach (NetTopologySuite.Geometries.Polygon polygon in netTopoPolygon)
            {
                LinearRing shell = polygon.Shell;
                var snappedPolygon = GetSnappedPolygon(shell.Coordinates, neighborPolygons);
                if (snappedPolygon.Length < 3)
                {
                    continue;
                }
                LinearRing createdShell = GeometryUtils.CreateLinearRing(snappedPolygon);

                var holes = polygon.Holes;
                var createdHoles = new List<LinearRing>();
                foreach (var hole in holes)
                {
                    Coordinate[] coordinates = GetSnappedPolygon(hole.Coordinates, neighborPolygons);
                    if (coordinates.Length < 3)
                    {
                        continue;
                    }
                    LinearRing createdHole = GeometryUtils.CreateLinearRing(coordinates);
                    createdHoles.Add(createdHole);
                }

                NetTopologySuite.Geometries.Polygon createdPolygon =
                    GeometryUtils.CreatePolygon(createdShell, createdHoles.ToArray());
                snappedPolygons.Add(createdPolygon);
            }

            return GeometryUtils.CreateMultiPolygon(snappedPolygons.ToArray());
        }


        private Envelope GetExtent(NetTopologySuite.Geometries.Geometry netTopoGeometry)
        {
            var envelope = netTopoGeometry.EnvelopeInternal;
            return EnvelopeBuilderEx.CreateEnvelope(envelope.MinX, envelope.MinY, envelope.MaxX, envelope.MaxY);
        }


        private List<Polygon> GetNeighborPolygons(Envelope extent)
        {
            SpatialQueryFilter queryFilter = new SpatialQueryFilter()
                                             {
                                                 FilterGeometry = extent,
                                                 SpatialRelationship = SpatialRelationship.Intersects,
                                             };
            List<Polygon> neighborPolygons = new List<Polygon>();
            // The second Search argument asks for a recycling cursor, so each shape is taken from
            // the current row before MoveNext is called again.
            using (RowCursor cursor = _originalFeatureClass.Search(queryFilter, true))
            {
                while (cursor.MoveNext())
                {
                    var polygon = (Polygon)((Feature)cursor.Current).GetShape();
                    neighborPolygons.Add(polygon);
                }

                return neighborPolygons;
            }
        }


        /// <summary>
        /// Builds the snapped ring one coordinate at a time. Each input point first tries the
        /// points already emitted for this ring, so vertices that come within tolerance of an
        /// earlier one collapse onto it. Otherwise it tries the neighbour vertices, and the
        /// original point is kept only if neither is close enough. A snapped point equal to the
        /// last emitted one is skipped to avoid consecutive duplicates.
        /// </summary>
        private Coordinate[] GetSnappedPolygon(Coordinate[] coords, List<Polygon> neighborPolygons)
        {
            List<Coordinate> snappedCoordinates = new List<Coordinate>();
            foreach (var coordinate in coords)
            {
                if (TrySnapOnPoints(coordinate, snappedCoordinates, out Coordinate snappedCoordinate))
                {
                    if (!snappedCoordinates.Any() || !snappedCoordinate.Equals2D(snappedCoordinates.Last()))
                    {
                        snappedCoordinates.Add(snappedCoordinate);
                    }

                    continue;
                }

                if (TrySnapOnPoints(coordinate, neighborPolygons, out Coordinate createdCoordinate))
                {
                    if (!snappedCoordinates.Any() || !createdCoordinate.Equals2D(snappedCoordinates.Last()))
                    {
                        snappedCoordinates.Add(createdCoordinate);
                    }
                }
                else
                {
                    snappedCoordinates.Add(coordinate);
                }
            }

            // For an input ring A,B,C,A with a positive tolerance, the closing A lies at distance
            // zero from the emitted A, so it snaps onto it and is appended as the closing point.
            // This check only adds a closing point when the ring's last point ended up elsewhere.
            if (snappedCoordinates.Any())
            {
                if (!snappedCoordinates.Last().Equals2D(snappedCoordinates.First()))
                {
                    snappedCoordinates.Add(snappedCoordinates.First());
                }
            }

            return snappedCoordinates.ToArray();
        }


        /// <summary>
        /// Returns the nearest coordinate that is strictly closer than the tolerance, and the
        /// strict comparison means ties keep the earlier point. With an empty list, or no point in
        /// range, it returns false and a null coordinate.
        /// </summary>
        private bool TrySnapOnPoints(Coordinate coordinate, List<Coordinate> coordinatesToSnapOn,
                                     out Coordinate snappedCoordinate)
        {
            double minSquareDistance = double.MaxValue;
            snappedCoordinate = null;
            foreach (var otherCoordinate in coordinatesToSnapOn)
            {
                var squareDistance = GetSquareDistance(coordinate, otherCoordinate);
                if (squareDistance < minSquareDistance && squareDistance < _squareTolerance)
                {
                    snappedCoordinate = otherCoordinate;
                    minSquareDistance = squareDistance;
                }
            }

            return snappedCoordinate != null;
        }


        /// <summary>
        /// Runs the same nearest-within-tolerance search over every vertex of every neighbour
        /// polygon. It creates a new X/Y coordinate for each vertex, so snapped points lose any Z
        /// value.
        /// </summary>
        private bool TrySnapOnPoints(Coordinate coordinate, List<Polygon> neighborPolygons,
                                     out Coordinate snappedCoordinate)
        {
            double minSquareDistance = double.MaxValue;
            snappedCoordinate = null;
            foreach (Polygon polygon in neighborPolygons)
            {
                foreach (MapPoint polygonPoint in polygon.Points)
                {
                    Coordinate nearbyPolygonCoordinate = new Coordinate(polygonPoint.X, polygonPoint.Y);
                    double squareDistance = GetSquareDistance(coordinate, nearbyPolygonCoordinate);
                    if (squareDistance < minSquareDistance && squareDistance < _squareTolerance)
                    {
                        snappedCoordinate = nearbyPolygonCoordinate;
                        minSquareDistance = squareDistance;
                    }
                }
            }

            return snappedCoordinate != null;
        }


        private double GetSquareDistance(Coordinate a, Coordinate b)
        {
            double deltaX = a.X - b.X;
            double deltaY = a.Y - b.Y;
            return deltaX * deltaX + deltaY * deltaY;
        }
    }
}
