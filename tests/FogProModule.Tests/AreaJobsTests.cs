/*
 * Runs the area jobs (catchment-to-pipe assignment, Thiessen splitting, filling, splitting along
 * boundaries, area creation, size and paving refresh, selection, renaming and the assigners)
 * against one small generated model. Each test calls MakeProject, which builds three manholes, two
 * pipes, two catchments and a model boundary and then lets the test add more entities through a
 * callback. The test then runs a worker directly, or clicks a command and polls, and checks names,
 * pipe references, areas or map selections in project.ExtranSystem. Map cursors and private calls
 * go through QueuedTask.Run, and selections are set with SelectFeaturesAsync before the worker
 * that reads them.
 */
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using FogProModule.BulkRename;
using FogProModule.BulkRename.UI.ViewModels;
using FogProModule.Common;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.SelectionTools;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using NetTopologySuite.Geometries;
using Xunit;

namespace FogProModule.Tests;

/// <summary>
/// The 003 jobs on single areas and catchment areas, driven through the view models and
/// workers as the buttons call them.
/// </summary>
public class AreaJobsTests
{
    /// <summary>
    /// Every coordinate in the tests is local and shifted by this origin, so Rect(0, 0, 50, 40)
    /// spans x 500000..500050 and y 5700000..5700040.
    /// </summary>
    private const double X0 = 500000, Y0 = 5700000;
    private static readonly GeometryFactory Factory = new();

    /// <summary>
    /// Builds an axis-aligned rectangle as a single-polygon MultiPolygon, the type the entities'
    /// Geometry takes. The ring repeats its first corner to close it. Rect(0, 0, 50, 40) has an
    /// area of 50 × 40 = 2000 m².
    /// </summary>
    private static MultiPolygon Rect(double x1, double y1, double x2, double y2) =>
        Factory.CreateMultiPolygon(new[]
        {
            Factory.CreatePolygon(new[]
            {
                new Coordinate(X0 + x1, Y0 + y1), new Coordinate(X0 + x2, Y0 + y1), new Coordinate(X0 + x2, Y0 + y2),
                new Coordinate(X0 + x1, Y0 + y2), new Coordinate(X0 + x1, Y0 + y1)
            })
        });

    /// <summary>
    /// A project with two pipes along y = 0 (R1 from x 0 to 50, R2 from 50 to 100), two catchment
    /// areas above them (E1 over x 0..50, E2 over x 50..100, y 0..40) and a model boundary over x
    /// 0..100, y -50..50.
    /// </summary>
    private static async Task<FogProProject> MakeProject(Action<ExtranSystem> more = null)
    {
        var project = await TestProject.CreateAsync("Flaechen");
        // All base entities and the test's extras are created inside this one model change.
        await TestProject.ChangeModelAsync(project, system =>
        {
            var nodes = new List<SchachtDO>();
            // S1, S2 and S3 sit at local x 0, 50 and 100 on y 0, 50 apart.
            for (int i = 0; i < 3; i++)
            {
                var node = system.CreateEntity<SchachtDO>();
                node.Name = "S" + (i + 1);
                node.XKoordinate = X0 + 50 * i;
                node.YKoordinate = Y0;
                nodes.Add(node);
            }
            // R1 runs S1→S2 and R2 runs S2→S3; UpdateGeometry is called only after both manhole
            // names are set.
            for (int i = 0; i < 2; i++)
            {
                var pipe = system.CreateEntity<RohrDO>();
                pipe.Name = "R" + (i + 1);
                pipe.SchachtOben = nodes[i].Name;
                pipe.SchachtUnten = nodes[i + 1].Name;
                pipe.UpdateGeometry();
            }
            for (int i = 0; i < 2; i++)
            {
                // E1 covers x 0..50 and E2 covers x 50..100, each 50 × 40 = 2000 m², sharing the
                // edge x = 50 and touching the pipes along y = 0.
                var area = system.CreateEntity<GipsEinzugsflaecheDO>();
                area.Name = "E" + (i + 1);
                area.Geometry = Rect(50 * i, 0, 50 * i + 50, 40);
            }
            // Model boundary of 100 × 100 = 10000 m², reaching 50 below and above the pipes.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Rect(0, -50, 100, 50);
            // Runs last, so the callback can look up S1..S3, R1, R2, E1 and E2 by name.
            more?.Invoke(system);
        });
        return project;
    }

