// Stands in for ArcGIS.Core.Geometry.Multipart, Polyline and Polygon of the ArcGIS Pro SDK: shapes made of paths or rings.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;

namespace ArcGIS.Core.Geometry
{
    /// <summary>A shape made of parts; each part is a list of vertices (rings are stored closed).</summary>
    public abstract class Multipart : Geometry
    {
        private readonly List<Coordinate[]> _parts;
        private ReadOnlyPartCollection _partCollection;
        private ReadOnlyPointCollection _pointCollection;

        internal Multipart(IEnumerable<Coordinate[]> parts, SpatialReference spatialReference) : base(spatialReference)
        {
            // Each vertex is copied with only its X and Y, so any Z or M values are dropped, while
            // shapes in the ArcGIS Pro SDK can keep Z and M values per vertex.
            _parts = parts.Where(p => p.Length > 0).Select(p => p.Select(c => new Coordinate(c.X, c.Y)).ToArray()).ToList();
        }

        internal IReadOnlyList<Coordinate[]> Rings => _parts;

        public ReadOnlyPartCollection Parts => _partCollection ??= new ReadOnlyPartCollection(_parts, SpatialReference);

        public ReadOnlyPointCollection Points => _pointCollection ??= new ReadOnlyPointCollection(
            _parts.SelectMany(p => p).Select(c => new MapPoint(c.X, c.Y, SpatialReference)).ToList());

        public int PartCount => _parts.Count;

        public override bool IsEmpty => _parts.Count == 0;

        /// <summary>The summed length of all parts (for a polygon: the perimeter).</summary>
        public double Length
        {
            get
            {
                double length = 0;
                foreach (var part in _parts)
                {
                    for (int i = 0; i + 1 < part.Length; i++)
                    {
                        // Parts are measured as straight lines between vertices because the stub
                        // holds no curves, while in the ArcGIS Pro SDK a part with arcs or Bézier
                        // segments is measured along those curves.
                        length += part[i].Distance(part[i + 1]);
                    }
                }
                return length;
            }
        }

        public override Envelope Extent
        {
            get
            {
                if (IsEmpty)
                {
                    return new Envelope(SpatialReference);
                }
                var all = _parts.SelectMany(p => p).ToList();
                return new Envelope(all.Min(c => c.X), all.Min(c => c.Y), all.Max(c => c.X), all.Max(c => c.Y), SpatialReference);
            }
        }
    }

    public sealed class Polyline : Multipart
    {
        internal Polyline(IEnumerable<Coordinate[]> parts, SpatialReference spatialReference) : base(parts, spatialReference)
        {
        }

        public override GeometryType GeometryType => GeometryType.Polyline;

        internal override NetTopologySuite.Geometries.Geometry ToNts()
        {
            var lines = Rings.Where(p => p.Length >= 2).Select(p => Factory.CreateLineString(p)).ToArray();
            if (lines.Length == 1)
            {
                return lines[0];
            }
            return Factory.CreateMultiLineString(lines);
        }
    }

    /// <summary>
    /// A polygon of rings: clockwise rings are outer rings, counter-clockwise rings are holes.
    /// </summary>
    public sealed class Polygon : Multipart
    {
        internal Polygon(IEnumerable<Coordinate[]> rings, SpatialReference spatialReference) : base(rings.Select(Close), spatialReference)
        {
        }

        public override GeometryType GeometryType => GeometryType.Polygon;

        /// <summary>Area of the outer rings less the holes.</summary>
        public double Area => Rings.Where(r => r.Length >= 4).Sum(r => NetTopologySuite.Algorithm.Area.OfRingSigned(r));

        public int ExteriorRingCount => Rings.Count(r => r.Length >= 4 && !Orientation.IsCCW(r));

        private static Coordinate[] Close(Coordinate[] ring)
        {
            if (ring.Length > 0 && !ring[0].Equals2D(ring[ring.Length - 1]))
            {
                return ring.Concat(new[] { ring[0].Copy() }).ToArray();
            }
            return ring;
        }

        internal override NetTopologySuite.Geometries.Geometry ToNts()
        {
            var rings = Rings.Where(r => r.Length >= 4).ToList();
            var shells = rings.Where(r => !Orientation.IsCCW(r)).Select(r => Factory.CreateLinearRing(r)).ToList();
            var holes = rings.Where(r => Orientation.IsCCW(r)).Select(r => Factory.CreateLinearRing(r)).ToList();
            if (shells.Count == 0)
            {
                // Rings all wound the other way round: take them as outer rings.
                shells = holes;
                holes = new List<LinearRing>();
            }
            var holesByShell = shells.ToDictionary(s => s, s => new List<LinearRing>());
            foreach (var hole in holes)
            {
                var holePolygon = Factory.CreatePolygon(hole);
                var owner = shells.Where(s => Factory.CreatePolygon(s).Covers(holePolygon))
                    .OrderBy(s => Math.Abs(Area2(s))).FirstOrDefault();
                if (owner != null)
                {
                    holesByShell[owner].Add(hole);
                }
            }
            var polygons = shells.Select(s => Factory.CreatePolygon(s, holesByShell[s].ToArray())).ToArray();
            if (polygons.Length == 1)
            {
                return polygons[0];
            }
            return Factory.CreateMultiPolygon(polygons);
        }

        private static double Area2(LinearRing ring) => NetTopologySuite.Algorithm.Area.OfRing(ring.Coordinates);
    }
}
