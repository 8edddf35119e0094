using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Distance;
using Thiessen.Construction.Components;
using Thiessen.Core.Classic.Diagrams;
using Thiessen.Core.Classic.Fortune;
using Thiessen.CoreGeometry;

namespace ThiessenGeometry;

/// <summary>
/// Polyline adapter over a NetTopologySuite line string; splitting replaces the line string.
/// </summary>
public class GeoApiPolyline : IEnginePolyline, IGeoApiGeometry
{
    public LineString InternalShape { get; set; }

    public GeometryFactory Factory => InternalShape.Factory;

    public bool IsEmpty => InternalShape == null || InternalShape.IsEmpty;

    public Extent ShapeExtent => GeoApiConversion.ToExtent(InternalShape.EnvelopeInternal);

    public double Length => InternalShape.Length;

    public IEnginePoint FromPoint => new GeoApiPoint(InternalShape.StartPoint.Coordinate.Copy(), Factory);

    public IEnginePoint ToPoint => new GeoApiPoint(InternalShape.EndPoint.Coordinate.Copy(), Factory);

    public bool IsConsistingOfSingleSegment => InternalShape.NumPoints == 2;

    public IEnumerable<IEngineSegment> ToSegments()
    {
        return GeoApiConversion.ToSegments(InternalShape.Coordinates, Factory).ToList();
    }

    /// <summary>
    /// Same point set, whatever the direction.
    /// </summary>
    public bool IsEqualToPolyline(IEnginePolyline otherPolyline)
    {
        return InternalShape.EqualsTopologically(GeoApiConversion.ToNts(otherPolyline));
    }

    public SimplifiedPolyline ConvertToSimplifiedPolyline()
    {
        return new SimplifiedPolyline(InternalShape.Coordinates.Select(c => new FortuneVector(c.X, c.Y)).ToList());
    }

    /// <summary>
    /// Every point where the two lines meet, shared end points included; where they run together
    /// the ends of the common stretch are given. Null when they do not meet.
    /// </summary>
    public IEnumerable<IEnginePoint> GetCrossingPoints(IEnginePolyline other)
    {
        Geometry intersection = InternalShape.Intersection(GeoApiConversion.ToNts(other));
        List<IEnginePoint> points = [];
        for (int i = 0; i < intersection.NumGeometries; i++)
        {
            Geometry part = intersection.GetGeometryN(i);
            Coordinate[] coordinates = part is LineString line ? [line.StartPoint.Coordinate, line.EndPoint.Coordinate] : part.Coordinates;
            points.AddRange(coordinates.Select(c => new GeoApiPoint(c.Copy(), Factory)));
        }

        return points.Count == 0 ? null : points;
    }

    /// <summary>
    /// True when the lines meet at a point other than an end point of both.
    /// </summary>
    public bool IsCrossingPolyline(IEnginePolyline otherPolyline)
    {
        IEnumerable<IEnginePoint> points = GetCrossingPoints(otherPolyline);
        return points != null && points.Any(point => !(IsEndPoint(this, point) && IsEndPoint(otherPolyline, point)));
    }

    private static bool IsEndPoint(IEnginePolyline polyline, IEnginePoint point)
    {
        Coordinate coordinate = GeoApiConversion.ToCoordinate(point);
        return coordinate.Equals2D(GeoApiConversion.ToCoordinate(polyline.FromPoint)) ||
               coordinate.Equals2D(GeoApiConversion.ToCoordinate(polyline.ToPoint));
    }

    public IEnginePoint GetSelfDisposableClosestCurvePoint(IEnginePoint point, out double distance)
    {
        DistanceOp operation = new DistanceOp(InternalShape, GeoApiConversion.ToNts(point));
        distance = operation.Distance();
        return new GeoApiPoint(operation.NearestPoints()[0], Factory);
    }

    /// <summary>
    /// Adds a vertex at the point's projection onto the nearest piece, unless the point lies farther
    /// than the tolerance from the line or within it of a vertex.
    /// </summary>
    public void SplitAtPointIfRequired(IEnginePoint point, double tolerance)
    {
        Coordinate coordinate = GeoApiConversion.ToCoordinate(point);
        Coordinate[] coordinates = InternalShape.Coordinates;
        if (coordinates.Any(vertex => vertex.Distance(coordinate) <= tolerance))
        {
            return;
        }

        int nearest = -1;
        double nearestDistance = double.PositiveInfinity;
        for (int i = 1; i < coordinates.Length; i++)
        {
            double distance = new LineSegment(coordinates[i - 1], coordinates[i]).Distance(coordinate);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = i;
            }
        }

        if (nearestDistance > tolerance)
        {
            return;
        }

        Coordinate projected = new LineSegment(coordinates[nearest - 1], coordinates[nearest]).ClosestPoint(coordinate);
        List<Coordinate> newCoordinates = coordinates.ToList();
        newCoordinates.Insert(nearest, projected);
        InternalShape = Factory.CreateLineString(newCoordinates.ToArray());
    }

    public IEnginePolygon Buffer(double distance)
    {
        return new GeoApiPolygon(GeoApiConversion.ToMultiPolygon(InternalShape.Buffer(distance), Factory));
    }

    public IEngineGeometry CreateClone()
    {
        return new GeoApiPolyline { InternalShape = (LineString)InternalShape?.Copy() };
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
