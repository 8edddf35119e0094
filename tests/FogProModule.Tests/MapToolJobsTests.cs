/*
 * Drives the module's map tools and dialogs end to end inside the host. Each test builds a small
 * network with MakeNetwork and makes a tool current through Use. It then feeds the tool sketches,
 * clicks and key presses through the active map view, and checks the model, the map selection, the
 * current tool and the captured message boxes. Dialogs that need Windows Forms or WPF windows
 * cannot open here, so tests assert on the resulting exception or message text, or drive the
 * dialog's view model or operation directly. Helpers find objects by their coordinates, so the
 * tests depend on the exact positions MakeNetwork and AddAreas lay down.
 */
using System.Reflection;
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gui.Controls.Events;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;
using FogProModule.DrawingTools;
using FogProModule.DrawingTools.UI.ViewModels;
using FogProModule.ManualAssignment;
using FogProModule.ManualAssignment.UI.ViewModels;
using FogProModule.ObjectDialog.ViewModels;
using FogProModule.Project;
using FogProModule.Properties;
using NetTopologySuite.Geometries;
using Xunit;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using MapPoint = ArcGIS.Core.Geometry.MapPoint;
using Polyline = ArcGIS.Core.Geometry.Polyline;

namespace FogProModule.Tests;

/// <summary>
/// The map tools driven as the host drives them: the tool is made current by its DAML id and the
/// map view hands it the finished sketch (with its snaps). The network is four manholes A-D on a
/// line, 10 m apart, joined by three pipes.
/// </summary>
public class MapToolJobsTests
{
    /// <summary>
    /// Origin of every test network. Coordinates are offsets from it, and lookups such as Pipe and
    /// Ids match these exact values.
    /// </summary>
    private const double X0 = 500000, Y0 = 5700000;
    /// <summary>
    /// Made current before the tool under test, and expected back once the one-shot pick and
    /// assignment tools finish.
    /// </summary>
    private const string HostTool = "esri_mapping_exploreTool";

    [Fact]
    public async Task DrawNewManhole_CreatesItWhereClickedAndGoesOnToItsObjectDialog()
    {
        var project = await MakeNetwork("Schacht");
        using var messages = new MessageCapture();
        await Use("FogProModule_MenuItems_MapToolDrawNewManhole");

        // The manhole is made; its object dialog (the maker's window) cannot be loaded here.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => MapView.Active.CompleteSketchAsync(Pt(X0 + 5, Y0 + 20)));
        // Matching on the assembly name ties the failure to the dialog step, which comes after the
        // manhole is stored, as the next asserts check.
        Assert.Contains("System.Windows.Forms", error.Message);
        // Y0 + 20 lies off the base line, so only the clicked manhole can match; Single fails if
        // none or several were made.
        var manhole = Assert.Single(project.ExtranSystem.GetList<SchachtDO>(), s => s.YKoordinate == Y0 + 20);
        Assert.Equal(X0 + 5, manhole.XKoordinate);
        Assert.False(string.IsNullOrEmpty(manhole.Name));

        // An empty sketch creates nothing and says so.
        Assert.False(await MapView.Active.CompleteSketchAsync(null));
        Assert.Contains(Resources.SchachtAnlegenFehlgeschlagen, messages.Text);
        // Four manholes from MakeNetwork plus the one clicked above: the null sketch added
        // nothing.
        Assert.Equal(5, project.ExtranSystem.GetList<SchachtDO>().Count);
    }

