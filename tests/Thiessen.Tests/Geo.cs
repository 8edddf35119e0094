/*
 * Builds NetTopologySuite shapes for the tests and wraps them in the engine's GeoApi types.
 * Rectangles serve as boundaries, and flat x, y lists become polylines and input lines. Build sets
 * the default engine factory, then runs the polygon builder with a given tolerance. Shape unwraps
 * a result polygon back into a MultiPolygon so areas and cover can be checked.
 */
using NetTopologySuite.Geometries;
using Thiessen.CoreGeometry;
using Thiessen.Definition;
using ThiessenGeometry;

namespace Thiessen.Tests;

/// <summary>
/// Shapes for the tests, made as 003 makes them.
/// </summary>
internal static class Geo
{
    /// <summary>
    /// A plain factory with the default precision model, used for every shape made here.
    /// </summary>
    private static readonly GeometryFactory Factory = new GeometryFactory();

    public static MultiPolygon Rectangle(double minX, double minY, double maxX, double maxY)
    {
        // The Envelope constructor takes x1, x2, y1, y2, so the arguments go in as minX, maxX,
        // minY, maxY.
        return Factory.CreateMultiPolygon([(Polygon)Factory.ToGeometry(new Envelope(minX, maxX, minY, maxY))]);
    }

    public static IEnginePolygon Boundary(double minX, double minY, double maxX, double maxY)
    {
        return GeoApiGeometryFactory.GeoApiDefault.CreateEngineShape(Rectangle(minX, minY, maxX, maxY));
    }

    public static GeoApiPolyline Line(params double[] xy)
    {
        // Reads xy as x, y pairs; with an odd length the integer division drops the last value.
        Coordinate[] coordinates = Enumerable.Range(0, xy.Length / 2).Select(i => new Coordinate(xy[2 * i], xy[2 * i + 1])).ToArray();
        return new GeoApiPolyline { InternalShape = Factory.CreateLineString(coordinates) };
    }

    public static InputLine Input(int id, params double[] xy) => new InputLine(id, Line(xy));

    public static MultiPolygon Shape(IThiessenResultantPolygon polygon) => ((GeoApiPolygon)polygon.Shape).InternalShape;

    public static IThiessenResultPolygonsCollection Build(IEnginePolygon boundary, double tolerance, params InputLine[] lines)
    {
        // Set on every call so the builder uses the GeoApi factory even when no test set it first.
        EngineGeometryFactory.Default = new GeoApiGeometryFactory();
        // Only the tolerance and the progress template are set; every other option keeps its
        // default.
        var options = new ExtendedThiessenForLineConstructionOptions { ProgressTemplateMessage = "step {0} of {1}", Tolerance = tolerance };
        return new ThiessenPolygonBuilderForLines(boundary, lines.ToList(), options).BuildPolygons();
    }
}