    /// <summary>
    /// Creates a drawn (polygonal) area, by default a building, and returns it so callers can chain
    /// further settings onto it.
    /// </summary>
    private static FlaecheDO AddArea(ExtranSystem system, string name, MultiPolygon geometry, EFlaechentyp typ = EFlaechentyp.GEBAEUDE)
    {
        var area = system.CreateEntity<FlaecheDO>();
        area.Name = name;
        area.Geometry = geometry;
        area.IstPolygonalflaeche = true;
        area.Flaechentyp = typ;
        return area;
    }

    /// <summary>
    /// Returns null when no entity has the name, which the tests use to check that a split area was
    /// replaced.
    /// </summary>
    private static T Get<T>(FogProProject project, string name) where T : Evdania.Business.Framework.BusinessEntity =>
        project.ExtranSystem.GetByName<T>(name);

    [Fact]
    public async Task AssignCatchmentAreasByDistance_TakesTheNearestPipeWithinTheDistance()
    {
        var project = await MakeProject(system =>
        {
            // "Fern" lies 300 above the pipes, beyond the distance of 100, so it must stay
            // unassigned.
            var far = system.CreateEntity<GipsEinzugsflaecheDO>();
            far.Name = "Fern";
            far.Geometry = Rect(0, 300, 20, 320);
        });
        var viewModel = new AssignEinzugsflaechenViewModel { MethodDistance = true, Distance = 100d, AusgewaehlteEinzugsflaechen = null };

        await new AssignCatchmentAreasByDistance(project, viewModel).Execute();

        Assert.Equal("R1", Get<GipsEinzugsflaecheDO>(project, "E1").Haltung);
        Assert.Equal("R2", Get<GipsEinzugsflaecheDO>(project, "E2").Haltung);
        Assert.Null(Get<GipsEinzugsflaecheDO>(project, "Fern").HaltungRef);
    }

    [Fact]
    public async Task AssignCatchmentAreasByThiessen_SplitsAnAreaAmongThePipesItCrosses()
    {
        var project = await MakeProject(system =>
        {
            // Quer crosses both pipes; the Thiessen edge between R1 and R2 falls at x = 50, giving
            // two 40 × 20 = 800 m² halves.
            system.CreateEntity<GipsEinzugsflaecheDO>().Geometry = Rect(10, -10, 90, 10);
            // Names are set through Last(), which relies on GetList returning the entity just
            // created at the end.
            system.GetList<GipsEinzugsflaecheDO>().Last().Name = "Quer";
            // Unten lies entirely below the pipes, 20 away, and no pipe crosses it.
            system.CreateEntity<GipsEinzugsflaecheDO>().Geometry = Rect(10, -30, 90, -20);
            system.GetList<GipsEinzugsflaecheDO>().Last().Name = "Unten";
            // Splitter is 0.01 × 0.002 = 0.00002 m², crossing R1 at x = 20.
            system.CreateEntity<GipsEinzugsflaecheDO>().Geometry = Rect(20, -0.001, 20.01, 0.001);
            system.GetList<GipsEinzugsflaecheDO>().Last().Name = "Splitter";
        });
        var viewModel = new AssignEinzugsflaechenViewModel { AusgewaehlteEinzugsflaechen = null, GeschnitteneFlaechenTeilen = true };

        await new AssignCatchmentAreasByThiessen(viewModel).ExecuteAsync();

        // Only areas that a pipe crosses are split; an area that no pipe crosses stays as it is.
        Assert.Null(Get<GipsEinzugsflaecheDO>(project, "Quer"));
        var parts = project.ExtranSystem.GetList<GipsEinzugsflaecheDO>(e => e.Name.StartsWith("Quer"));
        // The part names are not checked, so the pipes are sorted to make the comparison
        // independent of order.
        Assert.Equal(new[] { "R1", "R2" }, parts.Select(p => p.Haltung).OrderBy(h => h));
        Assert.All(parts, p => Assert.Equal(800, p.Geometry.Area, 3));
        Assert.Null(Get<GipsEinzugsflaecheDO>(project, "Unten").HaltungRef);
        // An area whose pieces are all too small to keep stays as it is.
        Assert.Null(Get<GipsEinzugsflaecheDO>(project, "Splitter").HaltungRef);
    }

