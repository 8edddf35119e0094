// Stands in for the geometry builders of the ArcGIS Pro SDK (MapPointBuilderEx, EnvelopeBuilderEx, PolylineBuilderEx, PolygonBuilderEx, MultipointBuilderEx, LineBuilderEx).
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    public static class MapPointBuilderEx
    {
        public static MapPoint CreateMapPoint(SpatialReference spatialReference = null) => new MapPoint(spatialReference);

        public static MapPoint CreateMapPoint(double x, double y, SpatialReference spatialReference = null)
            => new MapPoint(x, y, spatialReference);
    }

    public static class EnvelopeBuilderEx
    {
        public static Envelope CreateEnvelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference = null)
            => new Envelope(xMin, yMin, xMax, yMax, spatialReference);
    }

    public static class LineBuilderEx
    {
        public static LineSegment CreateLineSegment(Coordinate2D startPoint, Coordinate2D endPoint, SpatialReference spatialReference = null)
            => new LineSegment(new MapPoint(startPoint.X, startPoint.Y, spatialReference), new MapPoint(endPoint.X, endPoint.Y, spatialReference), spatialReference);
    }

    /// <summary>Builds polylines; each part is a path of vertices.</summary>
    public sealed class PolylineBuilderEx
    {
        /// <summary>
        /// No member fills this list, so ToGeometry here always gives an empty polyline; the SDK's
        /// PolylineBuilderEx has methods such as AddPart that add paths before ToGeometry.
        /// </summary>
        private readonly List<Coordinate[]> _parts = new List<Coordinate[]>();

        public PolylineBuilderEx(SpatialReference spatialReference = null)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public void SetEmpty() => _parts.Clear();

        public Polyline ToGeometry() => new Polyline(_parts, SpatialReference);

        public static Polyline CreatePolyline(IEnumerable<MapPoint> points, SpatialReference spatialReference = null)
        {
            var list = points.ToList();
            var sr = spatialReference ?? list.FirstOrDefault()?.SpatialReference;
            return new Polyline(new[] { list.Select(p => p.ToCoordinate()).ToArray() }, sr);
        }

        /// <summary>Joins the parts of all polylines into one polyline.</summary>
        public static Polyline CreatePolyline(IEnumerable<Polyline> polylines, SpatialReference spatialReference = null)
        {
            var list = polylines.ToList();
            var sr = spatialReference ?? list.FirstOrDefault()?.SpatialReference;
            return new Polyline(list.SelectMany(p => p.Rings), sr);
        }
    }

    /// <summary>Builds polygons; each part is a ring (clockwise = outer ring, counter-clockwise = hole).</summary>
    public sealed class PolygonBuilderEx
    {
        /// <summary>
        /// No member fills this list, so ToGeometry here always gives an empty polygon; the SDK's
        /// PolygonBuilderEx can add rings with AddPart first.
        /// </summary>
        private readonly List<Coordinate[]> _parts = new List<Coordinate[]>();

        public PolygonBuilderEx(SpatialReference spatialReference = null)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public void SetEmpty() => _parts.Clear();

        public Polygon ToGeometry() => new Polygon(_parts, SpatialReference);

        /// <summary>Joins the rings of all polygons into one polygon.</summary>
        public static Polygon CreatePolygon(IEnumerable<Polygon> polygons, SpatialReference spatialReference = null)
        {
            var list = polygons.ToList();
            var sr = spatialReference ?? list.FirstOrDefault()?.SpatialReference;
            return new Polygon(list.SelectMany(p => p.Rings), sr);
        }

        /// <summary>Makes one ring from consecutive segments.</summary>
        public static Polygon CreatePolygon(IEnumerable<Segment> segments, SpatialReference spatialReference = null)
        {
            var list = segments.ToList();
            var sr = spatialReference ?? list.FirstOrDefault()?.SpatialReference;
            if (list.Count == 0)
            {
                return new Polygon(new Coordinate[0][], sr);
            }
            var ring = list.Select(s => s.StartPoint.ToCoordinate()).ToList();
            ring.Add(list[list.Count - 1].EndPoint.ToCoordinate());
            return new Polygon(new[] { ring.ToArray() }, sr);
        }
    }

    public sealed class MultipointBuilderEx
    {
        /// <summary>
        /// No member fills this list, so ToGeometry here always gives an empty multipoint; the
        /// SDK's MultipointBuilderEx adds points with AddPoint first.
        /// </summary>
        private readonly List<Coordinate> _points = new List<Coordinate>();

        public MultipointBuilderEx(SpatialReference spatialReference = null)
        {
            SpatialReference = spatialReference;
        }

        public SpatialReference SpatialReference { get; }

        public void SetEmpty() => _points.Clear();

        public Multipoint ToGeometry() => new Multipoint(_points, SpatialReference);
    }
}
