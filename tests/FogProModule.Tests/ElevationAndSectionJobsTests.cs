/*
 * Builds a row of four manholes and three 10 m pipes inside a small terrain raster, then drives
 * the elevation, interpolation, path-search, result-reading and section-drawing code on it through
 * the same view models, tools and pane the buttons use. MakeProject lays down the network, and
 * each test adds its own heights through TestProject.ChangeModelAsync before running a tool. The
 * section tests go through ShowSectionAsync, which sets the heights and shows the section in the
 * dock pane. They then draw into a RecordingAdapter, so the geometry can be checked as plain
 * coordinates and texts. The project, EditorManager.Manager and the result manager are shared
 * static state, so each test first replaces the current project with its own.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ValidationType = Evdania.Basestructures.Enums.ValidationType;
using Evdania.Extran.Data.DataObjects;
using Evdania.HE_Editor.Core;
using Evdania.ProgramManagement;
using FogProModule.Project;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Laengsschnitt;
using FogProModule.Laengsschnitt.Export;
using ArcGIS.Desktop.Framework;
using System.Reflection;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using WpfColor = System.Windows.Media.Color;
using Xunit;

namespace FogProModule.Tests;

/// <summary>
/// The elevation jobs (values from a terrain model, interpolation along a longitudinal section),
/// driven through the view models and the workers as the buttons call them, and the parts of the
/// longitudinal section that run without WPF: the path search callbacks the project registers for
/// the maker's dialog and the section's results read through the result server.
/// </summary>
public class ElevationAndSectionJobsTests
{
    // The terrain model: 4 columns by 1 row of 10 m cells, lower left corner at (X0, Y0).
    private const double X0 = 500000, Y0 = 5700000, Cell = 10;
    /// <summary>
    /// Cell value that WriteDgmAsync registers as the raster's no-data value; the cell under S2
    /// carries it, so S2 gets no ground level from the terrain model.
    /// </summary>
    private const short NoData = -9999;

    /// <summary>
    /// A project with manholes S1..S4 along y = 5 at x = 5, 15, 25, 35 and the pipes R1..R3
    /// between them (each 10 m long); <paramref name="more"/> sets heights.
    /// </summary>
    private static async Task<FogProProject> MakeProject(string name, Action<ExtranSystem> more = null)
    {
        // Creating a project makes it the current one, which EditorManager.Manager and the pane
        // later read.
        var project = await TestProject.CreateAsync(name);
        await TestProject.ChangeModelAsync(project, system =>
        {
            for (int i = 0; i < 4; i++)
            {
                var node = system.CreateEntity<SchachtDO>();
                node.Name = "S" + (i + 1);
                // Offsets 5, 15, 25, 35 put manhole Si at the centre of raster cell i (cells span
                // X0 + 10i to X0 + 10(i + 1)), so each manhole reads exactly one cell value.
                node.XKoordinate = X0 + 5 + Cell * i;
                node.YKoordinate = Y0 + 5;
            }
            for (int i = 0; i < 3; i++)
            {
                var pipe = system.CreateEntity<RohrDO>();
                pipe.Name = "R" + (i + 1);
                pipe.SchachtOben = "S" + (i + 1);
                pipe.SchachtUnten = "S" + (i + 2);
                // The 10 m length is what the slope, flow-time and stationing numbers below are
                // computed from, e.g. 1 % slope gives 0.1 m fall per pipe.
                pipe.Laenge = Cell;
                pipe.UpdateGeometry();
            }
            // Runs inside the same model change, after S1..S4 and R1..R3 exist, so the callback
            // can look them up by name.
            more?.Invoke(system);
        });
        return project;
    }

    /// <summary>
    /// Tests read the nullable ...0 properties through this lookup, because null there means "no
    /// value", which the expected arrays use.
    /// </summary>
    private static KnotenDO Node(FogProProject project, string name) => project.ExtranSystem.GetByName<KnotenDO>(name);

    [Fact]
    public async Task AssignElevationValues_FromTheTerrainModel_SetsMissingGroundLevelsOfTheSelection()
    {
        // GelaendemodellRasterDO.Path takes a folder, not a file, so the raster is written into
        // its own temporary folder.
        string dgmDirectory = Directory.CreateTempSubdirectory().FullName;
        // Cells: 100, NoData, 120, 130 from west to east; S3 has a ground level already, S5 lies outside.
        await WriteDgmAsync(dgmDirectory, "dgm.tif", new short[] { 100, NoData, 120, 130 });
        // A non-raster file beside the raster; the run below must still succeed, so files the tool
        // cannot open as rasters do not stop it.
        File.WriteAllText(Path.Combine(dgmDirectory, "notiz.txt"), "kein Raster");
        var project = await MakeProject("Dgm", system =>
        {
            // S3 already has a ground level, so with only missing values changed it must keep 50
            // although its cell holds 120.
            system.GetByName<SchachtDO>("S3").Gelaendehoehe = 50;
            var outside = system.CreateEntity<SchachtDO>();
            outside.Name = "S5";
            // 100 m east of X0 lies beyond the raster's 40 m width, so S5 finds no cell value.
            outside.XKoordinate = X0 + 100;
            outside.YKoordinate = Y0 + 5;
            var dgm = system.CreateEntity<GelaendemodellRasterDO>();
            dgm.Name = "DGM1";
            dgm.Path = dgmDirectory;
        });
        // R1 is selected with the manholes, so the dialog also offers pipe targets; the
        // ground-level run must only touch manholes.
        var selection = new Dictionary<Type, HashSet<int>>
        {
            [typeof(SchachtDO)] = project.ExtranSystem.GetList<SchachtDO>().Select(s => s.Id).ToHashSet(),
            [typeof(RohrDO)] = new HashSet<int> { project.ExtranSystem.GetByName<RohrDO>("R1").Id },
        };

        // The dialog as the user leaves it: ground level from the raster, half a metre above.
        var viewModel = new AssignElevationValuesToolViewModel(selection.Keys.ToHashSet(), project.ExtranSystem.GetList<GelaendemodellRasterDO>().ToHashSet());
        // The pipe inverts appear as a target only because RohrDO is among the selected types.
        Assert.Contains(viewModel.TargetTypes, t => t.Value == EAssignValueTargetTypes.Haltungssohle);
        viewModel.SelectedTargetProperty = EAssignValueTargetTypes.Gelaendehoehe;
        viewModel.SelectedSourceItem = viewModel.SourceTypes.Single(s => s.Value == EAssignValueSourceTypes.Dgm);
        viewModel.Distance = 0.5;
        // OkCommand runs without a window here, so Close gets an empty action.
        viewModel.Close = () => { };
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);

        // Options are copied from the view model as the button copies them;
        // OnlyChangeMissingValues is left at its default, so existing values are not overwritten.
        int count = await new AssignElevationValuesTool(project)
        {
            SelectedIdsByType = selection,
            OverwriteExistingValues = !viewModel.OnlyChangeMissingValues,
            TargetPropertyType = viewModel.SelectedTargetProperty,
            SourcePropertyType = viewModel.SelectedSourceProperty,
            DgmRaster = viewModel.SelectedDgmRaster,
            RelationType = viewModel.SelectedRelationType,
            Distance = viewModel.Distance
        }.ExecuteAsync();

        // Two ground levels change. S1 gets its cell value 100 + 0.5 = 100.5 and S4 gets 130 + 0.5
        // = 130.5. S2 stays null because its cell is no-data, S3 keeps 50 and S5 has no cell.
        Assert.Equal(2, count);
        Assert.Equal(new double?[] { 100.5, null, 50, 130.5, null }, new[] { "S1", "S2", "S3", "S4", "S5" }.Select(n => Node(project, n).Gelaendehoehe0));
    }

    [Fact]
    public async Task AssignElevationValues_PipeInvertsFromNodesAndAMissingTerrainFolder()
    {
        // Only S1 and S2 have inverts, and R2's upper end already has 99, so most pipe ends have
        // either no source or an existing value.
        var project = await MakeProject("Sohlen", system =>
        {
            system.GetByName<SchachtDO>("S1").Sohlhoehe = 101;
            system.GetByName<SchachtDO>("S2").Sohlhoehe = 100;
            system.GetByName<RohrDO>("R2").SohlhoeheOben = 99;
            var dgm = system.CreateEntity<GelaendemodellRasterDO>();
            dgm.Name = "Weg";
            // A folder that does not exist, used by the second run to show that the folder is
            // checked before any value is written.
            dgm.Path = "/nicht/vorhanden";
        });
        var pipes = new Dictionary<Type, HashSet<int>> { [typeof(RohrDO)] = project.ExtranSystem.GetList<RohrDO>().Select(r => r.Id).ToHashSet() };

        // Pipe inverts 0.2 m below the node inverts; ends whose node has no invert, or that have a value, stay.
        int count = await new AssignElevationValuesTool(project)
        {
            SelectedIdsByType = pipes, OverwriteExistingValues = false, TargetPropertyType = EAssignValueTargetTypes.Haltungssohle,
            SourcePropertyType = EAssignValueSourceTypes.Sohlhoehe, DgmRaster = null, RelationType = EAssignValueRelationTypes.DistanceBelow, Distance = 0.2
        }.ExecuteAsync();

        // The count is of values, not pipes: R1's two ends are both set (S1 101 − 0.2 = 100.8, S2
        // 100 − 0.2 = 99.8). R2's upper end keeps 99, R2's lower end and R3 have nodes without
        // inverts.
        Assert.Equal(2, count);
        var r1 = project.ExtranSystem.GetByName<RohrDO>("R1");
        var r2 = project.ExtranSystem.GetByName<RohrDO>("R2");
        Assert.Equal((100.8, 99.8), (r1.SohlhoeheOben, r1.SohlhoeheUnten));
        Assert.Equal(99, r2.SohlhoeheOben);
        // The nullable view of R2's lower invert shows that nothing was written there, not even a
        // default.
        Assert.Null(r2.SohlhoeheUntenNullable);

        // A terrain model whose folder is gone stops the run before anything changes.
        var nodes = new Dictionary<Type, HashSet<int>> { [typeof(SchachtDO)] = project.ExtranSystem.GetList<SchachtDO>().Select(s => s.Id).ToHashSet() };
        // OverwriteExistingValues is true here, so only the missing folder can explain why S1's
        // invert of 101 survives.
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() => new AssignElevationValuesTool(project)
        {
            SelectedIdsByType = nodes, OverwriteExistingValues = true, TargetPropertyType = EAssignValueTargetTypes.Sohlhoehe,
            SourcePropertyType = EAssignValueSourceTypes.Dgm, DgmRaster = project.ExtranSystem.GetByName<GelaendemodellRasterDO>("Weg"),
            RelationType = EAssignValueRelationTypes.Equal, Distance = 0
        }.ExecuteAsync());
        Assert.Equal(101, Node(project, "S1").Sohlhoehe0);
    }

    [Fact]
    public async Task InterpolateElevations_BetweenFirstAndLast_ValidatesOnACopyThenWrites()
    {
        // Only the path's end nodes carry inverts, 100 at S1 and 97 at S4; S2 and S3 are to be
        // interpolated.
        var project = await MakeProject("Interpolieren", system =>
        {
            system.GetByName<SchachtDO>("S1").Sohlhoehe = 100;
            system.GetByName<SchachtDO>("S4").Sohlhoehe = 97;
        });
        // BeetweenFirstAndLast is the enum member as it is spelled.
        var tool = FromDialog(project, EInterpolationTargetTypes.Schachtsohle, EInterpolationModes.BeetweenFirstAndLast);

        // ValidateExecution runs the interpolation on a copy and returns its findings; the project
        // itself must stay as it was.
        var findings = tool.ValidateExecution();

        // The dry run changes nothing in the project.
        Assert.Null(Node(project, "S2").Sohlhoehe0);
        // The comparison with ValidationType.Error catches any error-level finding, not only plain
        // errors.
        Assert.DoesNotContain(findings, f => f.Typ >= ValidationType.Error);

        await tool.ExecuteAsync();

        // The 3 m drop is spread by distance along the 30 m path: 1 m per 10 m pipe, giving 99 at
        // S2 and 98 at S3.
        Assert.Equal(new double?[] { 100, 99, 98, 97 }, new[] { "S1", "S2", "S3", "S4" }.Select(n => Node(project, n).Sohlhoehe0));
    }

    [Fact]
    public async Task InterpolateElevations_PipeInvertsBetweenFirstAndLast_TakeThePathEndsWhicheverWayThePipesRun()
    {
        // R1 runs against the path (S2 to S1); its end at S1 and R3's end at S4 are the support values.
        var project = await MakeProject("HaltungenZwischen", system =>
        {
            // R1 is turned round so its lower end lies at S1; that end's 100 is the support value
            // at the path start.
            var r1 = system.GetByName<RohrDO>("R1");
            (r1.SchachtOben, r1.SchachtUnten, r1.SohlhoeheUnten) = ("S2", "S1", 100);
            r1.UpdateGeometry();
            // R3's lower end lies at S4, so 97 is the support value at the path end.
            system.GetByName<RohrDO>("R3").SohlhoeheUnten = 97;
        });
        var tool = FromDialog(project, EInterpolationTargetTypes.Haltungssohle, EInterpolationModes.BeetweenFirstAndLast);

        Assert.DoesNotContain(tool.ValidateExecution(), f => f.Typ >= ValidationType.Error);
        await tool.ExecuteAsync();

        var pipes = new[] { "R1", "R2", "R3" }.Select(n => project.ExtranSystem.GetByName<RohrDO>(n)).ToList();
        // Read by station, S2 (10 m) gets 99 and S3 (20 m) gets 98. R1's upper end is at S2, so it
        // reads 99 while its lower end keeps 100; R2 runs 99 to 98 and R3 runs 98 to 97.
        Assert.Equal(new[] { 99.0, 100, 99, 98, 98, 97 }, pipes.SelectMany(r => new[] { r.SohlhoeheOben, r.SohlhoeheUnten }));
    }

    [Fact]
    public async Task InterpolateElevations_PipeSlope_FallsFromTheFirstPipeAndLowersTheNodes()
    {
        // Only R1's upper invert is given; the slope mode continues the pipe line from there.
        var project = await MakeProject("Gefaelle", system => system.GetByName<RohrDO>("R1").SohlhoeheOben = 100);
        // 1.0 is a percentage, so each 10 m pipe falls 0.1 m.
        var tool = FromDialog(project, EInterpolationTargetTypes.Haltungssohle, EInterpolationModes.SetPipeSlope, 1.0);

        Assert.DoesNotContain(tool.ValidateExecution(), f => f.Typ >= ValidationType.Error);
        await tool.ExecuteAsync();

        var pipes = new[] { "R1", "R2", "R3" }.Select(n => project.ExtranSystem.GetByName<RohrDO>(n)).ToList();
        // Each pipe starts where the previous one ended: 100 to 99.9, 99.9 to 99.8, 99.8 to 99.7.
        Assert.Equal(new[] { 100, 99.9, 99.9, 99.8, 99.8, 99.7 }, pipes.SelectMany(r => new[] { r.SohlhoeheOben, r.SohlhoeheUnten }));
        // The start node keeps its value; the others take the lowest pipe end at them.
        Assert.Equal(new double?[] { null, 99.9, 99.8, 99.7 }, new[] { "S1", "S2", "S3", "S4" }.Select(n => Node(project, n).Sohlhoehe0));
    }

    /// <summary>
    /// The dialog as the user leaves it (pipe slope only for pipe inverts), then the tool as the
    /// button builds it, on the whole section S1..S4.
    /// </summary>
    private static InterpolateElevationsTool FromDialog(FogProProject project, EInterpolationTargetTypes target, EInterpolationModes mode, double slope = 0)
    {
        // Both manholes and pipes are passed as types, so the dialog offers both manhole and pipe
        // targets.
        var viewModel = new InterpolateElevationValuesToolViewModel(new HashSet<Type> { typeof(SchachtDO), typeof(RohrDO) }, false)
        {
            SelectedTargetProperty = target,
            SelectedMode = mode,
            PipeSlopeInPercent = slope,
            Close = () => { },
        };
        // DialogResult is only true if the dialog accepted its settings, so an invalid combination
        // fails here before the tool is built.
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);
        // The tool processes every manhole and pipe, with the full path S1..S4, so all
        // interpolated values come from the two support values.
        return new InterpolateElevationsTool(project)
        {
            ElementsToProcess = project.ExtranSystem.GetList<ElementDO>(e => e is SchachtDO || e is RohrDO).ToHashSet(),
            Laengsschnittpfad = Path4(),
            InterpolationMode = viewModel.SelectedMode,
            TargetProperty = viewModel.SelectedTargetProperty,
            ApplyPipeSlopeAlsoToNodes = viewModel.ApplyPipeSlopeAlsoToNodes,
            PipeSlopeInPercent = viewModel.PipeSlopeInPercent,
            PipeSlopeOrientationLeftToRight = viewModel.PipeSlopeOrientationLeftToRight,
        };
    }

    [Fact]
    public async Task InterpolateElevations_TooFewValuesOrNoTarget_IsAnError()
    {
        // One node value cannot define a line, so validation must fail before anything runs.
        var project = await MakeProject("ZuWenig", system => system.GetByName<SchachtDO>("S1").Sohlhoehe = 100);
        var tool = new InterpolateElevationsTool(project)
        {
            ElementsToProcess = project.ExtranSystem.GetList<KnotenDO>().Cast<ElementDO>().ToHashSet(),
            Laengsschnittpfad = Path4(),
            InterpolationMode = EInterpolationModes.MissingValuesFromExistingValues,
            TargetProperty = EInterpolationTargetTypes.Schachtsohle,
        };

        var findings = tool.ValidateExecution();
        // The first finding is the error, and its message names the lack of node values.
        Assert.Equal(ValidationType.Error, findings[0].Typ);
        Assert.Equal(Properties.Resources.ZuWenigeKnotenwerteZumInterpolieren, findings[0].Message);

        // With no target nothing can be interpolated; Single also checks that this is then the
        // only error-level finding.
        tool.TargetProperty = EInterpolationTargetTypes.None;
        Assert.Equal(Properties.Resources.KeineWerteInterpoliert, tool.ValidateExecution().Single(f => f.Typ >= ValidationType.Error).Message);
    }

    [Fact]
    public async Task Laengsschnitt_PathSearchCallbacksOfTheProject_WalkTheNetwork()
    {
        var project = await MakeProject("Pfad", system =>
        {
            // The extra pipe from S2 to S4 gives S2 three connected links, so the "other links"
            // lists differ from the path's own pipes.
            var side = system.CreateEntity<RohrDO>();
            side.Name = "Seite";
            side.SchachtOben = "S2";
            side.SchachtUnten = "S4";
        });
        // The owner the project registers for the maker's longitudinal section dialog.
        var context = (LaengsschnittContext)EditorManager.Manager.GetAdditionalViewModelContext(typeof(GipsLaengsschnittDO));
        // The callbacks under test are the ones the project registers for GipsLaengsschnittDO; the
        // section dialog reaches the network only through them.
        var owner = context.LaengsschnittNetzansicht;

        var s2 = owner.GetNetzansichtNode("S2");
        var r1 = owner.GetNetzansichtLink("R1");
        Assert.Equal(("S1", "S2"), (r1.NameOben, r1.NameUnten));
        // Passing R1 excludes the link the search arrived by; sorting makes the check independent
        // of the order the links come back in.
        Assert.Equal(new[] { "R2", "Seite" }, owner.GetAllOtherLinksOfNode(s2, r1).OrderBy(n => n));
        Assert.Equal(new[] { "R1", "R2", "Seite" }, owner.GetAllOtherLinksOfNode(s2, null).OrderBy(n => n));
        // Without a node every conduit of the model is offered; unknown names give nothing.
        Assert.Equal(new[] { "R1", "R2", "R3", "Seite" }, owner.GetAllOtherLinksOfNode(null, null).OrderBy(n => n));
        // S1 is a manhole name, so asking for it as a link gives null rather than an exception.
        Assert.Null(owner.GetNetzansichtLink("S1"));
        Assert.Null(owner.GetNetzansichtNode("Fehlt"));
    }

    [Fact]
    public async Task LaengsschnittResults_AreReadFromTheResultServerPerRun()
    {
        string server = Environment.GetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable);
        // A non-empty value already in the environment is kept; null or empty falls back to the
        // server library next to the test binaries. The original value is restored in the finally
        // block.
        Environment.SetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable, server is { Length: > 0 } ? server : Path.Combine(AppContext.BaseDirectory, "HE-ViewerSrv.dll"));
        var manager = ResultManager.ResultManager.Manager;
        try
        {
            // The section's table has result columns; run 2 has levels 1 m higher and half the
            // full-flow velocities.
            var (project, pane) = await ShowSectionAsync("LsErgebnis", reopen: true,
                schriftband: "e_Bezeichnung;e_Haltungsbezeichnung;e_Fliesszeit;e_Wasserstand_1D_Maximum");
            // Both runs share the same rows; the second only shifts every max level up by 1 m and
            // halves every full-flow velocity.
            string database = CreateResultDatabase();
            string lauf2 = CreateResultDatabase("UPDATE LAU_MAX_EL SET WASSERSTANDOBEN = WASSERSTANDOBEN + 1, WASSERSTANDUNTEN = WASSERSTANDUNTEN + 1;"
                + "UPDATE ROHR SET GESCHWINDIGKEITVOLLFUELLUNG = GESCHWINDIGKEITVOLLFUELLUNG / 2;");
            // Both databases are opened on the server before results are read, since each run
            // refers to its database by path.
            await manager.Client.OpenDb(database);
            await manager.Client.OpenDb(lauf2);
            // Keys 1 and 2 are the run numbers; GetRohrResults and GetWasserstaendeAll return
            // dictionaries keyed by them.
            var section = new GipsLaengsschnittDO { Pfad = Path4() };
            section.Rechenlaeufe[1] = new GipsLaengsschnittRechenlauf { Ergebnisdatenbank = database, Schriftband = true };
            section.Rechenlaeufe[2] = new GipsLaengsschnittRechenlauf { Ergebnisdatenbank = lauf2, Schriftband = true };
            var wrapper = new Laengsschnitt.Drawing.GipsLaengsschnittDOWrapper(section, project.ExtranSystem);
            var accessor = new Laengsschnitt.GrpcLaengsschnittResultAccessor();
            // The accessor must know the section before ReadResults asks it for values along the
            // section's path.
            accessor.SetLaengsschnitt(wrapper);

            var results = new Laengsschnitt.EvdaniaLaengsschnittResultsManager(wrapper, accessor);
            await results.ReadResults();

            var pipe = (string name) => project.ExtranSystem.GetByName<KanteDO>(name);
            // Peak flow is the same 0.6 in both runs because the second database changes only
            // levels and velocities.
            Assert.Equal(new Dictionary<int, double> { [1] = 0.6, [2] = 0.6 }, results.GetRohrResults(pipe("R1"), EEvdaniaLaengsschnittColumns.Durchfluss));
            // Dry-weather flow and velocity each come from their own column, also through the table's minimum velocity.
            Assert.Equal(0.01, results.GetRohrResults(pipe("R1"), EEvdaniaLaengsschnittColumns.DURCHFLUSSTROCKEN)[1]);
            // 0.5 is R1's GESCHWINDIGKEITTROCKEN in the ROHR table, reached here through the
            // minimum-velocity column.
            Assert.Equal(0.5, results.GetRohrResults(pipe("R1"), EEvdaniaLaengsschnittColumns.e_Geschwindigkeit_Min)[1]);
            // Flow times add up along the path: 10 m at 2 m/s, then 10 m at 1 m/s (run 2: half as fast).
            Assert.Equal(new Dictionary<int, double> { [1] = 15, [2] = 30 }, results.GetRohrResults(pipe("R2"), EEvdaniaLaengsschnittColumns.FLIESSZEITMAXQVOLL));
            // R3 has a ROHR row but no LAU_MAX_EL row, so it gets an empty dictionary rather than
            // zeros.
            Assert.Empty(results.GetRohrResults(pipe("R3"), EEvdaniaLaengsschnittColumns.Durchfluss));
            // Node levels come from the pipe ends; S2 is the lower end of R1.
            Assert.Equal(98.5, results.GetWasserstaendeAll(Node(project, "S2"), EEvdaniaLaengsschnittColumns.WASSERSTANDOBEN)[1]);
            // 98.55 is R1's upper-end level in the dry-weather table, and S1 is R1's upper end.
            Assert.Equal(98.55, results.GetWasserstaendeAll(Node(project, "S1"), EEvdaniaLaengsschnittColumns.WASSERSTANDTROCKENOBEN)[1]);

            // The pane's table shows the values of both runs in its result columns.
            pane.Laengsschnitt.Rechenlaeufe = section.Rechenlaeufe;
            var drawing = new RecordingAdapter();
            // In the table each cell shows run 1 / run 2. Flow time is 5 s / 10 s after R1 and 15
            // s / 30 s after R2. Levels are R1's 99.0 and 98.5, plus 1 m in run 2.
            Assert.True(await pane.DrawLaengsschnitt(drawing, 1000, 600));
            // Levels with the decimals and title of the column table configuration that ships.
            Assert.Subset(drawing.Texts.Select(t => t.Text).ToHashSet(), new[] { "00:00:05 / 00:00:10", "00:00:15 / 00:00:30",
                $"{99.0:N2} / {100.0:N2}", $"{98.5:N2} / {99.5:N2}", "Wasserstand maximal [m]" }.ToHashSet());
        }
        finally
        {
            // Runs even when an assertion fails, so the server connection opened for this test is
            // closed with it.
            manager.CloseServerConnection();
            Environment.SetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable, server);
        }
    }

    /// <summary>
    /// A result database as the replacement server reads it, with EXTRAN results for R1 and R2;
    /// <paramref name="aenderung"/> is SQL run on it afterwards.
    /// </summary>
    private static string CreateResultDatabase(string aenderung = "")
    {
        // Every call gets its own temporary folder, so two databases can share the file name.
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Lauf1.idbr");
        // With pooling off, disposing the connection releases the file before the server opens it.
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={path};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        // Velocities are chosen for the flow-time numbers: R1 2.0 and R2 1.0 at full flow. Only R1
        // and R2 have max results, and only R1 has dry-weather levels. The change SQL is appended
        // so its UPDATEs run after the INSERTs in the same batch.
        command.CommandText = """
            CREATE TABLE ResultTypes (Name TEXT);
            INSERT INTO ResultTypes VALUES ('EXTRAN');
            CREATE TABLE ROHR (ID INTEGER, NAME TEXT, LAENGE REAL, SCHACHTOBEN TEXT, SCHACHTUNTEN TEXT, GEOMETRIE1 REAL,
                DURCHFLUSSVOLLFUELLUNG REAL, GESCHWINDIGKEITVOLLFUELLUNG REAL, DURCHFLUSSTROCKEN REAL, GESCHWINDIGKEITTROCKEN REAL);
            INSERT INTO ROHR VALUES (1, 'R1', 10, 'S1', 'S2', 0.3, 0.1, 2.0, 0.01, 0.5), (2, 'R2', 10, 'S2', 'S3', 0.3, 0.1, 1.0, 0.01, 0.25),
                (3, 'R3', 10, 'S3', 'S4', 0.3, 0.1, 1.0, 0.01, 0.5);
            CREATE TABLE SCHACHT (NAME TEXT, SOHLHOEHE REAL, GELAENDEHOEHE REAL, WASSERSTANDTROCKEN REAL);
            CREATE TABLE LAU_MAX_EL (ID INTEGER, KANTE TEXT, GESCHWINDIGKEIT REAL, DURCHFLUSS REAL, WASSERSTANDOBEN REAL, WASSERSTANDUNTEN REAL,
                RELATIVOBEN REAL, RELATIVUNTEN REAL, ISTSONDERBAUWERK INTEGER);
            INSERT INTO LAU_MAX_EL VALUES (1, 'R1', 1.5, 0.6, 99.0, 98.5, 0.5, 0.4, 0), (2, 'R2', 1.2, 0.7, 98.5, 98.0, 0.4, 0.3, 0);
            CREATE TABLE TROCKENWETTERWERTHALTUNGEN_EXT2 (NAME TEXT, RELATIVOBEN REAL, RELATIVUNTEN REAL, WASSERSTANDOBEN REAL, WASSERSTANDUNTEN REAL);
            INSERT INTO TROCKENWETTERWERTHALTUNGEN_EXT2 VALUES ('R1', 0.05, 0.04, 98.55, 98.14);
            """ + aenderung;
        // One ExecuteNonQuery runs the whole multi-statement text, including the appended change.
        command.ExecuteNonQuery();
        return path;
    }

    /// <summary>
    /// The whole chain S1-R1-S2-R2-S3-R3-S4, built from the first link and two appended links.
    /// </summary>
    private static GipsLaengsschnittPfad Path4()
    {
        var path = new GipsLaengsschnittPfad();
        path.AddFirstLink("S1", "R1", "S2");
        path.AddLink(false, "S3", "R2");
        path.AddLink(false, "S4", "R3");
        return path;
    }

    private static async Task WriteDgmAsync(string directory, string fileName, short[] cells)
    {
        // A one-band 16-bit signed template is made by geoprocessing first; its raster is then
        // resized and filled, which keeps -9999 and the short cell values representable.
        string templateDirectory = Directory.CreateTempSubdirectory().FullName;
        var result = await Geoprocessing.ExecuteToolAsync("management.CreateRasterDataset", Geoprocessing.MakeValueArray(
            templateDirectory, "template.tif", Cell, "16_BIT_SIGNED", SpatialReferenceBuilder.CreateSpatialReference(25832), 1));
        Assert.False(result.IsFailed);
        using var templateStore = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(templateDirectory), FileSystemDatastoreType.Raster));
        using var template = templateStore.OpenDataset<RasterDataset>("template.tif");
        // A full raster taken from the template can be given any size and extent before it is
        // written out.
        using var raster = template.CreateFullRaster();
        raster.SetWidth(cells.Length);
        raster.SetHeight(1);
        // The extent is width n·10 m by 10 m from (X0, Y0), so with 4 cells, cell i covers X0 +
        // 10i to X0 + 10(i + 1) and contains manhole Si.
        raster.SetExtent(EnvelopeBuilderEx.CreateEnvelope(X0, Y0, X0 + cells.Length * Cell, Y0 + Cell, SpatialReferenceBuilder.CreateSpatialReference(25832)));
        raster.SetNoDataValue(NoData);
        // One cursor block covers the whole one-row raster, so a single pixel write fills every
        // cell.
        using var cursor = raster.CreateCursor(cells.Length, 1);
        var block = cursor.Current;
        // Indexed as [column, row], the layout SetPixelData is given here.
        var values = new short[cells.Length, 1];
        for (int x = 0; x < cells.Length; x++)
        {
            values[x, 0] = cells[x];
        }
        // Band 0 is the only band the template was created with.
        block.SetPixelData(0, values);
        raster.Write(0, 0, block);
        using var store = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(directory), FileSystemDatastoreType.Raster));
        // The dataset returned by SaveAs is not used, so it is disposed straight away.
        raster.SaveAs(fileName, store, "TIFF").Dispose();
    }

    /// <summary>
    /// The section S1-R1-S2-R2-S3 (inverts 100..98, ground and covers 3 m higher, pipes falling
    /// 1 m) with a table of names, stationing, inverts, covers and pipe names (or the columns given),
    /// shown in the pane as the maker's dialog asks for it; <paramref name="reopen"/> saves and
    /// opens the new project before, which starts the result server.
    /// </summary>
    private static async Task<(FogProProject Project, LaengsschnittViewModel Pane)> ShowSectionAsync(string name, double laengeTextVersteckt = 0,
        string schriftband = "e_Bezeichnung;e_Sohlhoehe;e_Deckelhoehe;e_Haltungsbezeichnung", bool reopen = false)
    {
        var project = await MakeProject(name);
        // Reopening happens before the heights are set, so they are set in the reopened project
        // the result server was started for.
        if (reopen)
        {
            project = await TestProject.SaveAndReopenAsync();
        }
        await TestProject.ChangeModelAsync(project, system =>
        {
            for (int i = 0; i < 4; i++)
            {
                var node = system.GetByName<SchachtDO>("S" + (i + 1));
                // Inverts 100, 99, 98, 97 and covers 3 m higher, so in the drawing the shaft
                // height divided by 3 gives the scale for one metre.
                node.Sohlhoehe = 100 - i;
                node.Deckelhoehe = node.Gelaendehoehe = 103 - i;
            }
            for (int i = 0; i < 3; i++)
            {
                var pipe = system.GetByName<RohrDO>("R" + (i + 1));
                pipe.SohlhoeheOben = 100 - i;
                // Each pipe runs from its upper manhole's invert to the next one's, falling 1 m
                // over 10 m.
                pipe.SohlhoeheUnten = 99 - i;
            }
            var section = system.CreateEntity<GipsLaengsschnittDO>();
            section.Name = "LS1";
            // The section stops at S3, so R3 and S4 exist in the model but must not appear in the
            // drawing or the selection.
            section.Pfad.AddFirstLink("S1", "R1", "S2");
            section.Pfad.AddLink(false, "S3", "R2");
            // The configuration every project gets.
            var konfiguration = system.GetFirst<EvdaniaLaengsschnittKonfigurationDO>();
            konfiguration.SchriftbandEintraege = schriftband;
            // Default 0 hides no table text; a large value hides the texts of every element
            // shorter than it.
            konfiguration.LaengeTextVersteckt = laengeTextVersteckt;
        });
        var context = (LaengsschnittContext)EditorManager.Manager.GetAdditionalViewModelContext(typeof(GipsLaengsschnittDO));
        // Shown by the id of the one section in the model, as the section dialog asks for it.
        context.LaengsschnittNetzansicht.ShowLaengsschnitt(project.ExtranSystem.GetFirst<GipsLaengsschnittDO>().Id, TypLaengsschnitt.Standard);
        // The view model is fetched by its pane id, the same pane the section was just shown in.
        return (project, (LaengsschnittViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_Laengsschnitt_Pane1"));
    }

    [Fact]
    public async Task Laengsschnitt_ShownInThePane_IsDrawnAlongTheStations()
    {
        var (_, pane) = await ShowSectionAsync("LsZeichnung",
            schriftband: "e_Bezeichnung;e_Sohlhoehe;e_Deckelhoehe;e_Haltungsbezeichnung;e_Gefaelle_in_Prozent");
        Assert.True(pane.IsVisible);
        Assert.Equal("LS1", pane.Laengsschnitt.Name);

        var drawing = new RecordingAdapter();
        Assert.True(await pane.DrawLaengsschnitt(drawing, 1000, 600));
        Assert.True(drawing.Finished);

        // One shaft per manhole, equally spaced along the stations, from invert up to cover.
        var shafts = drawing.Polylines.Where(p => p.Entity is SchachtDO).ToList();
        Assert.Equal(new[] { "S1", "S2", "S3" }, shafts.Select(p => p.Entity.Name));
        // A shaft's centre is the middle of its polyline's x-range, and its invert and cover are
        // the lowest and highest y.
        double[] x = shafts.Select(p => (p.Points.Min(v => v.X) + p.Points.Max(v => v.X)) / 2).ToArray();
        double[] sohle = shafts.Select(p => p.Points.Min(v => v.Y)).ToArray();
        double[] deckel = shafts.Select(p => p.Points.Max(v => v.Y)).ToArray();
        // Station is the drawing distance for 10 m of stationing, and metre is the drawing height
        // for 1 m of elevation, derived from S1's 3 m shaft.
        double station = x[1] - x[0], metre = (deckel[0] - sohle[0]) / 3;
        Assert.True(station > 0 && metre > 0);
        for (int i = 1; i < 3; i++)
        {
            // Equal 10 m pipes must give equal spacing; the tolerance is six decimal places.
            Assert.Equal(station, x[i] - x[i - 1], 6);
            Assert.Equal(metre, sohle[i - 1] - sohle[i], 6);
            Assert.Equal(3 * metre, deckel[i] - sohle[i], 6);
        }
        // The pipe's invert runs from shaft to shaft.
        var r2 = drawing.Lines.First(l => l.Entity?.Name == "R2");
        // R2 is drawn from S2's invert (99) to S3's invert (98), using the shaft coordinates found
        // above.
        Assert.Equal((x[1], sohle[1], x[2], sohle[2]), (r2.Start.X, r2.Start.Y, r2.End.X, r2.End.Y));

        // The table: node names upright at the nodes' stations, stationing, inverts, covers, pipe names.
        var names = new[] { "S1", "S2", "S3" }.Select(n => drawing.Texts.Single(t => t.Text == n)).ToList();
        // 90 means the node names are written upright.
        Assert.All(names, t => Assert.Equal(90, t.Angle));
        Assert.Equal(station, names[2].At.X - names[1].At.X, 6);
        var texts = drawing.Texts.Select(t => t.Text).ToHashSet();
        // "20.00" is S3's stationing; 100 and 98 are S1's and S3's inverts, 103 and 101 their
        // covers. Values are formatted with the current culture, as the drawing formats them.
        Assert.Subset(texts, new[] { "R1", "R2", 20.0.ToString("N"), 100.0.ToString(), 98.0.ToString(), 103.0.ToString(), 101.0.ToString() }.ToHashSet());
        Assert.DoesNotContain("R3", texts);
        // Each pipe's slope in percent (1 m over 10 m), beside S2's stationing 10.00.
        Assert.Equal(3, drawing.Texts.Count(t => t.Text == 10.0.ToString("N2")));
    }

    [Fact]
    public async Task Laengsschnitt_ElementsShorterThanConfigured_KeepTheirTableEmpty()
    {
        // 1000 is longer than every 10 m element, so all table texts are hidden while the shafts
        // are still drawn.
        var (_, pane) = await ShowSectionAsync("LsKurz", laengeTextVersteckt: 1000);
        var drawing = new RecordingAdapter();

        Assert.True(await pane.DrawLaengsschnitt(drawing, 1000, 600));

        Assert.Equal(3, drawing.Polylines.Count(p => p.Entity is SchachtDO));
        Assert.DoesNotContain(drawing.Texts, t => t.Text is "S1" or "R1" or "R2");
    }

    [Fact]
    public async Task Laengsschnitt_WithoutCoverOrGroundLevels_IsStillDrawn()
    {
        var (project, pane) = await ShowSectionAsync("LsOhneDeckel");
        // Cover and ground levels are cleared after the section is shown, so the drawing has to
        // cope with nulls in a section already on screen.
        await TestProject.ChangeModelAsync(project, system =>
        {
            foreach (var node in system.GetList<SchachtDO>())
            {
                node.Deckelhoehe0 = node.Gelaendehoehe0 = null;
            }
        });
        var drawing = new RecordingAdapter();

        Assert.True(await pane.DrawLaengsschnitt(drawing, 1000, 600));

        Assert.Subset(drawing.Texts.Select(t => t.Text).ToHashSet(), new HashSet<string> { "S1", "S2", "S3", "R1", "R2" });
    }

    [Fact]
    public async Task LaengsschnittKonfiguration_ChangedInAnOperation_IsSavedWithTheProject()
    {
        var project = await TestProject.CreateAsync("LsKonfiguration");
        await TestProject.ChangeModelAsync(project, system =>
            system.GetFirst<EvdaniaLaengsschnittKonfigurationDO>().SchriftbandEintraege = "e_Bezeichnung;e_Sohlhoehe");

        // SaveAndReopenAsync returns a fresh project, so the value read below comes from storage,
        // not from memory.
        project = await TestProject.SaveAndReopenAsync();

        Assert.Equal("e_Bezeichnung;e_Sohlhoehe", project.ExtranSystem.GetFirst<EvdaniaLaengsschnittKonfigurationDO>().SchriftbandEintraege);
    }

    [Fact]
    public async Task Laengsschnitt_MapSelection_IsMirroredIntoThePaneForTheSectionsElementsOnly()
    {
        var (project, pane) = await ShowSectionAsync("LsAuswahl");
        var system = project.ExtranSystem;

        // R3 and S4 are not part of the section.
        await project.FogProMap.SelectElements(new List<ModellObjektDO>
        {
            system.GetByName<RohrDO>("R2"), system.GetByName<RohrDO>("R3"), system.GetByName<SchachtDO>("S3"), system.GetByName<SchachtDO>("S4")
        });
        // The pane rebuilds its list after each layer's change, on pool threads here (no UI thread
        // orders them), so the names are compared once it has settled, without repeats.
        var names = () => pane.SelectedElementsOnMap.ToList().Select(e => e.Name).Distinct().OrderBy(n => n).ToList();
        // Up to 100 × 20 ms, about 2 s, for the pane to show both section elements before the
        // final comparison.
        for (int i = 0; i < 100 && names().Count < 2; i++)
        {
            await Task.Delay(20);
        }

        // Only R2 and S3 remain, as R3 and S4 lie outside the section, and Distinct drops the
        // repeats from the list being rebuilt.
        Assert.Equal(new[] { "R2", "S3" }, names());
    }

    [Fact]
    public async Task Laengsschnitt_CrossingPipe_IsDrawnAsItsCrossSectionAtItsInvertThere()
    {
        var (project, pane) = await ShowSectionAsync("LsKreuzung");
        await TestProject.ChangeModelAsync(project, system =>
        {
            // Q crosses R1 at 0.7 of its length and a third along itself (inverts 99.6 to 99.0,
            // so 99.4 there); T only leaves the section's shaft S2.
            foreach (var (name, x, y) in new[] { ("K1", 12.0, -5.0), ("K2", 12.0, 25.0), ("K3", 15.0, -10.0) })
            {
                // K1 (12, −5) and K2 (12, 25) make Q a line at x = 12, crossing R1, which runs
                // from x = 5 to 15 at y = 5. K3 is only T's far end.
                var node = system.CreateEntity<SchachtDO>();
                (node.Name, node.XKoordinate, node.YKoordinate) = (name, X0 + x, Y0 + y);
            }
            foreach (var (name, oben, unten) in new[] { ("Q", "K1", "K2"), ("T", "S2", "K3") })
            {
                var pipe = system.CreateEntity<RohrDO>();
                (pipe.Name, pipe.SchachtOben, pipe.SchachtUnten) = (name, oben, unten);
                (pipe.SohlhoeheOben, pipe.SohlhoeheUnten, pipe.Geometrie1) = (99.6, 99.0, 0.4);
                // Geometrie1 0.4 is the pipe's diameter, as the ellipse's size shows.
                pipe.UpdateGeometry();
            }
        });
        var drawing = new RecordingAdapter();

        Assert.True(await pane.DrawLaengsschnitt(drawing, 1000, 600));

        // Shafts S1 and S2: 10 m apart, S1's invert at 100 and its cover 3 m higher.
        var shafts = drawing.Polylines.Where(p => p.Entity is SchachtDO).Take(2).Select(p => p.Points).ToList();
        double[] mitte = shafts.Select(p => (p.Min(v => v.X) + p.Max(v => v.X)) / 2).ToArray();
        // station is the drawing width of 10 m; sohle1 is S1's invert of 100 m.
        double x1 = mitte[0], station = mitte[1] - mitte[0];
        double sohle1 = shafts[0].Min(v => v.Y), metre = (shafts[0].Max(v => v.Y) - sohle1) / 3;
        // T ends in the section's shaft S2 without crossing a pipe, so Q is the only pipe drawn as
        // a cross-section.
        var ellipse = Assert.Single(drawing.Ellipses);
        // (12 − 5) / 10 = 0.7 of R1's length, so 0.7 of a station to the right of S1.
        Assert.Equal(x1 + 0.7 * station, ellipse.X, 6);
        // Q's invert there is 99.4. The ellipse centre is half the diameter higher, 99.6, which is
        // 0.4 m below S1's invert of 100.
        Assert.Equal(sohle1 - 0.4 * metre, ellipse.Y, 6);
        // The full 0.4 m diameter is scaled like stationing (0.4 / 10 of a station) across and
        // like elevation down.
        Assert.Equal(0.04 * station, ellipse.DX, 6);
        Assert.Equal(0.4 * metre, ellipse.DY, 6);
    }

    /// <summary>
    /// Records what the section draws; a text measures 0.6 of the font size per character and
    /// one font size high.
    /// </summary>
    private sealed class RecordingAdapter : IEvdaniaLaengsschnittDrawingAdapter, IEvdaniaLaengsschnittMeasureAdapter
    {
        /// <summary>
        /// Each drawn element is stored with the model object passed with it, so tests can find
        /// shafts and pipes by entity.
        /// </summary>
        public List<(Vector3D Start, Vector3D End, EvdaniaObjektDO Entity)> Lines { get; } = new();
        public List<(List<Vector3D> Points, EvdaniaObjektDO Entity)> Polylines { get; } = new();
        public List<(Vector3D At, string Text, int Angle)> Texts { get; } = new();
        public List<(double X, double Y, double DX, double DY)> Ellipses { get; } = new();
        public bool Finished { get; private set; }

        /// <summary>
        /// The adapter also measures its own texts, so the section's layout uses the fixed text
        /// sizes below.
        /// </summary>
        public IEvdaniaLaengsschnittMeasureAdapter MeasureAdapter => this;
        public string DisplayName => "Test";
        public bool IsDefault => false;
        /// <summary>
        /// Setup, SetFont and DrawHatch record nothing; the tests only check lines, polylines,
        /// texts and ellipses.
        /// </summary>
        public void Setup(ExtranSystem extranSystem, GipsLaengsschnittDO laengsschnitt, Rect laengsschnittExtents) { }
        public void Finish() => Finished = true;
        public void SetFont(string fontFamily, double textHoehenFaktor) { }
        public void DrawLine(Vector3D start, Vector3D end, WpfColor? color, EEvdaniaLaengsschnittLinientyp? lineType, int thickness,
            EvdaniaObjektDO entity = null, PropertyInfo info = null) => Lines.Add((start, end, entity));
        public void DrawPolyline(IEnumerable<Vector3D> vertices, WpfColor? strokeColor, EEvdaniaLaengsschnittLinientyp? lineType,
            EvdaniaObjektDO entity = null) => Polylines.Add((vertices.ToList(), entity));
        /// <summary>
        /// Only the insertion point is kept, not the centre point, so the text position checks
        /// compare insertion points.
        /// </summary>
        public void DrawText(Vector3D insertionPoint, Vector3D? centerPoint, string textContent, int textAngle, WpfColor? color,
            EvdaniaObjektDO entity = null, PropertyInfo propertyInfo = null, double? width = null) => Texts.Add((insertionPoint, textContent, textAngle));
        public void DrawHatch(EEvdaniaLaengsschnittSchraffurTyp schraffurTyp, List<Vector3D> vertices, WpfColor strokeColor,
            WpfColor hatchColor, EvdaniaObjektDO entity = null) { }
        /// <summary>
        /// Stored as centre and the two diameters, which the crossing test compares with scaled
        /// metres.
        /// </summary>
        public void DrawEllipsis(double x, double y, double durchmesserX, double durchmesserY, WpfColor? color) => Ellipses.Add((x, y, durchmesserX, durchmesserY));
        /// <summary>
        /// A text of n characters measures 0.6·size·n wide, so a null text measures zero wide.
        /// </summary>
        public Size MeasureText(string content, System.Drawing.Font font) => new Size(0.6 * font.Size * (content?.Length ?? 0), font.Size);
        /// <summary>
        /// The given width is returned unchanged with one font size as height, so wrapped text
        /// never grows taller.
        /// </summary>
        public Size MeasureTextHeightWithFixedWidth(string content, double width, System.Drawing.Font font) => new Size(width, font.Size);
    }
}