    [Fact]
    public async Task AssignCatchmentAreasByThiessen_AllAreas_SplitsAlongTheMiddleBetweenPipes()
    {
        var project = await MakeProject(system =>
        {
            var across = system.CreateEntity<GipsEinzugsflaecheDO>();
            across.Name = "Quer";
            // This Quer lies 10..20 below the pipes and no pipe crosses it; it is split only
            // because AlleFlaechenTeilen is set.
            across.Geometry = Rect(10, -20, 90, -10);
        });
        var viewModel = new AssignEinzugsflaechenViewModel { AusgewaehlteEinzugsflaechen = null, AlleFlaechenTeilen = true };

        await new AssignCatchmentAreasByThiessen(viewModel).ExecuteAsync();

        Assert.Null(Get<GipsEinzugsflaecheDO>(project, "Quer"));
        var parts = project.ExtranSystem.GetList<GipsEinzugsflaecheDO>(e => e.Name.StartsWith("Quer"));
        Assert.Equal(2, parts.Count);
        // The R1 part spans x 10..50 over a height of 10, so 40 × 10 = 400 m².
        Assert.Equal(400, parts.Single(p => p.Haltung == "R1").Geometry.Area, 0);
        // E1 and E2 each lie on one side of x = 50, so they stay whole with their own pipe.
        Assert.Equal("R1", Get<GipsEinzugsflaecheDO>(project, "E1").Haltung);
        Assert.Equal("R2", Get<GipsEinzugsflaecheDO>(project, "E2").Haltung);
    }

    [Fact]
    public async Task AssignCatchmentAreasByThiessen_WithoutPipes_Refuses()
    {
        await MakeProject();
        // With no group and all three water types switched off, no pipe passes the filter although
        // R1 and R2 exist.
        var viewModel = new AssignEinzugsflaechenViewModel { AusgewaehlteEinzugsflaechen = null, AlleFlaechenTeilen = true, Gruppe = null, Regenwasser = false };
        viewModel.Mischwaser = false;
        viewModel.Schmutzwasser = false;

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new AssignCatchmentAreasByThiessen(viewModel).ExecuteAsync());
        Assert.Equal(Properties.Resources.KeineHaltungenZuVerarbeiten, error.Message);