    [Fact]
    public async Task SplitConduit_InsertsAManholeAtTheSnappedPointAndInterpolatesTheInverts()
    {
        var project = await MakeNetwork("Teilen");
        var pipe = Pipe(project, 1);
        await TestProject.ChangeModelAsync(project, _ =>
        {
            pipe.SohlhoeheOben = 100;
            pipe.SohlhoeheUnten = 99;
            // Bent round three sides of a 10 x 5 m rectangle: 20 m long.
            pipe.Geometry = new NetTopologySuite.Geometries.GeometryFactory().CreateLineString(new NetTopologySuite.Geometries.Coordinate[]
                { new(X0 + 10, Y0), new(X0 + 10, Y0 + 5), new(X0 + 20, Y0 + 5), new(X0 + 20, Y0) });
        });
        var lower = pipe.SchachtUntenRef;
        // The snap names the pipe's feature on the pipe layer by its ObjectID. Without a snap the
        // tool does nothing, as the second refusal below shows.
        var snap = new[] { new SnapResult(project.FogProMap.GetFeatureLayerByClassName(nameof(RohrDO)), await ObjectId(project, nameof(RohrDO), pipe.Id)) };
        using var messages = new MessageCapture();
        await Use("FogProModule_MenuItems_MapToolSplitConduitByNewManhole");

        // Too near the upper manhole: refused.
        Assert.False(await MapView.Active.CompleteSketchAsync(Pt(X0 + 10.5, Y0), snap));
        Assert.Contains(Resources.SchachtPositionZumTeilenNichtGueltig, messages.Text);
        // Still three pipes, so the refused split changed nothing.
        Assert.Equal(3, project.ExtranSystem.GetList<RohrDO>().Count);
        // Not snapped onto a pipe: nothing happens.
        Assert.False(await MapView.Active.CompleteSketchAsync(Pt(X0 + 14, Y0)));

        // 7 m along the pipe, though 5.39 m and 9.43 m from its ends as the crow flies.
        var error = await Assert.ThrowsAnyAsync<Exception>(() => MapView.Active.CompleteSketchAsync(Pt(X0 + 12, Y0 + 5), snap));
        Assert.Contains("System.Windows.Forms", error.Message);
        var manhole = Assert.Single(project.ExtranSystem.GetList<SchachtDO>(), s => s.XKoordinate == X0 + 12);
        // The invert is interpolated by distance along the line: 100 − (100 − 99) × 7 / 20 =
        // 99.65.
        Assert.Equal(99.65, manhole.Sohlhoehe, 6);
        // The old pipe now ends at the new manhole and takes its invert as its lower invert. A new
        // pipe carries on from there to the old lower manhole, keeping the old lower invert of 99.
        Assert.Same(manhole, pipe.SchachtUntenRef);
        Assert.Equal(99.65, pipe.SohlhoeheUnten, 6);
        var newPipe = Assert.Single(project.ExtranSystem.GetList<RohrDO>(), r => r.SchachtObenRef == manhole);
        Assert.Same(lower, newPipe.SchachtUntenRef);
        Assert.Equal(99, newPipe.SohlhoeheUnten, 6);
        // 7 m and 13 m: the bent geometry is cut at the point, and the two pieces keep the 20 m
        // total.
        Assert.Equal((7, 13), (pipe.Geometry.Length, newPipe.Geometry.Length));
    }

