/*
 * Holds a NetTopologySuite multipolygon and swaps in a new one on every change instead of editing
 * its parts. AddRing and AppendPolygon only add parts or holes, so overlapping parts can stand
 * side by side until Simplify unions them. The Intersect overloads, ClipBy and Simplify pass their
 * results through ToMultiPolygon, which keeps only the polygonal pieces. Engine geometries given
 * as arguments go through GeoApiConversion.ToNts, which throws unless they implement
 * IGeoApiGeometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Polygon adapter over a NetTopologySuite multipolygon. Appending only collects the parts;
/// Simplify dissolves them into a valid shape.
/// </summary>
public class GeoApiPolygon : IEnginePolygon, IGeoApiGeometry
{
    public GeoApiPolygon(MultiPolygon internalShape)
    {
        InternalShape = internalShape;
    }

    public MultiPolygon InternalShape { get; private set; }

    public GeometryFactory Factory => InternalShape.Factory;

    public bool IsEmpty => InternalShape.IsEmpty;

    public Extent ShapeExtent => GeoApiConversion.ToExtent(InternalShape.EnvelopeInternal);

    public double Area => InternalShape.Area;

    /// <summary>
    /// A multipolygon with no parts counts as closed.
    /// </summary>
    public bool IsClosed => Parts.All(part => part.Shell.IsClosed);

    /// <summary>
    /// Any part counts, whether or not it has holes.
    /// </summary>
    public bool HasExteriorRings => InternalShape.NumGeometries > 0;

    private IEnumerable<Polygon> Parts => InternalShape.Geometries.Cast<Polygon>();

    /// <summary>
    /// An exterior ring becomes a new part; an interior ring becomes a hole of the part whose shell
    /// holds it.
    /// </summary>
    public void AddRing(IEngineRing ring)
    {
        LinearRing linearRing = Factory.CreateLinearRing(ring.ToPoints().Select(GeoApiConversion.ToCoordinate).ToArray());
        List<Polygon> parts = Parts.ToList();
        if (ring.IsExterior)
        {
            parts.Add(Factory.CreatePolygon(linearRing));
        }
        else
        {
            // The first part whose shell, taken as a filled polygon, covers the ring gets the
            // hole; only the shell is used, so holes the part already has do not block the match.
            int index = parts.FindIndex(part => Factory.CreatePolygon(part.Shell).Covers(linearRing));
            if (index < 0)
            {
                throw new ArgumentException("No exterior ring holds the interior ring.");
            }

            // The part is rebuilt with its old holes plus the new one.
            parts[index] = Factory.CreatePolygon(parts[index].Shell, parts[index].Holes.Append(linearRing).ToArray());
        }

        InternalShape = Factory.CreateMultiPolygon(parts.ToArray());
    }

    public bool IsAnyhowIntersecting(IEngineGeometry geometry)
    {
        return InternalShape.Intersects(GeoApiConversion.ToNts(geometry));
    }

    public bool Contains(IEngineGeometry geometry)
    {
        return InternalShape.Contains(GeoApiConversion.ToNts(geometry));
    }

    /// <summary>
    /// True when at least half of the polyline's length lies inside.
    /// </summary>
    public bool IsStrongOverlapping(IEnginePolyline polyline)
    {
        Geometry line = GeoApiConversion.ToNts(polyline);
        // A 10-long line with 5 inside gives 5 >= 5, so true; a line of zero length is always
        // false instead of passing as 0 >= 0.
        return line.Length > 0 && InternalShape.Intersection(line).Length >= line.Length / 2;
    }

    public void AppendPolygon(IEnginePolygon otherPolygon)
    {
        // The cast expects the other adapter to hand over a multipolygon, as GeoApiPolygon does.
        MultiPolygon other = (MultiPolygon)GeoApiConversion.ToNts(otherPolygon);
        // Parts are only concatenated and not unioned, so overlaps stay until Simplify.
        InternalShape = Factory.CreateMultiPolygon(Parts.Concat(other.Geometries.Cast<Polygon>()).ToArray());
    }

    public IEnumerable<IEngineSegment> Intersect(IEngineSegment segment)
    {
        // Where the segment only touches the polygon, the intersection can hold points as well as
        // lines.
        Geometry inside = InternalShape.Intersection(GeoApiConversion.ToNts(segment));
        List<IEngineSegment> pieces = [];
        for (int i = 0; i < inside.NumGeometries; i++)
        {
            // Only line strings are kept, and each is split into segments between consecutive
            // coordinates.
            if (inside.GetGeometryN(i) is LineString line)
            {
                pieces.AddRange(GeoApiConversion.ToSegments(line.Coordinates, Factory));
            }
        }

        return pieces;
    }

    public IEnginePolygon Intersect(IEnginePolygon polygon)
    {
        return new GeoApiPolygon(GeoApiConversion.ToMultiPolygon(InternalShape.Intersection(GeoApiConversion.ToNts(polygon)), Factory));
    }

    public IEnginePolygon Intersect(Extent envelope)
    {
        // The NetTopologySuite Envelope constructor takes x1, x2, y1, y2 in that order.
        Geometry box = Factory.ToGeometry(new Envelope(envelope.XMin, envelope.XMax, envelope.YMin, envelope.YMax));
        return new GeoApiPolygon(GeoApiConversion.ToMultiPolygon(InternalShape.Intersection(box), Factory));
    }

    public void ClipBy(IEnginePolygon polygon)
    {
        // The cast holds because Intersect builds a GeoApiPolygon.
        InternalShape = ((GeoApiPolygon)Intersect(polygon)).InternalShape;
    }

    public IEnumerable<IEngineRing> GetExteriorRings()
    {
        // ToList takes the shells now, so a later change of InternalShape does not alter the
        // returned rings.
        return Parts.Select(part => new GeoApiRing(part.Shell, true)).ToList();
    }

    /// <summary>
    /// Holes of the part whose shell has the same points as the given ring; none if no shell matches.
    /// </summary>
    public IEnumerable<IEngineRing> GetInteriorRings(IEngineRing exteriorRing)
    {
        Coordinate[] coordinates = exteriorRing.ToPoints().Select(GeoApiConversion.ToCoordinate).ToArray();
        // Coordinates are compared exactly and in order, so a ring has to list the shell's points
        // in the same order and from the same start vertex to match.
        Polygon part = Parts.FirstOrDefault(candidate => candidate.Shell.Coordinates.SequenceEqual(coordinates));
        if (part == null)
        {
            return [];
        }

        return part.Holes.Select(hole => new GeoApiRing(hole, false)).ToList();
    }

    public void Simplify()
    {
        // Union dissolves overlapping parts, and its result can be a single Polygon, which
        // ToMultiPolygon wraps again.
        InternalShape = GeoApiConversion.ToMultiPolygon(InternalShape.Union(), Factory);
    }

    public IEngineGeometry CreateClone()
    {
        return new GeoApiPolygon((MultiPolygon)InternalShape.Copy());
    }

    public T CreateClone<T>() where T : IEngineGeometry
    {
        return (T)CreateClone();
    }

    public Geometry ToNtsGeometry()
    {
        return InternalShape;
    }
}
