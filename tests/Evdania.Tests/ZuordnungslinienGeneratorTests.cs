/*
 * Tests ZuordnungslinienGenerator, which draws an assignment line from each assigned area or
 * street inlet to the element it drains into and hands the lines to a layer. The fake Layer
 * records the lines added and the ids deleted. The tests check the lines' endpoints and how a line
 * follows a changed assignment.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Interfaces;
using Evdania.HE_Editor.Core.Zuordnungslinien;
using NetTopologySuite.Geometries;
using Xunit;

namespace Evdania.Tests
{
    public class ZuordnungslinienGeneratorTests
    {
        /// <summary>
        /// Records added lines in Lines and deleted ids in Deleted. Its other members do nothing.
        /// </summary>
        private sealed class Layer : IZuordnungslinieLayer
        {
            public List<IZuordnungslinie> Lines { get; } = new List<IZuordnungslinie>();
            public List<int> Deleted { get; } = new List<int>();
            public void ApplyScheme() { }
            public void ApplyFilter(GetVisibleFunc func) { }
            public void Clear() => Lines.Clear();
            public void Delete(List<int> liste) => Deleted.AddRange(liste);
            public void Add(IZuordnungslinie zl) => Lines.Add(zl);
            public void Refresh() { }
            public bool IgnoreApplyScheme { get; set; }
            public bool LegendItemVisible { get; set; }
            public bool IsVisible { get; set; }
        }

        [Fact]
        public void GenerateAll_ConnectsEachAssignedObjectToItsElement()
        {
            TestModel model = new TestModel();
            // This area has no pipe assigned, so no line is drawn for it. That leaves two lines,
            // one for F1 and one for the inlet.
            FlaecheDO frei = model.System.CreateEntity<FlaecheDO>();
            frei.Geometry = TestModel.Square(0, 50, 10);
            StrassenablaufDO ablauf = model.System.CreateEntity<StrassenablaufDO>();
            ablauf.Geometry = TestModel.Factory.CreatePoint(new Coordinate(100, 10));
            ablauf.AnschlussschachtRef = model.Unten;
            Layer layer = new Layer();

            new ZuordnungslinienGenerator(model.System, layer).GenerateAll();

            Assert.Equal(2, layer.Lines.Count);
            IZuordnungslinie flaechenLinie = layer.Lines.Single(l => l.Id == model.Flaeche.Id);
            Assert.Equal(model.Rohr.Id, flaechenLinie.IdEndpunkt);
            Assert.True(flaechenLinie.IsValid);
            // The line starts inside F1 and ends at (50, 0), the middle of R1, which runs from (0,
            // 0) to (100, 0).
            LineString line = (LineString)flaechenLinie.Geometry.GetGeometryN(0);
            Assert.True(model.Flaeche.Geometry.Contains(line.StartPoint));
            Assert.Equal(new Coordinate(50, 0), line.EndPoint.Coordinate);
            IZuordnungslinie ablaufLinie = layer.Lines.Single(l => l.Id == ablauf.Id);
            Assert.Equal(model.Unten.Id, ablaufLinie.IdEndpunkt);
            // The inlet at (100, 10) is joined to S2 at (100, 0).
            Assert.Equal(new Coordinate(100, 0), ablaufLinie.Geometry.Coordinates.Last());
        }

        [Fact]
        public void Line_FollowsAChangedAssignment_AndGenerateForIdsReplacesOldLines()
        {
            TestModel model = new TestModel();
            RohrDO zweites = model.System.CreateEntity<RohrDO>();
            zweites.SchachtObenRef = model.Unten;
            zweites.SchachtUntenRef = model.Oben;
            // The second pipe runs along y = 100, so a line ending on it must end at y = 100.
            zweites.Geometry = TestModel.Factory.CreateLineString(new[] { new Coordinate(0, 100), new Coordinate(100, 100) });
            Layer layer = new Layer();
            ZuordnungslinienGenerator generator = new ZuordnungslinienGenerator(model.System, layer);
            generator.GenerateAll();
            IZuordnungslinie line = layer.Lines.Single();
            List<string> changes = new List<string>();
            line.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Reassigning F1 updates the existing line in place. The line raises PropertyChanged
            // and takes the new endpoint id and geometry.
            model.Flaeche.HaltungRef = zweites;

            Assert.NotEmpty(changes);
            Assert.Equal(zweites.Id, line.IdEndpunkt);
            Assert.Equal(100, line.Geometry.Coordinates.Last().Y);

            // Regenerating for the second pipe deletes F1's old line by id and adds a new one. The
            // fake layer keeps the old line in Lines, so the count becomes 2.
            generator.GenerateForIds(new HashSet<int> { zweites.Id });
            Assert.Equal(new[] { model.Flaeche.Id }, layer.Deleted);
            Assert.Equal(2, layer.Lines.Count);
            // The generator no longer finds a line for the old pair of F1 and R1, only for F1 and
            // the second pipe.
            Assert.Null(generator.ResisterExistingLine(model.Flaeche.Id, model.Rohr.Id));
            Assert.NotNull(generator.ResisterExistingLine(model.Flaeche.Id, zweites.Id));
        }
    }
}
