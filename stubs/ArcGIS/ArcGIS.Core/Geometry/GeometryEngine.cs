// Stands in for ArcGIS.Core.Geometry.GeometryEngine of the ArcGIS Pro SDK (and its option enums): the geometry operations, done by NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.IO;
using NetTopologySuite.Operation.Union;
using NetTopologySuite.Simplify;

namespace ArcGIS.Core.Geometry
{
    public enum SimplifyType
    {
        Planar = 0,
        Network = 1,
    }

    public enum GeometryDimensionType
    {
        EsriGeometry0Dimension = 1,
        EsriGeometry1Dimension = 2,
        EsriGeometry2Dimension = 4,
    }

    public enum SegmentExtensionType
    {
        NoExtension = 0,
    }

    public enum AsRatioOrLength
    {
        AsRatio = 0,
        AsLength = 1,
    }

    [Flags]
    public enum WkbExportFlags
    {
        WkbExportDefaults = 0,
        WkbExportPoint = 8,
        WkbExportLineString = 32,
        WkbExportMultiPolygon = 128,
    }

    [Flags]
    public enum WkbImportFlags
    {
        WkbImportDefaults = 0,
    }

    /// <summary>The geometry operations; the shapes go to NetTopologySuite and come back.</summary>
    public sealed class GeometryEngine
    {
        private GeometryEngine()
        {
        }

        public static GeometryEngine Instance { get; } = new GeometryEngine();

        public bool Contains(Geometry containingGeometry, Geometry containedGeometry)
            => containingGeometry.ToNts().Contains(containedGeometry.ToNts());

        public bool Disjoint(Geometry geometry1, Geometry geometry2)
            => geometry1.ToNts().Disjoint(geometry2.ToNts());

        public bool Equals(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null || geometry2 == null)
            {
                return geometry1 == geometry2;
            }
            if (geometry1.IsEmpty || geometry2.IsEmpty)
            {
                return geometry1.IsEmpty && geometry2.IsEmpty;
            }
            return geometry1.ToNts().EqualsTopologically(geometry2.ToNts());
        }

        public MapPoint Centroid(Geometry geometry)
        {
            var centroid = geometry.ToNts().Centroid;
            return centroid.IsEmpty ? new MapPoint(geometry.SpatialReference) : new MapPoint(centroid.X, centroid.Y, geometry.SpatialReference);
        }

        /// <summary>The union, of the higher dimension of the two.</summary>
        public Geometry Union(Geometry geometry1, Geometry geometry2)
        {
            var type = Dim(geometry1) >= Dim(geometry2) ? geometry1.GeometryType : geometry2.GeometryType;
            var result = geometry1.ToNts().Union(geometry2.ToNts());
            return NtsConversion.FromNts(result, geometry1.SpatialReference ?? geometry2.SpatialReference, UnionType(type));
        }

        public Geometry Union(IEnumerable<Geometry> geometries)
        {
            var list = geometries.ToList();
            if (list.Count == 0)
            {
                return null;
            }
            var type = list.OrderByDescending(Dim).First().GeometryType;
            var result = UnaryUnionOp.Union(list.Select(g => g.ToNts()).ToList());
            return NtsConversion.FromNts(result, list[0].SpatialReference, UnionType(type));
        }

        /// <summary>The part of the first shape outside the second; of the first shape's type.</summary>
        public Geometry Difference(Geometry geometry1, Geometry geometry2)
        {
            var result = geometry1.ToNts().Difference(geometry2.ToNts());
            return NtsConversion.FromNts(result, geometry1.SpatialReference, ResultType(geometry1.GeometryType));
        }

        /// <summary>The common part, of the lower dimension of the two.</summary>
        public Geometry Intersection(Geometry geometry1, Geometry geometry2)
        {
            var type = Dim(geometry1) <= Dim(geometry2) ? geometry1.GeometryType : geometry2.GeometryType;
            var result = geometry1.ToNts().Intersection(geometry2.ToNts());
            return NtsConversion.FromNts(result, geometry1.SpatialReference, ResultType(type));
        }

