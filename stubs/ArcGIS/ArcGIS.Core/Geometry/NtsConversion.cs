// Stands in for the host's internal shape conversion: turns NetTopologySuite results back into ArcGIS.Core.Geometry shapes and shapes to and from WKB.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace ArcGIS.Core.Geometry
{
    internal static class NtsConversion
    {
        /// <summary>Dimension of a shape type: 0 points, 1 lines, 2 areas.</summary>
        internal static int Dimension(GeometryType type)
            => type == GeometryType.Polygon || type == GeometryType.Envelope ? 2 : type == GeometryType.Polyline ? 1 : 0;

        internal static GeometryType TypeOfDimension(int dimension, bool single)
            => dimension == 2 ? GeometryType.Polygon : dimension == 1 ? GeometryType.Polyline : single ? GeometryType.Point : GeometryType.Multipoint;

        /// <summary>
        /// Makes a shape of the given type from the parts of a NetTopologySuite geometry that have
        /// that type's dimension; other parts are left out.
        /// </summary>
        internal static Geometry FromNts(NetTopologySuite.Geometries.Geometry geometry, SpatialReference spatialReference, GeometryType type)
        {
            var flat = Flatten(geometry).ToList();
            switch (type)
            {
                case GeometryType.Point:
                    var point = flat.OfType<Point>().FirstOrDefault(p => !p.IsEmpty);
                    return point == null ? new MapPoint(spatialReference) : new MapPoint(point.X, point.Y, spatialReference);
                case GeometryType.Multipoint:
                    return new Multipoint(flat.OfType<Point>().Where(p => !p.IsEmpty).Select(p => p.Coordinate), spatialReference);
                case GeometryType.Polyline:
                    return new Polyline(flat.OfType<LineString>().Where(l => !l.IsEmpty).Select(l => l.Coordinates), spatialReference);
                case GeometryType.Polygon:
                case GeometryType.Envelope:
                    var rings = new List<Coordinate[]>();
                    foreach (var polygon in flat.OfType<NetTopologySuite.Geometries.Polygon>().Where(p => !p.IsEmpty))
                    {
                        rings.Add(Oriented(polygon.Shell.Coordinates, clockwise: true));
                        rings.AddRange(polygon.Holes.Select(h => Oriented(h.Coordinates, clockwise: false)));
                    }
                    return new Polygon(rings, spatialReference);
                default:
                    throw new System.NotSupportedException("Geometry type " + type + " is not supported.");
            }
        }

        /// <summary>Makes a shape of the natural type of a NetTopologySuite geometry (the highest dimension it holds).</summary>
        internal static Geometry FromNts(NetTopologySuite.Geometries.Geometry geometry, SpatialReference spatialReference)
        {
            var flat = Flatten(geometry).Where(g => !g.IsEmpty).ToList();
            int dimension = flat.Count == 0 ? (int)geometry.Dimension : flat.Max(g => (int)g.Dimension);
            bool single = geometry is Point;
            return FromNts(geometry, spatialReference, TypeOfDimension(System.Math.Max(dimension, 0), single));
        }

        internal static IEnumerable<NetTopologySuite.Geometries.Geometry> Flatten(NetTopologySuite.Geometries.Geometry geometry)
        {
            if (geometry is GeometryCollection collection)
            {
                foreach (var part in collection.Geometries)
                {
                    foreach (var inner in Flatten(part))
                    {
                        yield return inner;
                    }
                }
            }
            else
            {
                yield return geometry;
            }
        }

        private static Coordinate[] Oriented(Coordinate[] ring, bool clockwise)
        {
            var copy = ring.Select(c => new Coordinate(c.X, c.Y)).ToArray();
            if (copy.Length >= 4 && Orientation.IsCCW(copy) == clockwise)
            {
                System.Array.Reverse(copy);
            }
            return copy;
        }

        /// <summary>The shape as WKB (the way shapes are kept in the stand-in's tables).</summary>
        internal static byte[] ToWkb(Geometry geometry) => new WKBWriter().Write(geometry.ToNts());

        /// <summary>A shape read from WKB, of the given type where known.</summary>
        internal static Geometry FromWkb(byte[] wkb, SpatialReference spatialReference, GeometryType type = GeometryType.Unknown)
        {
            var geometry = new WKBReader().Read(wkb);
            return type == GeometryType.Unknown || type == GeometryType.Multipatch ? FromNts(geometry, spatialReference) : FromNts(geometry, spatialReference, type);
        }
    }
}