        // Pipes whose manholes have no coordinates give no Thiessen polygons to assign by.
        await MakeProject(system =>
        {
            foreach (var node in system.GetList<SchachtDO>())
                node.XKoordinate = null;
        });
        error = await Assert.ThrowsAsync<InvalidOperationException>(() => new AssignCatchmentAreasByThiessen(
            new AssignEinzugsflaechenViewModel { AusgewaehlteEinzugsflaechen = null, AlleFlaechenTeilen = true }).ExecuteAsync());
        Assert.StartsWith("Fehler bei der Thiessen-Generierung", error.Message);
    }

    [Fact]
    public async Task ButtonAssignmentAreas_GivesEachAreaThePipeOfItsCatchment()
    {
        var project = await MakeProject(system =>
        {
            // The catchments already point to their pipes; the button only passes them down to the
            // areas inside.
            system.GetByName<GipsEinzugsflaecheDO>("E1").Haltung = "R1";
            system.GetByName<GipsEinzugsflaecheDO>("E2").Haltung = "R2";
            AddArea(system, "F1", Rect(5, 5, 15, 15));
            // F2 spans x 45..65, so 50 m² of it lies in E1 and 150 m² in E2.
            AddArea(system, "F2", Rect(45, 5, 65, 15));
        });

        // The command starts its work without the test being able to await it, so the result is
        // polled below.
        Click("FogProModule_MenuItems_ButtonAssignmentAreas");
        // F2 is checked because the assertions below need it; if it never gets a pipe, WaitFor
        // returns after its limit and the asserts fail.
        await WaitFor(() => Get<FlaecheDO>(project, "F2").HaltungRef != null);

        Assert.Equal("R1", Get<FlaecheDO>(project, "F1").Haltung);
        Assert.Equal("R2", Get<FlaecheDO>(project, "F2").Haltung);
    }

    [Fact]
    public async Task FillTool_FillsTheGapsOfTheModelBoundary()
    {
        // F1 covers the left half of the boundary (50 × 100 = 5000 m²), leaving one gap of 5000
        // m².
        var project = await MakeProject(system => AddArea(system, "F1", Rect(0, -50, 50, 50)));
        var viewModel = new FillBoundariesWithAreasViewModel(EAreaTypeToFill.Modellgrenze, false, false) { MinimalArea = 1 };

        await new FillTool(project, viewModel.GetParameters()).ExecuteAsync();

        var added = project.ExtranSystem.GetList<FlaecheDO>(f => f.Name != "F1");
        var area = Assert.Single(added);
        Assert.Equal(5000, area.Geometry.Area, 0);
        // Groesse 0.5 for 5000 m² of geometry, a factor of 10000 between the two.
        Assert.Equal(0.5, area.Groesse, 3);
    }

    [Fact]
    public async Task FillTool_FillsOnlyTheSelectedCatchmentArea()
    {
        // F1 covers 20 × 40 = 800 of E1's 2000 m², so the fill must be 1200; E2 is not selected
        // and gets nothing.
        var project = await MakeProject(system => AddArea(system, "F1", Rect(0, 0, 20, 40)));
        // The selection must exist before the view model and FillTool run, as they read it from
        // the map.
        await project.FogProMap.SelectFeaturesAsync("GipsEinzugsflaecheDO", new QueryFilter { WhereClause = "Name = 'E1'" }, SelectionCombinationMethod.New);
        var viewModel = new FillBoundariesWithAreasViewModel(EAreaTypeToFill.Einzugsflaeche, false, true);

        await new FillTool(project, viewModel.GetParameters()).ExecuteAsync();

        var added = Assert.Single(project.ExtranSystem.GetList<FlaecheDO>(f => f.Name != "F1"));
        Assert.Equal(1200, added.Geometry.Area, 3);
        Assert.Equal(EFlaechentyp.EZG_Ortsteil, added.Flaechentyp);
    }

    [Fact]
    public async Task AreasAlongBoundarySplitter_SplitsAnAreaCrossingTheCatchments()
    {
        var project = await MakeProject(system =>
        {
            // F1 spans x 30..70 across the catchment edge at x = 50, so each side is 20 × 10 = 200
            // m²; F2 lies inside E1 and stays whole.
            AddArea(system, "F1", Rect(30, 10, 70, 20));
            AddArea(system, "F2", Rect(5, 5, 15, 15));
        });

        await new AreasAlongBoundarySplitter(project, false, false, 1, new SelectAreaParameters(false, true, true, true, true)).ExecuteAsync();

        Assert.Null(Get<FlaecheDO>(project, "F1"));
        // The pieces take the old name with suffixes _1 and _2.
        Assert.Equal(200, Get<FlaecheDO>(project, "F1_1").Geometry.Area, 0);
        Assert.Equal(200, Get<FlaecheDO>(project, "F1_2").Geometry.Area, 0);
        Assert.NotNull(Get<FlaecheDO>(project, "F2"));
    }

    [Fact]
    public async Task AreasAlongBoundarySplitter_KeepsAnAreaWhosePartOutsideTheBoundaryIsTooSmall()
    {
        var project = await MakeProject(system =>
        {
            // Knapp reaches only 0.5 past the edge at x = 100, 0.5 × 10 = 5 m² outside, out of 105
            // m² in all.
            AddArea(system, "Knapp", Rect(90, 10, 100.5, 20));
            // Quer lies below the catchments and halves at the boundary edge x = 100 into two 10 ×
            // 10 = 100 m² pieces.
            AddArea(system, "Quer", Rect(90, -30, 110, -20));
        });

        // Called with 10 where the other splitter test passes 1; the 5 m² piece of Knapp is below
        // it, the 100 m² pieces of Quer are not.
        await new AreasAlongBoundarySplitter(project, true, false, 10, new SelectAreaParameters(false, true, true, true, true)).ExecuteAsync();

        Assert.Equal(105, Get<FlaecheDO>(project, "Knapp").Geometry.Area, 3);
        Assert.Null(Get<FlaecheDO>(project, "Quer"));
        Assert.Equal(new[] { 100.0, 100.0 }, project.ExtranSystem.GetList<FlaecheDO>(f => f.Name.StartsWith("Quer_")).Select(f => Math.Round(f.Geometry.Area, 3)));
    }

    [Fact]
    public async Task FlaechenErzeugenTool_MakesPavedAndUnpavedAreasOfTheSelectedCatchments()
    {
        var project = await MakeProject();
        // All catchment features are passed, not a map selection.
        var oids = await QueuedTaskOids(project, "GipsEinzugsflaecheDO");

        // With a global paved grade of 40, E1's 2000 m² gives about 800 m² paved (the asserted
        // range is 780..820), and the rest unpaved.
        await new FlaechenErzeugenTool { UseBefestigungsgradGlobal = true, BefestigungsgradGlobal = 40 }.ExecuteAsync(oids);

        var paved = Get<FlaecheDO>(project, "E1_B");
        var unpaved = Get<FlaecheDO>(project, "E1_U");
        Assert.InRange(paved.Geometry.Area, 780, 820);
        // Paved and unpaved parts must add up to the whole catchment, with nothing lost or
        // doubled.
        Assert.Equal(2000, paved.Geometry.Area + unpaved.Geometry.Area, 0);
        Assert.NotNull(Get<FlaecheDO>(project, "E2_B"));
    }

    [Fact]
    public async Task OperationRefreshAreaSizes_SetsTheSizeOfTheSelectedDrawnAreasOnly()
    {
        var project = await MakeProject(system =>
        {
            // F1's 100 × 100 = 10000 m² geometry gives Groesse 1, which replaces the stale 5.
            AddArea(system, "F1", Rect(0, 0, 100, 100)).Groesse = 5;
            var fictitious = AddArea(system, "F2", Rect(0, 0, 10, 10));
            // F2 is selected but not drawn, so its size of 3 must stay.
            fictitious.IstPolygonalflaeche = false;
            fictitious.Groesse = 3;
            // F3 equals F1 but is not selected and keeps 5.
            AddArea(system, "F3", Rect(0, 0, 100, 100)).Groesse = 5;
        });
        await project.FogProMap.SelectFeaturesAsync("FlaecheDO", new QueryFilter { WhereClause = "Name IN ('F1', 'F2')" }, SelectionCombinationMethod.New);
        var viewModel = new SelectionTools.UI.ViewModels.SelectAreasViewModel { SelectionType = FogProSelectionType.Selection };

        string log = await new OperationRefreshAreaSizes(project).ExecuteAsync(viewModel.SelectionType, viewModel.Gruppe);

        Assert.Equal(1, Get<FlaecheDO>(project, "F1").Groesse);
        Assert.Equal(3, Get<FlaecheDO>(project, "F2").Groesse);
        Assert.Equal(5, Get<FlaecheDO>(project, "F3").Groesse);
        // The log has to report the count of one updated area.
        Assert.Contains(" 1 ", log);
    }

    [Fact]
    public async Task AreaSelector_SelectsTheAreasOfTheChosenTypesInsideTheBoundary()
    {
        var project = await MakeProject(system =>
        {
            // Innen is a building inside the boundary; Strasse has another type; Aussen runs out
            // to x 120, past the boundary at 100.
            var innen = AddArea(system, "Innen", Rect(10, 10, 20, 20));
            AddArea(system, "Strasse", Rect(30, 10, 40, 20), EFlaechentyp.STRASSE);
            AddArea(system, "Aussen", Rect(90, 10, 120, 20));
            // AufInnen drains into Innen through EinzelflaecheRef, so the second run filters it
            // out.
            AddArea(system, "AufInnen", Rect(20, 10, 25, 20)).EinzelflaecheRef = innen;
        });

        await new AreaSelector(project.EsriGeodatabase, project.FogProMap, new SelectAreaParameters(false, true, false, false, false)).SelectAsync();
        // Names come sorted from SelectedNames, so the expected list is alphabetical.
        Assert.Equal(new[] { "AufInnen", "Innen" }, await SelectedNames(project, "FlaecheDO"));

        // Only those not yet draining to a pipe, treatment or another area.
        await new AreaSelector(project.EsriGeodatabase, project.FogProMap, new SelectAreaParameters(true, true, false, false, false)).SelectAsync();
        Assert.Equal(new[] { "Innen" }, await SelectedNames(project, "FlaecheDO"));
    }

    [Fact]
    public async Task NodeSelector_SelectsTheManholesInsideTheShrunkBoundary()
    {
        var project = await MakeProject(system =>
        {
            // A second boundary is added; shrunk by 5 it spans x -15..55 and holds S1 and S2,
            // while S3 at x = 100 sits on the edge of the first one.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Rect(-20, -20, 60, 20);
        });

        await new NodeSelector(project.EsriGeodatabase, project.FogProMap, false, 5).SelectAsync();

        Assert.Equal(new[] { "S1", "S2" }, await SelectedNames(project, "SchachtDO"));
    }

    [Fact]
    public async Task NodeSelector_WithoutModelBoundary_Refuses()
    {
        // Removes every boundary, including the one MakeProject created.
        var project = await MakeProject(system => system.DeleteAll<Modellgrenze2DDO>(m => true));

        // ThrowsAsync needs exactly Exception here, not a subclass.
        var error = await Assert.ThrowsAsync<Exception>(() => new NodeSelector(project.EsriGeodatabase, project.FogProMap, false, 0).SelectAsync());
        Assert.Equal(Properties.Resources.KeineModellgrenzeVorhanden, error.Message);
    }

    [Fact]
    public async Task BulkRenameTool_RenamesByTheFileAndSwapsNames()
    {
        var project = await MakeProject();
        // The view model only carries the type and the temporary path into the tool.
        var viewModel = new BulkRenameViewModel { SelectedType = typeof(KnotenDO), MappingFilePath = Path.GetTempFileName() };
        // Tab-separated old and new names: S1 and S2 swap, S3 becomes Auslauf, and a name that
        // does not exist is included too.
        File.WriteAllText(viewModel.MappingFilePath, "S1\tS2\nS2\tS1\nS3\tAuslauf\nGibtsNicht\tX\n");

        await new BulkRenameTool(project) { MappingFilePath = viewModel.MappingFilePath, ObjectType = viewModel.SelectedType }.ExecuteAsync();

        // R1 ran S1→S2; after the swap its ends read S2 above and S1 below, so pipe references
        // follow the renames.
        Assert.Equal("S1", Get<RohrDO>(project, "R1").SchachtUnten);
        Assert.Equal("S2", Get<RohrDO>(project, "R1").SchachtOben);
        Assert.Equal("Auslauf", Get<RohrDO>(project, "R2").SchachtUnten);
    }

    [Fact]
    public async Task BulkRenameTool_RefusesATargetNameThatStays()
    {
        var project = await MakeProject();
        string file = Path.GetTempFileName();
        // S3 already exists and is not renamed in this file, so renaming S1 to S3 would give two
        // manholes of the same name.
        File.WriteAllText(file, "S1\tS3\n");

        await Assert.ThrowsAnyAsync<Exception>(() => new BulkRenameTool(project) { MappingFilePath = file, ObjectType = typeof(KnotenDO) }.ExecuteAsync());
        // S1 still exists under its name, so nothing was renamed.
        Assert.NotNull(Get<SchachtDO>(project, "S1"));
    }

    [Fact]
    public async Task InletAssigner_TakesTheClosestCoupledManholeAndKeepsExistingAssignments()
    {
        var project = await MakeProject(system =>
        {
            // Only S1 (x 0) and S3 (x 100) are coupled; S2 is never a candidate.
            system.GetByName<SchachtDO>("S1").Kopplung2D = true;
            system.GetByName<SchachtDO>("S3").Kopplung2D = true;
            // A1 is nearer S1 (20 against 80); A2 is nearer S3 (40 against 60); A3 is nearer S1
            // but already points to S3.
            foreach (var (name, x) in new[] { ("A1", 20.0), ("A2", 60.0), ("A3", 5.0) })
            {
                var inlet = system.CreateEntity<StrassenablaufDO>();
                inlet.Name = name;
                inlet.XKoordinate = X0 + x;
                inlet.YKoordinate = Y0 + 5;
            }
            system.GetByName<StrassenablaufDO>("A3").Anschlussschacht = "S3";
        });
        // The tool takes UseSelection and Overwrite from the view model's defaults.
        var viewModel = new AssignmentTools.UI.ViewModels.AssignmentViewModel("StrassenablaufDO", "Zuordnen");

        await new AssignmentTools.InletAssigner(project, viewModel.UseSelection, viewModel.Overwrite).ExecuteAsync();

        Assert.Equal("S1", Get<StrassenablaufDO>(project, "A1").Anschlussschacht);
        Assert.Equal("S3", Get<StrassenablaufDO>(project, "A2").Anschlussschacht);
        Assert.Equal("S3", Get<StrassenablaufDO>(project, "A3").Anschlussschacht);
    }

    [Fact]
    public async Task BuildingToRunoffBarriersAssigner_TakesTheBarrierWithTheLargestOverlap()
    {
        var project = await MakeProject(system =>
        {
            // H1 spans x 0..20 and H2 x 20..40, both y 0..20.
            foreach (var (name, x) in new[] { ("H1", 0.0), ("H2", 20.0) })
            {
                var barrier = system.CreateEntity<Abflusshindernis2DDO>();
                barrier.Name = name;
                barrier.Geometry = Rect(x, 0, x + 20, 20);
            }
            // The assigner takes the buildings (type 0) only.
            AddArea(system, "Dach", Rect(12, 5, 30, 15)).Flaeche2D = true;
            // Weg lies wholly in H1 but is not a building, so it must get no barrier.
            AddArea(system, "Weg", Rect(0, 5, 10, 15), EFlaechentyp.Abflussflaeche).Flaeche2D = true;
        });

        await new AssignmentTools.BuildingToRunoffBarriersAssigner(project, false, true).ExecuteAsync();

        Assert.Equal("H2", Get<FlaecheDO>(project, "Dach").Abfluss_2D_an_Gebaeude);
        Assert.Null(Get<FlaecheDO>(project, "Weg").Abfluss_2D_an_GebaeudeRef);
    }

    [Fact]
    public async Task SpatialJoinAssigner_WithAnEmptySelection_Refuses()
    {
        var project = await MakeProject(system =>
        {
            // The inlet has no name and sits on S1; nothing is selected while the tool runs with
            // selection only.
            var inlet = system.CreateEntity<StrassenablaufDO>();
            inlet.XKoordinate = X0;
            inlet.YKoordinate = Y0;
        });

        await Assert.ThrowsAsync<Exception>(() => new AssignmentTools.InletAssigner(project, true, true).ExecuteAsync());
        // The refused run must leave the inlet unassigned.
        Assert.Null(project.ExtranSystem.GetList<StrassenablaufDO>().Single().AnschlussschachtRef);
    }

    [Fact]
    public async Task BefestigungsgradAktualisierenTool_GivesTheShareOfPavedAreas()
    {
        var project = await MakeProject(system =>
        {
            // The paving share counts areas by the type of their parameter set, not by their own
            // area type.
            var paved = system.CreateEntity<AbflussParameterDO>();
            paved.Typ = ETypFlaechenArt.Befestigt;
            var unpaved = system.CreateEntity<AbflussParameterDO>();
            unpaved.Typ = ETypFlaechenArt.Unbefestigt;
            AddArea(system, "Dach", Rect(0, 0, 10, 50)).ParametersatzRef = paved;
            // Garten is unpaved, so its 40 × 40 = 1600 m² in E1 does not count; E1 gets 400 / 2000
            // = 20 %.
            AddArea(system, "Garten", Rect(10, 0, 50, 40)).ParametersatzRef = unpaved;
            // Hof (100 m², paved) lies in E2, which already has 90 and is not overwritten.
            AddArea(system, "Hof", Rect(60, 0, 70, 10)).ParametersatzRef = paved;
            system.GetByName<GipsEinzugsflaecheDO>("E2").Befestigungsgrad = 90;
        });

        await new BefestigungsgradAktualisierenTool { NurAusgewaehlteEinzugsflaechen = false, BestehendeBefestigungsgradeUeberschreiben = false }.ExecuteAsync();

        // Dach lies with 400 of its 500 m² in E1 (2000 m²); E2 keeps its value.
        Assert.Equal(20, Get<GipsEinzugsflaecheDO>(project, "E1").Befestigungsgrad);
        Assert.Equal(90, Get<GipsEinzugsflaecheDO>(project, "E2").Befestigungsgrad);
    }

    [Fact]
    public async Task EinzugsflaechenZuordnungVererbenTool_PassesThePipeOfTheLargestOverlapDown()
    {
        var project = await MakeProject(system =>
        {
            system.GetByName<GipsEinzugsflaecheDO>("E1").Haltung = "R1";
            system.GetByName<GipsEinzugsflaecheDO>("E2").Haltung = "R2";
            // F1 overlaps E1 by 200 m² and E2 by 100 m², so it gets R1.
            AddArea(system, "F1", Rect(30, 10, 60, 20));
            // F2 overlaps E1 by 50 m² and E2 by 200 m², so it gets R2.
            AddArea(system, "F2", Rect(45, 10, 70, 20));
            // F3 lies wholly in E2 but already has R1, which must stay with overwriting off.
            AddArea(system, "F3", Rect(60, 10, 70, 20)).Haltung = "R1";
        });

        await new EinzugsflaechenZuordnungVererbenTool { NurAusgewaehlteEinzugsflaechen = false, BestehendeZuordnungenUeberschreiben = false }.ExecuteAsync();

        Assert.Equal("R1", Get<FlaecheDO>(project, "F1").Haltung);
        Assert.Equal("R2", Get<FlaecheDO>(project, "F2").Haltung);
        Assert.Equal("R1", Get<FlaecheDO>(project, "F3").Haltung);
    }

    [Fact]
    public async Task EinzugsflaechenZuordnungVererbenTool_SelectionModeWithoutSelection_Refuses()
    {
        var project = await MakeProject(system => AddArea(system, "F1", Rect(30, 10, 60, 20)));

        // Selection mode with no catchment selected must refuse before any area is changed.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new EinzugsflaechenZuordnungVererbenTool { NurAusgewaehlteEinzugsflaechen = true }.ExecuteAsync());
        Assert.Null(Get<FlaecheDO>(project, "F1").HaltungRef);
    }

    [Fact]
    public async Task RaingaugeAssigner_AssignsByThiessenAndShowsThePolygons()
    {
        var project = await MakeProject(system =>
        {
            // The gauges sit at x 0 and x 100, so their Thiessen edge is x = 50.
            foreach (var (name, x) in new[] { ("RS1", 0.0), ("RS2", 100.0) })
            {
                var gauge = system.CreateEntity<RegenschreiberDO>();
                gauge.Name = name;
                gauge.XKoordinate = X0 + x;
                gauge.YKoordinate = Y0 + 20;
            }
            AddArea(system, "F1", Rect(5, 5, 15, 15));
            // F1 (x 5..15) lies on RS1's side and F2 (x 70..95) on RS2's side.
            AddArea(system, "F2", Rect(70, 5, 95, 15));
        });
        var assigner = new AssignmentTools.RaingaugeAssigner(project);

        // ExecuteAsync opens its dialog first (WPF); the steps after it are called as it calls them.
        await project.BeforeExtranOperation();
        // InternalExecute is invoked inside QueuedTask.Run, and its object result is cast back to
        // UeberregnungResult.
        var result = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            (Evdania.HE_Editor.Core.Assistenten.Ueberregnung.UeberregnungResult)Private(assigner, "InternalExecute"));
        await project.AfterExtranOperation("Test", new Common.ProgressBars.DummyProgressor());
        // The private method returns a Task, which is cast and awaited.
        await (Task)Private(assigner, "ShowThiessenPolygons", result.ListPolygons);

        Assert.True(result.Success, result.Message);
        Assert.Equal("RS1", Get<FlaecheDO>(project, "F1").Regenschreiber);
        Assert.Equal("RS2", Get<FlaecheDO>(project, "F2").Regenschreiber);
        var layer = Assert.IsAssignableFrom<FeatureLayer>(MapView.Active.Map.FindLayers(Properties.Resources.ThiessenPolygone).Single());
        // One Thiessen polygon per gauge, so two features.
        Assert.Equal(2, await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => layer.GetFeatureClass().GetCount()));
    }

    /// <summary>
    /// Finds a non-public instance method by name only; an unknown name or an overloaded one makes
    /// the lookup fail before Invoke. A returned Task comes back as object.
    /// </summary>
    private static object Private(object target, string method, params object[] arguments) =>
        target.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(target, arguments);

    /// <summary>
    /// Runs a ribbon command by its DAML id with a null parameter, as a button press does; it does
    /// not wait for any work the command starts.
    /// </summary>
    private static void Click(string damlId) => ((ICommand)FrameworkApplication.GetPlugInWrapper(damlId)).Execute(null);

    /// <summary>
    /// Polls every 50 ms up to 200 times (about 10 s) and returns without an error on timeout, so
    /// the caller's asserts report the failure.
    /// </summary>
    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// Reads the object IDs of every feature in the layer through an unfiltered search, disposing
    /// the cursor when done.
    /// </summary>
    private static Task<IReadOnlyList<long>> QueuedTaskOids(FogProProject project, string className) =>
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            using var cursor = project.FogProMap.GetFeatureLayerByClassName(className).Search();
            var oids = new List<long>();
            while (cursor.MoveNext())
            {
                oids.Add(cursor.Current.GetObjectID());
            }
            return (IReadOnlyList<long>)oids;
        });

    /// <summary>
    /// Reads only the selected rows of the layer and returns their names sorted, so the assertions
    /// do not depend on cursor order.
    /// </summary>
    private static Task<string[]> SelectedNames(FogProProject project, string className) =>
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            using var cursor = project.FogProMap.GetFeatureLayerByClassName(className).GetSelection().Search();
            var names = new List<string>();
            while (cursor.MoveNext())
            {
                names.Add(Convert.ToString(cursor.Current["Name"]));
            }
            return names.OrderBy(n => n).ToArray();
        });
}