    [Fact]
    public async Task SeriesOfConduits_ReusesSnappedNodesAndGivesInvertsFromStartAndSlope()
    {
        var project = await MakeNetwork("Strang");
        // The tool's sketch handler opens the dialog (a WPF window, not loadable here); this is what it
        // hands on after OK: start at manhole A (snapped), 20 m north, 15 m east.
        var a = project.ExtranSystem.GetList<SchachtDO>().Single(s => s.XKoordinate == X0);
        var line = Line(Pt(X0, Y0), Pt(X0, Y0 + 20), Pt(X0 + 15, Y0 + 20));
        var viewModel = new SeriesOfConduitsViewModel(line.Length, false, project.ExtranSystem.GetList<GelaendemodellRasterDO>(), line.Points.First(), line.Points.Last())
        {
            SelectedConduitType = EKanalart.Schmutzwasser,
            ProfileHeight = 300,
            UseInvertElevation = true,
            UseEndElevation = false,
            UseSlope = true,
            StartElevation = 100,
        };
        // With UseSlope on and no slope set yet, OK stays disabled; setting Slope enables it.
        Assert.False(viewModel.OkEnabled);
        viewModel.Slope = 2;
        Assert.True(viewModel.OkEnabled);
        // Key 0 ties the first vertex to manhole A, so no node is created there. The bend and the
        // end vertex get new manholes.
        await new SeriesOfConduitsOperation(project, line.Points, new Dictionary<int, KnotenDO> { [0] = a }, viewModel).Execute();

        // The four existing manholes plus the two new ones.
        Assert.Equal(6, project.ExtranSystem.GetList<SchachtDO>().Count);
        // Requiring a lower manhole at x = X0 excludes the existing A-B pipe, whose lower manhole
        // is at X0 + 10.
        var first = Assert.Single(project.ExtranSystem.GetList<RohrDO>(), r => r.SchachtObenRef == a && r.SchachtUntenRef.XKoordinate == X0);
        var second = Assert.Single(project.ExtranSystem.GetList<RohrDO>(), r => r.SchachtObenRef == first.SchachtUntenRef);
        Assert.Equal(100, first.SohlhoeheOben, 6);
        // A slope of 2 drops 0.4 m over the 20 m first pipe (100 → 99.6). The 15 m second pipe
        // drops 0.3 m more, to 99.3.
        Assert.Equal(99.6, first.SohlhoeheUnten, 6);
        Assert.Equal(99.3, second.SohlhoeheUnten, 6);
        // The end manhole takes the last pipe's lower invert.
        Assert.Equal(99.3, second.SchachtUntenRef.Sohlhoehe, 6);
        Assert.Equal(EKanalart.Schmutzwasser, second.Kanalart);
        Assert.Equal(300, second.Geometrie1MM, 6);
        // The new pipes are drawn from node to node.
        Assert.Equal(20, first.Geometry.Length, 6);
        Assert.Equal(15, second.Geometry.Length, 6);
    }

    [Fact]
    public async Task Culvert_GetsOutletsAtBothEndsWithTheStartHeldAtItsInvert()
    {
        var project = await MakeNetwork("Durchlass");
        var line = Line(Pt(X0, Y0 + 50), Pt(X0 + 10, Y0 + 50), Pt(X0 + 20, Y0 + 50));
        var viewModel = new SeriesOfConduitsViewModel(line.Length, true, new List<GelaendemodellRasterDO>(), line.Points.First(), line.Points.Last())
        {
            ProfileHeight = 800,
            UseInvertElevation = true,
            StartElevation = 100,
            EndElevation = 99,
        };
        // The culvert tool's presets for its dialog.
        typeof(MapToolDrawCulvert).GetMethod("AdaptViewModel", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Activator.CreateInstance(typeof(MapToolDrawCulvert), true), new object[] { viewModel });

        // An empty node map: no vertex is tied to an existing node, so every node of the culvert
        // is new.
        await new SeriesOfConduitsOperation(project, line.Points, new Dictionary<int, KnotenDO>(), viewModel).Execute();

        // Sorted by x, so index 0 is the start at X0 and index 1 the end at X0 + 20.
        var outlets = project.ExtranSystem.GetList<AuslassDO>().OrderBy(o => o.XKoordinate).ToList();
        Assert.Equal(2, outlets.Count);
        Assert.Equal(EAuslasstyp.verbunden, outlets[0].Typ);
        // The start outlet's water level is held at the start invert of 100. Its ground height is
        // that invert plus the 800 mm profile height: 100.8.
        Assert.Equal(100, outlets[0].KonstanterWasserspiegel, 6);
        Assert.Equal(100.8, outlets[0].Gelaendehoehe, 6);
        Assert.Equal(EAuslasstyp.frei, outlets[1].Typ);
        var middle = Assert.Single(project.ExtranSystem.GetList<SchachtDO>(), s => s.YKoordinate == Y0 + 50);
        // The middle node sits 10 m along the 20 m line, halfway between 100 and 99.
        Assert.Equal(99.5, middle.Sohlhoehe, 6);
        // Only the two new pipes start at y = Y0 + 50; the network pipes all start at Y0.
        var pipes = project.ExtranSystem.GetList<RohrDO>().Where(r => r.SchachtObenRef.YKoordinate == Y0 + 50).ToList();
        Assert.Equal(2, pipes.Count);
        Assert.All(pipes, r => Assert.True(r.Transporthaltung && r.Kanalart == EKanalart.Stueber));
    }