        /// <summary>
        /// The common part of the asked dimension. For two areas and dimension 1 that is the shared
        /// border; for dimension 0 the points where the borders meet.
        /// </summary>
        public Geometry Intersection(Geometry geometry1, Geometry geometry2, GeometryDimensionType resultDimension)
        {
            int dimension = resultDimension == GeometryDimensionType.EsriGeometry2Dimension ? 2 : resultDimension == GeometryDimensionType.EsriGeometry1Dimension ? 1 : 0;
            var a = geometry1.ToNts();
            var b = geometry2.ToNts();
            NetTopologySuite.Geometries.Geometry result;
            if (dimension < Math.Min(Dim(geometry1), Dim(geometry2)))
            {
                result = a.Boundary.Intersection(b.Boundary);
            }
            else
            {
                result = a.Intersection(b);
            }
            return NtsConversion.FromNts(result, geometry1.SpatialReference, NtsConversion.TypeOfDimension(dimension, false));
        }

        /// <summary>The area within the distance of the shape; a negative distance shrinks areas.</summary>
        public Geometry Buffer(Geometry geometry, double distance)
        {
            var result = geometry.ToNts().Buffer(distance);
            return NtsConversion.FromNts(result, geometry.SpatialReference, GeometryType.Polygon);
        }

        /// <summary>Douglas-Peucker generalisation with the given maximum deviation.</summary>
        public Geometry Generalize(Geometry geometry, double maxDeviation, bool removeDegenerateParts = false, bool preserveCurves = false)
        {
            if (geometry is MapPoint || geometry is Multipoint || geometry.IsEmpty)
            {
                return geometry;
            }
            var result = DouglasPeuckerSimplifier.Simplify(geometry.ToNts(), maxDeviation);
            if (!removeDegenerateParts && result.IsEmpty)
            {
                return geometry;
            }
            return NtsConversion.FromNts(result, geometry.SpatialReference, ResultType(geometry.GeometryType));
        }

        /// <summary>
        /// Makes the shape valid for storing: areas get valid rings in the right orientation,
        /// lines lose repeated vertices and empty parts.
        /// </summary>
        public Geometry SimplifyAsFeature(Geometry geometry, bool forceSimplify = false)
        {
            // forceSimplify is not read here, so the shape is repaired on every call; in the SDK,
            // true makes the engine simplify a shape even when it is already marked simple.
            if (geometry == null || geometry.IsEmpty)
            {
                return geometry;
            }
            switch (geometry)
            {
                case Polygon:
                case Envelope:
                    var fixedGeometry = GeometryFixer.Fix(geometry.ToNts());
                    return NtsConversion.FromNts(fixedGeometry, geometry.SpatialReference, GeometryType.Polygon);
                case Polyline polyline:
                    return RemoveRepeatedVertices(polyline);
                default:
                    return geometry;
            }
        }

        public bool IsSimpleAsFeature(Geometry geometry)
        {
            switch (geometry)
            {
                case Polygon polygon:
                    return polygon.ToNts().IsValid && polygon.Rings.All(r => r.Length >= 4)
                        && polygon.Rings.Any(r => !NetTopologySuite.Algorithm.Orientation.IsCCW(r));
                case Polyline polyline:
                    return polyline.Rings.All(r => r.Length >= 2 && HasNoRepeats(r));
                default:
                    return true;
            }
        }

        /// <summary>
        /// Planar: the paths are split where they cross or touch and overlapping pieces are kept
        /// once. Network: the paths stay as they are, less repeated vertices and empty paths.
        /// </summary>
        public Polyline SimplifyPolyline(Polyline polyline, SimplifyType simplifyType, bool forceSimplify = false)
        {
            // forceSimplify is not read here, so the polyline is processed on every call; in the
            // SDK, true makes the engine simplify a shape even when it is already marked simple.
            if (polyline == null || polyline.IsEmpty)
            {
                return polyline;
            }
            if (simplifyType == SimplifyType.Planar)
            {
                var noded = UnaryUnionOp.Union(polyline.ToNts());
                return (Polyline)NtsConversion.FromNts(noded, polyline.SpatialReference, GeometryType.Polyline);
            }
            return RemoveRepeatedVertices(polyline);
        }

