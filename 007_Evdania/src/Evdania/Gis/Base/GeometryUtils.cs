/*
 * Builds NetTopologySuite geometries through one static GeometryFactory made with default
 * settings, so everything created here shares its precision model and SRID.
 */
using NetTopologySuite.Geometries;

namespace Evdania.Gis.Base
{
    /// <summary>Creates NetTopologySuite geometries with the program's shared factory.</summary>
    public static class GeometryUtils
    {
        /// <summary>
        /// Created once when the type is first used and never replaced.
        /// </summary>
        public static GeometryFactory Factory { get; } = new GeometryFactory();

        public static Point CreatePoint(double x, double y) => Factory.CreatePoint(new Coordinate(x, y));

        public static LineString CreateLineString(Coordinate[] coordinates) => Factory.CreateLineString(coordinates);

        /// <summary>
        /// The coordinates must form a closed ring, with the first point equal to the last; a
        /// triangle needs 4 coordinates.
        /// </summary>
        public static LinearRing CreateLinearRing(Coordinate[] coordinates) => Factory.CreateLinearRing(coordinates);

        public static Polygon CreatePolygon(LinearRing shell) => Factory.CreatePolygon(shell);

        public static Polygon CreatePolygon(LinearRing shell, LinearRing[] holes) => Factory.CreatePolygon(shell, holes);

        public static MultiPolygon CreateMultiPolygon(Polygon[] polygons) => Factory.CreateMultiPolygon(polygons);

        /// <summary>
        /// Wraps a single polygon into a one-element multipolygon.
        /// </summary>
        public static MultiPolygon CreateMultiPolygon(Polygon polygon) => Factory.CreateMultiPolygon(new[] { polygon });

        /// <summary>A multipolygon of one polygon whose shell is the closed coordinate ring.</summary>
        public static MultiPolygon CreateMultiPolygon(Coordinate[] shell) => CreateMultiPolygon(Factory.CreatePolygon(shell));
    }
}