    [Fact]
    public async Task RouteSelection_WalksFromTheFirstNodeTowardsTheClickAndStepsBack()
    {
        var project = await MakeNetwork("Route");
        await Use("FogProModule_MenuItems_MapToolRouteSelection");

        // A rectangle over two manholes is ambiguous: nothing is selected.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 - 1, Y0 - 1, X0 + 11, Y0 + 1, SpatialRef));
        Assert.Empty(await project.FogProMap.GetSelectedNodeIds());

        // The first click picks the start node A.
        await MapView.Active.CompleteSketchAsync(Pt(X0, Y0));
        // A point just short of C and slightly off the line extends the route from A through B to
        // C, taking both pipes with it.
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 19, Y0 + 0.5));
        Assert.Equal(Ids(project, 0, 1, 2), await project.FogProMap.GetSelectedNodeIds());
        Assert.Equal(new HashSet<int> { Pipe(project, 0).Id, Pipe(project, 1).Id }, await project.FogProMap.GetSelectedLinkIds());

        // Pointing back past B takes the last step back.
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 9, Y0));
        // The route now ends at B again and keeps only the A-B pipe.
        Assert.Equal(Ids(project, 0, 1), await project.FogProMap.GetSelectedNodeIds());
        Assert.Equal(new HashSet<int> { Pipe(project, 0).Id }, await project.FogProMap.GetSelectedLinkIds());
    }

    [Fact]
    public async Task ObjectDialogTool_OpensTheDialogOfASingleHit_AsksAmongSeveral_AndIgnoresEmptyMap()
    {
        var project = await MakeNetwork("Objektdialog");
        using var messages = new MessageCapture();
        await Use("FogProModule_MenuItems_MapToolObjektdialog");

        // Forty metres north of the network nothing is hit, so no message is shown.
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 5, Y0 + 40));
        Assert.Equal("", messages.Text);

        // One manhole hit: the tool goes on to its object dialog, the maker's window, which cannot be
        // loaded here; the tool reports that instead of letting it escape.
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 30, Y0));
        // Here the failure arrives as message box text, not as an exception from
        // CompleteSketchAsync.
        Assert.Contains("System.Windows.Forms", messages.Text);

        // Two manholes in the rectangle: the user is asked to choose one first (a WPF window).
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 9, Y0 - 1, X0 + 21, Y0 + 1, SpatialRef));
        // The rectangle spans x = X0 + 9 to X0 + 21 and so covers B and C.
        Assert.Contains("System.Windows.Window", messages.Text);
        // Its view model: a double click on the chosen entry confirms it.
        var manholes = project.ExtranSystem.GetList<SchachtDO>().Where(s => s.XKoordinate is X0 + 10 or X0 + 20).ToList<BusinessEntity>();
        var choice = new ObjectListChoiceViewModel(project.FogProMap, manholes);
        // Each entry is described by object kind and name, in the order the list was given.
        Assert.Equal(manholes.Select(m => $"{m.Objektart} {m.Name}"), choice.ItemList.Select(i => i.Description));
        choice.ItemDoubleClickCommand.Execute(null);
        // With nothing selected, the double click leaves DialogResult null, so the choice cannot
        // be confirmed empty.
        Assert.Null(choice.DialogResult);
        choice.SelectedItem = manholes[1];
        choice.ItemDoubleClickCommand.Execute(null);
        Assert.True(choice.DialogResult);
    }

    [Fact]
    public async Task PickCoordinate_FromTheObjectDialogSetsThePickedPointAndRestoresTheTool()
    {
        var project = await MakeNetwork("Koordinate");
        var manhole = project.ExtranSystem.GetList<SchachtDO>().First();
        // The host tool is current before picking starts, so it is the tool the pick tool must
        // restore.
        await FrameworkApplication.SetCurrentToolAsync(HostTool);
        CustomActions().StartPickingCoordinate((x, y) =>
        {
            manhole.XKoordinate = x;
            manhole.YKoordinate = y;
        }, manhole.Name);
        Assert.Equal("FogProModule_MenuItems_MapToolPickCoordinatesFromObjectDialog", FrameworkApplication.CurrentTool);

        // A line is no coordinate: the tool waits for a point.
        Assert.False(await MapView.Active.CompleteSketchAsync(Line(Pt(X0, Y0), Pt(X0 + 1, Y0))));
        Assert.Equal("FogProModule_MenuItems_MapToolPickCoordinatesFromObjectDialog", FrameworkApplication.CurrentTool);

        await MapView.Active.CompleteSketchAsync(Pt(X0 + 3, Y0 - 7));
        // The callback received the clicked point's x and y unchanged.
        Assert.Equal((X0 + 3, Y0 - 7), (manhole.XKoordinate.Value, manhole.YKoordinate.Value));
        Assert.Equal(HostTool, FrameworkApplication.CurrentTool);
    }

    [Fact]
    public async Task AssignmentFromObjectDialog_HandsOverTheClickedNodeAndRestoresTheTool()
    {
        var project = await MakeNetwork("Auswahl");
        var picked = new List<KnotenDO>();
        await FrameworkApplication.SetCurrentToolAsync(HostTool);

        // A click beside every node assigns nothing, and the previous tool comes back.
        CustomActions().StartAssignment<KnotenDO>(picked.Add);
        Assert.Equal("FogProModule_MenuItems_MapToolAssignmentFromObjectDialog", FrameworkApplication.CurrentTool);
        // Nothing lies at (X0 + 5, Y0 + 30), yet the tool still ends and restores the host tool.
        // Assignment therefore has to be started again below.
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 5, Y0 + 30));
        Assert.Empty(picked);
        Assert.Equal(HostTool, FrameworkApplication.CurrentTool);

        CustomActions().StartAssignment<KnotenDO>(picked.Add);
        await MapView.Active.CompleteSketchAsync(Pt(X0 + 30, Y0));
        // D at X0 + 30 is hit and handed to the callback exactly once.
        Assert.Equal(X0 + 30, Assert.Single(picked).XKoordinate);
        Assert.Equal(HostTool, FrameworkApplication.CurrentTool);
    }

    [Fact]
    public async Task AttributeTableButton_OpensTheDialogOfTheActiveRowAndReportsAnUnknownRow()
    {
        var project = await MakeNetwork("Tabelle");
        var layer = project.FogProMap.GetFeatureLayerByClassName(nameof(SchachtDO));
        // The pane shows the manhole layer's table, and the button reads its active row.
        var pane = new TablePane(layer);
        pane.Activate();
        using var messages = new MessageCapture();

        // No active row: nothing happens.
        Click("FogProModule_MenuItems_AttributeTableObjectDialogButton");
        Assert.Equal("", messages.Text);

        // 999 is an ObjectID with no matching row, and the button reports that in a message box.
        pane.ActiveObjectID = 999;
        Click("FogProModule_MenuItems_AttributeTableObjectDialogButton");
        // The button's work ends after Execute returns, so the captured text is polled until it
        // appears.
        await WaitFor(() => messages.Text != "");
        Assert.Contains("Für die Oid 999 konnte keine Id gefunden werden.", messages.Text);

        // A manhole's row leads on to its object dialog, the maker's window, not loadable here.
        pane.ActiveObjectID = await ObjectId(project, nameof(SchachtDO), project.ExtranSystem.GetList<SchachtDO>().Last().Id);
        Click("FogProModule_MenuItems_AttributeTableObjectDialogButton");
        await WaitFor(() => messages.Text.Contains("System.Windows.Forms"));
        Assert.Contains("System.Windows.Forms", messages.Text);
    }

    [Fact]
    public async Task ManualAssignmentTool_CollectsSourcesSwitchesWithSpaceAndAssignsThemToTheTargetPipe()
    {
        var project = await MakeNetwork("ZuordnenWerkzeug");
        // A null pipe leaves both areas unassigned.
        var areas = await AddAreas(project, null);
        await Use("FogProModule_MenuItems_MapToolManualAssignment");
        // The tool is kept to read its cursor, which shows the phase: Cross while sources are
        // picked, Pen while the target is picked.
        var tool = (MapTool)FrameworkApplication.ActiveTool;
        var pane = (ManualAssignmentViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_ManualAssignmentViewModel");
        // Making the tool current shows its dock pane. The pane's source and action types steer
        // what clicks and keys do.
        Assert.True(pane.IsVisible);
        pane.SelectedSourceType = ESourceType.Einzelflaeche;
        pane.SelectedActionType = EActionType.AddOrChangeAssignment;

        // A click into the first area, then a rectangle over the second: both are sources.
        await ClickAsync(Pt(X0 + 55, Y0 + 15));
        // This rectangle (69..81 by 9..21) encloses the second area (70..80 by 10..20) and adds it
        // to the selection.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 69, Y0 + 9, X0 + 81, Y0 + 21, SpatialRef));
        Assert.Equal(areas.Select(a => a.Id).ToHashSet(), await SelectedAreas(project));

        // Space: the target comes next. A click beside every pipe keeps the sources and the phase.
        await PressAsync(Key.Space);
        Assert.Equal(Cursors.Pen, tool.ShownCursor);
        await ClickAsync(Pt(X0 + 5, Y0 + 40));
        // The missed click leaves both sources selected.
        Assert.Equal(2, (await SelectedAreas(project)).Count);
        Assert.Equal(Cursors.Pen, tool.ShownCursor);

        // The narrow rectangle round x = X0 + 15 crosses only B-C, the pipe that starts at index
        // 1.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 14, Y0 - 1, X0 + 16, Y0 + 1, SpatialRef));
        Assert.All(areas, a => Assert.Same(Pipe(project, 1), a.HaltungRef));
        // After the assignment, the sources are cleared and the tool is back at source picking.
        Assert.Empty(await SelectedAreas(project));
        Assert.Equal(Cursors.Cross, tool.ShownCursor);

        // C drops the sources and goes back to them.
        await ClickAsync(Pt(X0 + 55, Y0 + 15));
        await PressAsync(Key.Space);
        await PressAsync(Key.C);
        // The selected area is dropped without any assignment being made.
        Assert.Empty(await SelectedAreas(project));
        Assert.Equal(Cursors.Cross, tool.ShownCursor);

        // In deletion mode Space deletes the selected sources' assignment at once.
        pane.SelectedActionType = EActionType.DeleteAssignment;
        await ClickAsync(Pt(X0 + 55, Y0 + 15));
        // Only the first area was selected, so the second keeps its pipe.
        await PressAsync(Key.Space);
        Assert.Null(areas[0].HaltungRef);
        Assert.Same(Pipe(project, 1), areas[1].HaltungRef);
        Assert.Empty(await SelectedAreas(project));

        // An external area drains to a manhole: the manhole under the rectangle is its target.
        AussengebietDO external = null;
        await TestProject.ChangeModelAsync(project, system =>
        {
            external = system.CreateEntity<AussengebietDO>();
            // A 10 m square from X0 + 50 to X0 + 60 and Y0 + 30 to Y0 + 40, north of both areas.
            external.Geometry = new GeometryFactory().CreateMultiPolygon(new[] { (NetTopologySuite.Geometries.Polygon)new GeometryFactory().ToGeometry(new NetTopologySuite.Geometries.Envelope(X0 + 50, X0 + 60, Y0 + 30, Y0 + 40)) });
        });
        pane.SelectedSourceType = ESourceType.Aussengebiet;
        pane.SelectedActionType = EActionType.AddOrChangeAssignment;
        // This point lies inside the external area.
        await ClickAsync(Pt(X0 + 55, Y0 + 35));
        await PressAsync(Key.Space);
        // The rectangle lies around manhole B at X0 + 10.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 9, Y0 - 1, X0 + 11, Y0 + 1, SpatialRef));
        // SchachtRef must hold manhole B.
        Assert.Equal(Ids(project, 1).Single(), external.SchachtRef?.Id);
    }

    [Fact]
    public async Task ManualAssignmentTool_ReassignsAllSourcesOfAPipeButNeverToATransportPipe()
    {
        var project = await MakeNetwork("Umhaengen");
        var areas = await AddAreas(project, Pipe(project, 0));
        // Pipe C-D becomes a transport pipe, the kind that must never receive the areas.
        await TestProject.ChangeModelAsync(project, _ => Pipe(project, 2).Transporthaltung = true);
        await Use("FogProModule_MenuItems_MapToolManualAssignment");
        var pane = (ManualAssignmentViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_ManualAssignmentViewModel");
        pane.SelectedSourceType = ESourceType.Einzelflaeche;
        pane.SelectedActionType = EActionType.ReassignAllAssignedToTarget;

        // The sources are picked through the pipe they drain to.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 4, Y0 - 1, X0 + 6, Y0 + 1, SpatialRef));
        Assert.Equal(areas.Select(a => a.Id).ToHashSet(), await SelectedAreas(project));
        await PressAsync(Key.Space);

        // The rectangle over the transport pipe C-D leaves the areas on A-B.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 24, Y0 - 1, X0 + 26, Y0 + 1, SpatialRef));
        Assert.All(areas, a => Assert.Same(Pipe(project, 0), a.HaltungRef));
        // The rectangle over B-C moves every area of A-B there.
        await MapView.Active.CompleteSketchAsync(EnvelopeBuilderEx.CreateEnvelope(X0 + 14, Y0 - 1, X0 + 16, Y0 + 1, SpatialRef));
        Assert.All(areas, a => Assert.Same(Pipe(project, 1), a.HaltungRef));
    }

    /// <summary>A project with manholes A-D (x = X0, X0+10, ...) and pipes A-B, B-C, C-D.</summary>
    private static async Task<FogProProject> MakeNetwork(string name)
    {
        var project = await TestProject.CreateAsync(name);
        await TestProject.ChangeModelAsync(project, system =>
        {
            SchachtDO upper = null;
            // Each pass after the first joins the previous manhole to the new one by object
            // reference, giving three pipes for four manholes.
            for (int i = 0; i < 4; i++)
            {
                var manhole = system.CreateEntity<SchachtDO>();
                manhole.XKoordinate = X0 + 10 * i;
                manhole.YKoordinate = Y0;
                if (upper != null)
                {
                    var pipe = system.CreateEntity<RohrDO>();
                    pipe.SchachtObenRef = upper;
                    pipe.SchachtUntenRef = manhole;
                }
                upper = manhole;
            }
        });
        return project;
    }

    /// <summary>Two square areas north of the pipes (x = X0+50 and X0+70), draining to the given pipe.</summary>
    private static async Task<List<FlaecheDO>> AddAreas(FogProProject project, RohrDO pipe)
    {
        var areas = new List<FlaecheDO>();
        await TestProject.ChangeModelAsync(project, system =>
        {
            foreach (var x in new[] { X0 + 50, X0 + 70 })
            {
                var area = system.CreateEntity<FlaecheDO>();
                area.IstPolygonalflaeche = true;
                // Each area is a 10 m square from x to x + 10 and Y0 + 10 to Y0 + 20, wrapped in a
                // multipolygon.
                area.Geometry = new GeometryFactory().CreateMultiPolygon(new[] { (NetTopologySuite.Geometries.Polygon)new GeometryFactory().ToGeometry(new NetTopologySuite.Geometries.Envelope(x, x + 10, Y0 + 10, Y0 + 20)) });
                // A null pipe leaves the area unassigned.
                area.HaltungRef = pipe;
                areas.Add(area);
            }
        });
        return areas;
    }

    /// <summary>
    /// Reads the selection of the area layer only.
    /// </summary>
    private static Task<HashSet<int>> SelectedAreas(FogProProject project) => project.FogProMap.GetSelectedIds(new List<string> { nameof(FlaecheDO) });

    /// <summary>The pipe that starts at the manhole with the given index.</summary>
    private static RohrDO Pipe(FogProProject project, int upper)
        => project.ExtranSystem.GetList<RohrDO>().Single(r => r.SchachtObenRef.XKoordinate == X0 + 10 * upper && r.SchachtObenRef.YKoordinate == Y0);

    /// <summary>
    /// Maps indices to the model Ids of manholes on the base line; for example, index 1 is B at X0
    /// + 10.
    /// </summary>
    private static HashSet<int> Ids(FogProProject project, params int[] manholes)
        => manholes.Select(i => project.ExtranSystem.GetList<SchachtDO>().Single(s => s.XKoordinate == X0 + 10 * i && s.YKoordinate == Y0).Id).ToHashSet();

    /// <summary>
    /// Runs the query on the QueuedTask thread that geodatabase access in the ArcGIS Pro SDK needs.
    /// It finds the feature whose Id field equals the model Id and returns its ObjectID, the value
    /// snaps and table panes use. The assert fails if no row matches.
    /// </summary>
    private static Task<long> ObjectId(FogProProject project, string className, int id) => QueuedTask.Run(() =>
    {
        using var cursor = project.FogProMap.GetFeatureLayerByClassName(className).GetFeatureClass().Search(new QueryFilter { WhereClause = $"Id = {id}" });
        Assert.True(cursor.MoveNext());
        return cursor.Current.GetObjectID();
    });

    private static IObjektDialogCustomActions CustomActions()
        => ((IObjectDialogCustomActionsFactory)EditorManager.Manager.ObjectDialogCustomActionsFactory).Create();

    /// <summary>
    /// Runs a ribbon button as a click would, by executing its plug-in wrapper as an ICommand with
    /// no parameter.
    /// </summary>
    private static void Click(string damlId) => ((System.Windows.Input.ICommand)FrameworkApplication.GetPlugInWrapper(damlId)).Execute(null);

    private static async Task WaitFor(Func<bool> condition)
    {
        // Polls every 50 ms for up to 200 tries, about 10 s, and returns either way. The caller's
        // assertion then reports a condition that never came true.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    /// <summary>Makes the tool current afresh (activated for the project of the test).</summary>
    private static async Task Use(string toolId)
    {
        // The host tool goes first, so the requested tool is switched to even when it was already
        // current.
        await FrameworkApplication.SetCurrentToolAsync(HostTool);
        await FrameworkApplication.SetCurrentToolAsync(toolId);
    }

    /// <summary>A plain click as the host hands it to a rectangle sketch tool: the mouse-up position and an empty sketch.</summary>
    private static async Task ClickAsync(MapPoint point)
    {
        // The mouse-up comes first because the point sketch that follows carries no coordinates,
        // only the spatial reference.
        await MapView.Active.RaiseMouseUpAsync(new MapViewMouseButtonEventArgs(MapView.Active, MapView.Active.MapToClient(point), MouseButton.Left));
        await MapView.Active.CompleteSketchAsync(MapPointBuilderEx.CreateMapPoint(SpatialRef));
    }

    private static Task PressAsync(Key key) => MapView.Active.RaiseKeyDownAsync(new MapViewKeyEventArgs(key));

    private static SpatialReference SpatialRef => MapView.Active.Map.SpatialReference;

    private static MapPoint Pt(double x, double y) => MapPointBuilderEx.CreateMapPoint(x, y, SpatialRef);

    private static Polyline Line(params MapPoint[] points) => PolylineBuilderEx.CreatePolyline(points, SpatialRef);

    /// <summary>The message boxes shown from here on (the host's stand-in writes them to the console).</summary>
    private sealed class MessageCapture : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the previous console writer back.
        /// </summary>
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _shown = new();

        /// <summary>
        /// The synchronized wrapper serialises writes, so output from several threads cannot
        /// corrupt the buffer.
        /// </summary>
        public MessageCapture() => Console.SetOut(TextWriter.Synchronized(_shown));

        /// <summary>
        /// The whole text since construction, so an assert sees every message shown so far.
        /// </summary>
        public string Text => _shown.ToString();

        public void Dispose() => Console.SetOut(_console);
    }
}