        /// <summary>Each outer ring with its holes, or each path, as a shape of its own.</summary>
        public IReadOnlyList<Geometry> MultipartToSinglePart(Geometry geometry)
        {
            switch (geometry)
            {
                case Polygon polygon:
                    return NtsConversion.Flatten(polygon.ToNts()).Where(g => !g.IsEmpty)
                        .Select(g => NtsConversion.FromNts(g, polygon.SpatialReference, GeometryType.Polygon)).ToList();
                case Polyline polyline:
                    return polyline.Rings.Select(r => (Geometry)new Polyline(new[] { r }, polyline.SpatialReference)).ToList();
                case Multipoint multipoint:
                    return multipoint.Points.Cast<Geometry>().ToList();
                default:
                    return new List<Geometry> { geometry };
            }
        }

        /// <summary>The point at a distance (or ratio) along the segment from its start.</summary>
        public MapPoint QueryPoint(Segment segment, SegmentExtensionType extension, double distanceAlongCurve, AsRatioOrLength asRatioOrLength)
        {
            double distance = asRatioOrLength == AsRatioOrLength.AsRatio ? distanceAlongCurve * segment.Length : distanceAlongCurve;
            distance = Math.Max(0, Math.Min(distance, segment.Length));
            return segment.PointAlong(distance);
        }

        public byte[] ExportToWKB(WkbExportFlags exportFlags, Geometry geometry)
        {
            var nts = geometry.ToNts();
            if (exportFlags.HasFlag(WkbExportFlags.WkbExportMultiPolygon) && nts is NetTopologySuite.Geometries.Polygon single)
            {
                nts = Geometry.Factory.CreateMultiPolygon(new[] { single });
            }
            else if (exportFlags.HasFlag(WkbExportFlags.WkbExportLineString) && nts is MultiLineString multiLine)
            {
                if (multiLine.NumGeometries != 1)
                {
                    throw new InvalidOperationException("A polyline of several parts cannot be written as one line string.");
                }
                nts = multiLine.GetGeometryN(0);
            }
            else if (exportFlags.HasFlag(WkbExportFlags.WkbExportPoint) && !(nts is Point))
            {
                throw new InvalidOperationException("Only a point can be written as a WKB point.");
            }
            return new WKBWriter().Write(nts);
        }

        public Geometry ImportFromWKB(WkbImportFlags importFlags, byte[] wkbBuffer, SpatialReference spatialReference)
            => NtsConversion.FromWkb(wkbBuffer, spatialReference);

        private static int Dim(Geometry geometry) => NtsConversion.Dimension(geometry.GeometryType);

        private static GeometryType ResultType(GeometryType type)
            => type == GeometryType.Envelope ? GeometryType.Polygon : type;

        private static GeometryType UnionType(GeometryType type)
            => type == GeometryType.Point ? GeometryType.Multipoint : ResultType(type);

        private static bool HasNoRepeats(Coordinate[] path)
        {
            for (int i = 0; i + 1 < path.Length; i++)
            {
                if (path[i].Equals2D(path[i + 1]))
                {
                    return false;
                }
            }
            return true;
        }

        private static Polyline RemoveRepeatedVertices(Polyline polyline)
        {
            var parts = new List<Coordinate[]>();
            foreach (var path in polyline.Rings)
            {
                var cleaned = new List<Coordinate>();
                foreach (var c in path)
                {
                    if (cleaned.Count == 0 || !cleaned[cleaned.Count - 1].Equals2D(c))
                    {
                        cleaned.Add(c);
                    }
                }
                if (cleaned.Count >= 2)
                {
                    parts.Add(cleaned.ToArray());
                }
            }
            return new Polyline(parts, polyline.SpatialReference);
        }
    }
}
