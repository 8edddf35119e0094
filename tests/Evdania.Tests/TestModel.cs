/*
 * Builds the shared network for the Evdania tests. S1 stands at (0, 0) with invert 100 and cover
 * 103, and S2 at (100, 0) with invert 99. R1 runs from S1 to S2, and F1, a 20 m square, drains
 * into R1.
 */
using Evdania.Extran.Data.DataObjects;
using NetTopologySuite.Geometries;

namespace Evdania.Tests
{
    /// <summary>A small network: two manholes, a pipe between them and an area draining into it.</summary>
    internal sealed class TestModel
    {
        /// <summary>
        /// One geometry factory is shared, so every test geometry is built the same way.
        /// </summary>
        public static readonly GeometryFactory Factory = new GeometryFactory();

        public TestModel()
        {
            System = new ExtranSystem();
            Oben = System.CreateEntity<SchachtDO>();
            Oben.Name = "S1";
            Oben.Geometry = Factory.CreatePoint(new Coordinate(0, 0));
            Oben.Sohlhoehe = 100;
            Oben.Deckelhoehe = 103;
            Unten = System.CreateEntity<SchachtDO>();
            Unten.Name = "S2";
            Unten.Geometry = Factory.CreatePoint(new Coordinate(100, 0));
            Unten.Sohlhoehe = 99;
            Rohr = System.CreateEntity<RohrDO>();
            Rohr.Name = "R1";
            Rohr.SchachtObenRef = Oben;
            Rohr.SchachtUntenRef = Unten;
            // UpdateGeometry is called only once both ends are set, so the line can run from S1 to
            // S2.
            Rohr.UpdateGeometry();
            Flaeche = System.CreateEntity<FlaecheDO>();
            Flaeche.Name = "F1";
            Flaeche.IstPolygonalflaeche = true;
            // F1 covers x 40..60, y 20..40, which is above the middle of R1.
            Flaeche.Geometry = Square(40, 20, 20);
            Flaeche.HaltungRef = Rohr;
        }

        public ExtranSystem System { get; }
        public SchachtDO Oben { get; }
        public SchachtDO Unten { get; }
        public RohrDO Rohr { get; }
        public FlaecheDO Flaeche { get; }

        /// <summary>
        /// Builds an axis-aligned square as a closed ring of five coordinates, where the first
        /// point is repeated at the end as NetTopologySuite requires. The polygon is wrapped in a
        /// one-element MultiPolygon.
        /// </summary>
        public static MultiPolygon Square(double x, double y, double size)
        {
            Polygon polygon = Factory.CreatePolygon(new[]
            {
                new Coordinate(x, y), new Coordinate(x + size, y), new Coordinate(x + size, y + size),
                new Coordinate(x, y + size), new Coordinate(x, y)
            });
            return Factory.CreateMultiPolygon(new[] { polygon });
        }
    }
}
