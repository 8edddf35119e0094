/*
 * Integration tests that run the add-in's 2D preparation and analysis tools on throwaway projects
 * from TestProject. Each test writes model entities through TestProject.ChangeModelAsync and sets
 * up the dialog's view model as a user would. It then runs the tool with the dialog's values and
 * checks the resulting feature classes, map layers or model entities against sizes worked out from
 * the input geometry. The helpers build axis-aligned squares, read shapes and rows back in object
 * id order, poll for work that finishes later, and write a small DEM and 2D geodatabases. They
 * also replace the host's dialogs with answers set in code, so the tests run without any user
 * input.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Exceptions;
using FogProModule.Project;
using FogProModule.TopographischeAnalyse;
using FogProModule.TopographischeAnalyse.UI.ViewModels;
using FogProModule.Topology;
using FogProModule.Topology.UI.ViewModels;
using FogProModule.Common.UI;
using FogProModule.Common.ProgressBars;
using FogProModule.Proxies;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Visualization2D;
using FogProModule.Visualization2D.UI.ViewModels;
using ArcGIS.Core.CIM;
using Xunit;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Nts = NetTopologySuite.Geometries;

namespace FogProModule.Tests;

/// <summary>
/// The 2D preparation and analysis jobs: topographic analysis on a small DEM written here as GeoTIFF,
/// topology check and fixes, 2D layers, model generation and the simulation's end.
/// </summary>
public class AnalysisJobsTests
{
    // The DEM: 10 columns by 8 rows of 1 m cells, lower left corner at (X0, Y0).
    private const double X0 = 500000, Y0 = 5700000;
    /// <summary>
    /// Each DEM cell is 1 m, so the DEM covers X0..X0+10 by Y0..Y0+8; Make2DGeodatabase also places
    /// its cells from (X0, Y0).
    /// </summary>
    private const int Columns = 10, Rows = 8;

    [Fact]
    public async Task TopoAnalysis_FindsTheSinkTheFlowPathAndTheCatchmentOfAnArea()
    {
        var project = await TestProject.CreateAsync("Topo");
        // The terrain falls to the east by 0.1 m per column; a 2 by 2 cell sink 0.5 m deep lies in columns 3-4, rows 2-3.
        string dem = Directory.CreateTempSubdirectory().FullName;
        // x is the column counted from the west and y the row counted from the north edge. For
        // example, cell (3, 2) lies at 10 - 0.3 - 0.5 = 9.2 m and its east neighbour (5, 2) at 9.5
        // m.
        await WriteDemAsync(dem, "dgm.tif", (x, y) => 10 - 0.1 * x - (x is 3 or 4 && y is 2 or 3 ? 0.5 : 0));
        // The catchment is asked for the last column (an analysis area in the model boundary layer).
        await TestProject.ChangeModelAsync(project, system =>
        {
            // A second raster entry points to a path that does not exist; the test picks the first
            // entry of the dialog's list.
            system.CreateEntity<GelaendemodellRasterDO>().Path = dem;
            system.CreateEntity<GelaendemodellRasterDO>().Path = "/nirgends";
            // The area spans x 9..10 and y 1..3 above Y0. With row 0 at the north edge, that is
            // column 9 in rows 5 and 6, so two cells.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Square(X0 + 9, Y0 + 1, X0 + 10, Y0 + 3);
        });

        var viewModel = new TopoAnalysisViewModel(project);
        // OK stays disabled until a raster is chosen.
        Assert.False(viewModel.OkEnabled);
        viewModel.SelectedGelaendemodellRaster = viewModel.GelaendemodellRasters[0].Value;
        viewModel.AbflusshindernisseBeruecksichtigen = false;
        viewModel.EinzugsgebieteBestimmen = true;
        viewModel.SelectedPolygonLayer = viewModel.PolygonLayers.Single(l => l.Value.Name == project.FogProMap.GetFeatureLayerByClassName("Modellgrenze2DDO").Name).Value;
        // Flow paths with a catchment below 5 m² are not reported, which the check on
        // Catchment_Area below confirms.
        viewModel.MindestgroesseFliesswegEinzugsgebiet = 5;
        Assert.True(viewModel.OkEnabled);

        // The analyzer gets the parameters exactly as the button builds them from the dialog.
        await new TopoAnalyzer(Parameter(project, viewModel), project).ExecuteAsync();

        // The results are a single group layer inside the group named after the topographic
        // analysis.
        var results = (GroupLayer)((GroupLayer)MapView.Active.Map.Layers.First(l => l.Name == Properties.Resources.TopografischeAnalyse)).Layers.Single();
        // It fills up to its lowest rim cell east of it (9.5 m): 0.3 m and 0.4 m deep in each row.
        var sinks = RowsOf(results, Properties.Resources.Senken);
        // Columns 3 and 4 lie at 9.2 m and 9.1 m. The lowest rim cell is column 5 at 9.5 m, so
        // both rows of the sink fill to 9.5 m.
        var sink = Assert.Single(sinks);
        Assert.Equal(4.0, Convert.ToDouble(sink["Area"]), 6);
        // Two rows of (0.3 + 0.4) m over 1 m² cells give 1.4 m³.
        Assert.Equal(1.4, Convert.ToDouble(sink["Volume"]), 4);
        Assert.Equal(0.4, Convert.ToDouble(sink["MaxDepth"]), 4);
        // The sink's polygon covers the same four 1 m cells as its Area field.
        Assert.Equal(4.0, ((ArcGIS.Core.Geometry.Polygon)((Feature)sink).GetShape()).Area, 6);
        var flowPaths = RowsOf(results, Properties.Resources.Fliesswege);
        Assert.NotEmpty(flowPaths);
        Assert.All(flowPaths, f => Assert.True(Convert.ToDouble(f["Catchment_Area"]) >= 5));
        // Exactly one catchment is produced for the single analysis area.
        var catchment = Assert.Single(RowsOf(results, Properties.Resources.Einzugsgebiete));
        // The two cells of the area drain everything west of them in their rows: 2 rows of 10 cells.
        Assert.Equal(20.0, ((ArcGIS.Core.Geometry.Polygon)((Feature)catchment).GetShape()).Area, 6);
    }

    [Fact]
    public async Task TopoAnalysis_WithoutTifFiles_IsRefused()
    {
        // The raster entry points to an empty new folder, so the analysis finds no TIFF to read.
        var project = await TestProject.CreateAsync("TopoEmpty");
        await TestProject.ChangeModelAsync(project, system => system.CreateEntity<GelaendemodellRasterDO>().Path = Directory.CreateTempSubdirectory().FullName);
        var viewModel = new TopoAnalysisViewModel(project);
        viewModel.SelectedGelaendemodellRaster = viewModel.GelaendemodellRasters[0].Value;

        // The analyzer refuses with a ValidationException before doing any work.
        var error = await Assert.ThrowsAsync<ValidationException>(() => new TopoAnalyzer(Parameter(project, viewModel), project).ExecuteAsync());

        Assert.Equal(Properties.Resources.KeineRasterdatenImEingabeverzeichnisGefunden, error.Message);
    }

    [Fact]
    public async Task TopologyCheck_FindsOverlapAndGapOfTheAreas_AndTheFixesRemoveThem()
    {
        var project = await TestProject.CreateAsync("Topology");
        // A with a hole, half filled by B: the rest of the hole is a gap. C overlaps A's east strip.
        await TestProject.ChangeModelAsync(project, system =>
        {
            var factory = new Nts.GeometryFactory();
            var shell = (Nts.LinearRing)((Nts.Polygon)factory.ToGeometry(new Nts.Envelope(0, 20, 0, 20))).Shell;
            var hole = (Nts.LinearRing)((Nts.Polygon)factory.ToGeometry(new Nts.Envelope(5, 15, 5, 15))).Shell;
            AddArea(system, factory.CreateMultiPolygon(new[] { factory.CreatePolygon(shell, new[] { hole }) }));
            AddArea(system, Square(5, 5, 10, 15));
            AddArea(system, Square(18, 0, 25, 20));
        });
        var rules = new SelectTopologyRulesViewModel();
        // Only the two rules of the single areas are checked.
        foreach (var item in rules.Items.Skip(2))
        {
            item.IsChecked = false;
        }
        // OK closes the rule dialog with a true result; SelectedItems then yields the ticked
        // rules.
        rules.OkCommand.Execute(null);
        Assert.True(rules.DialogResult);
        var workflow = new TopologyWorkflow(project.EsriGeodatabase, project.ExtranSystem, project.FogProMap, project.SpatialReference);

        var errors = await workflow.AnalyzeTopologyErrors(rules.SelectedItems.ToList(), new DummyProgressor());

        // One error per rule is expected: the overlap of A and C, and the gap in A's hole.
        Assert.Equal(2, errors.Count);
        var overlap = errors.Single(e => e.Rule.RuleType == TopologyRuleType.AreaNoOverlap);
        Assert.Equal(40, overlap.Area, 6);
        var gap = errors.Single(e => e.Rule.RuleType == TopologyRuleType.AreaNoGap);
        Assert.Equal(50, gap.Area, 6);
        // The gap borders two areas: A on three sides and B along x = 10.
        Assert.Equal(2, gap.EdgeInfos.Count);

        using var errorsViewModel = new TopologyErrorsViewModel(errors, project.FogProMap, workflow);
        Assert.Equal(2, errorsViewModel.Errors.Count);
        errorsViewModel.FixCommand.Execute(null);
        // The fix command runs asynchronously, so the test polls until it is no longer executing.
        await Until(() => !((AsyncCommandBase)errorsViewModel.FixCommand).IsExecuting);

        Assert.Empty(errorsViewModel.Errors);
        var areas = Areas(project);
        Assert.Equal(3, areas.Count);
        // No overlap and no gap remain: the areas tile the 25 x 20 m rectangle; the gap went to A (longest shared border).
        Assert.Equal(500, areas.Sum(a => a.Area), 4);
        // The union has the same area as the sum of the shapes, so no two areas overlap; 500 m² is
        // the whole 25 x 20 m extent.
        Assert.Equal(500, ((ArcGIS.Core.Geometry.Polygon)GeometryEngine.Instance.Union(areas)).Area, 4);
        // B (the second object id) keeps its 50 m², so the gap was not given to B.
        Assert.Equal(50, areas[1].Area, 4);
        // A new workflow checks the repaired data from the geodatabase again and finds nothing
        // left.
        var again = await new TopologyWorkflow(project.EsriGeodatabase, project.ExtranSystem, project.FogProMap, project.SpatialReference)
            .AnalyzeTopologyErrors(rules.SelectedItems.ToList(), new DummyProgressor());
        Assert.Empty(again);
    }

    [Fact]
    public async Task TopologyFix_OfOverlappingCatchments_SplitsTheOverlapAndStoresTheNewSizes()
    {
        var project = await TestProject.CreateAsync("TopologyEzg");
        await TestProject.ChangeModelAsync(project, system =>
        {
            // The catchments are 10 x 10 m each and overlap on x 8..10, which is 20 m².
            system.CreateEntity<GipsEinzugsflaecheDO>().Geometry = Square(0, 0, 10, 10);
            system.CreateEntity<GipsEinzugsflaecheDO>().Geometry = Square(8, 0, 18, 10);
        });
        var rules = new SelectTopologyRulesViewModel();
        // Only the third rule is ticked.
        rules.Items.ForEach(i => i.IsChecked = i == rules.Items[2]);
        var workflow = new TopologyWorkflow(project.EsriGeodatabase, project.ExtranSystem, project.FogProMap, project.SpatialReference);
        var errors = await workflow.AnalyzeTopologyErrors(rules.SelectedItems.ToList(), new DummyProgressor());
        Assert.Equal(20, errors.Single().Area, 6);

        // Fixed by Thiessen with the size update on (the window's defaults).
        using var errorsViewModel = new TopologyErrorsViewModel(errors, project.FogProMap, workflow);
        errorsViewModel.FixCommand.Execute(null);
        await Until(() => !((AsyncCommandBase)errorsViewModel.FixCommand).IsExecuting);

        Assert.Empty(errorsViewModel.Errors);
        // The Thiessen split cuts the overlap at x = 9, which leaves each catchment 9 x 10 = 90
        // m².
        Assert.Equal(new[] { 90.0, 90.0 }, Shapes(project, "GipsEinzugsflaeche").Select(a => Math.Round(a.Area, 4)));
        using var catchments = project.EsriGeodatabase.OpenDataset<FeatureClass>("GipsEinzugsflaeche");
        using var cursor = catchments.Search(null, false);
        while (cursor.MoveNext())
        {
            // Groesse is rewritten from the new shape: 90 m² / 10,000 m² per hectare = 0.009.
            Assert.Equal(0.009, Convert.ToDouble(cursor.Current["Groesse"]), 6);
        }
    }

    [Fact]
    public async Task TopologyCheck_WithNoRuleTicked_FindsNothing()
    {
        var project = await TestProject.CreateAsync("TopologyNone");
        await TestProject.ChangeModelAsync(project, system =>
        {
            AddArea(system, Square(0, 0, 10, 10));
            AddArea(system, Square(5, 5, 15, 15));
        });
        var rules = new SelectTopologyRulesViewModel();
        // With every rule unticked, the overlapping squares below produce no errors.
        rules.Items.ForEach(i => i.IsChecked = false);
        using var workflow = new TopologyWorkflow(project.EsriGeodatabase, project.ExtranSystem, project.FogProMap, project.SpatialReference);

        Assert.Empty(await workflow.AnalyzeTopologyErrors(rules.SelectedItems.ToList(), new DummyProgressor()));
    }

    /// <summary>A drawn single area (its shape is kept in the geodatabase).</summary>
    private static void AddArea(ExtranSystem system, Nts.MultiPolygon geometry)
    {
        // IstPolygonalflaeche marks the area as drawn, so its geometry is written to the Flaeche
        // feature class.
        var area = system.CreateEntity<FlaecheDO>();
        area.Geometry = geometry;
        area.IstPolygonalflaeche = true;
    }

    /// <summary>The shapes of the single areas in the geodatabase, by object id.</summary>
    private static List<ArcGIS.Core.Geometry.Polygon> Areas(FogProProject project) => Shapes(project, "Flaeche");

    private static List<ArcGIS.Core.Geometry.Polygon> Shapes(FogProProject project, string featureClassName)
    {
        var result = new List<ArcGIS.Core.Geometry.Polygon>();
        using var featureClass = project.EsriGeodatabase.OpenDataset<FeatureClass>(featureClassName);
        // The ORDER BY clause makes list index follow object id; the tests index areas by the
        // order they were created in.
        using var cursor = featureClass.Search(new QueryFilter { PostfixClause = "ORDER BY OBJECTID" }, false);
        while (cursor.MoveNext())
        {
            result.Add((ArcGIS.Core.Geometry.Polygon)((Feature)cursor.Current).GetShape());
        }
        return result;
    }

    /// <summary>
    /// Polls about every 50 ms for up to 600 rounds, roughly 30 s, then asserts once more so that a
    /// timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 600 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        Assert.True(condition());
    }

    [Fact]
    public async Task MergeRunoffObstacles_JoinsBuildingsCloserThanTheDistance()
    {
        var project = await TestProject.CreateAsync("Aggregate");
        // Two buildings 1 m apart and one far away.
        await TestProject.ChangeModelAsync(project, system =>
        {
            // The first two buildings are 1 m apart, and the third lies 29 m further east.
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(0, 0, 10, 10);
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(11, 0, 21, 10);
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(50, 0, 60, 10);
        });
        // Close is set to a no-op so that OK can run without a dialog window.
        var viewModel = new GeneralizationModel(false, EGeneralizationType.AggregateBuildings) { Close = () => { } };
        // A 2 m distance joins the first two buildings. Their 100 m² each plus the 1 x 10 m strip
        // between them gives 210 m², and the far building keeps 100 m².
        viewModel.Abstand = 2;
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);

        await new AggregateBuildingsTool(project, viewModel.Abstand, viewModel.NurGewaehlteFeature).ExecuteAsync();

        var buildings = Shapes(project, "Abflusshindernis2D");
        Assert.Equal(2, buildings.Count);
        Assert.Equal(new[] { 100.0, 210.0 }, buildings.Select(b => Math.Round(b.Area)).OrderBy(a => a));
        // The model entities catch up with the geodatabase later, so the test waits until only two
        // remain.
        await Until(() => project.ExtranSystem.GetList<Abflusshindernis2DDO>().Count() == 2);
        // Every remaining building's name starts with the 2DA_ prefix.
        Assert.All(project.ExtranSystem.GetList<Abflusshindernis2DDO>(), b => Assert.StartsWith("2DA_", b.Name));
    }

    [Fact]
    public async Task MergeRunoffObstacles_WithoutADistance_IsRefused()
    {
        var project = await TestProject.CreateAsync("AggregateZero");
        // A distance of 0 is refused with a message saying it must be greater than zero.
        var error = await Assert.ThrowsAsync<ValidationException>(() => new AggregateBuildingsTool(project, 0, false).ExecuteAsync());
        Assert.Equal(Properties.Resources.DieEntfernungMussGroesserAlsNullSein, error.Message);
    }

    [Fact]
    public async Task RepairBreaklines_JoinsNearEndsAndDropsLinesShorterThanTheDistance()
    {
        var project = await TestProject.CreateAsync("Breaklines");
        // Two lines whose ends lie 0.4 m apart, one far away, its copy and one of 0.5 m.
        var factory = new Nts.GeometryFactory();
        Nts.LineString Line(double x1, double y1, double x2, double y2) => factory.CreateLineString(new[] { new Nts.Coordinate(x1, y1), new Nts.Coordinate(x2, y2) });
        await TestProject.ChangeModelAsync(project, system =>
        {
            // The first two lines have ends 0.4 m apart at x 10 and 10.4. The third line is
            // followed by an exact copy, and the last line is only 0.5 m long.
            foreach (var line in new[] { Line(0, 0, 10, 0), Line(10.4, 0, 20, 0), Line(0, 50, 10, 50), Line(0, 50, 10, 50), Line(0, 100, 0.5, 100) })
            {
                system.CreateEntity<BruchkanteDO>().Geometry = line;
            }
        });
        var viewModel = new GeneralizationModel(false, EGeneralizationType.RepairBreaklineTopology) { Close = () => { } };
        // With a 1 m distance, the 0.4 m gap is closed and the 0.5 m line is dropped as shorter
        // than the distance.
        viewModel.Abstand = 1;
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);
        // A distance of 0 is refused here too.
        await Assert.ThrowsAsync<ValidationException>(() => new RepairBreaklineTopologyTool(project, 0, false).ExecuteAsync());

        await new RepairBreaklineTopologyTool(project, viewModel.Abstand, viewModel.NurGewaehlteFeature).ExecuteAsync();

        // Five lines go in and three remain: the joined pair and one of the two identical lines.
        await Until(() => project.ExtranSystem.GetList<BruchkanteDO>().Count() == 3);
        // Sorting by Id puts the lines in creation order, so index 2 is the surviving copy of the
        // line at y = 50.
        var lines = project.ExtranSystem.GetList<BruchkanteDO>().OrderBy(l => l.Id).Select(l => l.Geometry).ToList();
        // Both ends moved to their middle; the far line stays as it was, its copy is gone.
        Assert.Equal(new Nts.Coordinate(10.2, 0), lines[0].EndPoint.Coordinate);
        Assert.Equal(new Nts.Coordinate(10.2, 0), lines[1].StartPoint.Coordinate);
        Assert.True(lines[2].EqualsExact(Line(0, 50, 10, 50)));
    }

    [Fact]
    public async Task Clip2DLayers_CutsTheChosenLayersToTheModelBoundaryLessTheDistance()
    {
        var project = await TestProject.CreateAsync("Clip2D");
        // Buildings inside, across and outside the boundary; a terrain change across it stays (its layer is not chosen).
        await TestProject.ChangeModelAsync(project, system =>
        {
            // The model boundary is 0..50 on both axes, so clipping 5 m inside it leaves 5..45.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Square(0, 0, 50, 50);
            // The first building lies fully inside (100 m²), the second crosses x = 45, and the
            // third lies beyond x = 50.
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(10, 10, 20, 20);
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(40, 0, 60, 10);
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(70, 0, 80, 10);
            system.CreateEntity<GelaendeaenderungDO>().Geometry = Square(45, 20, 55, 30);
        });
        var viewModel = new Cut2DLayersViewModel { Close = () => { } };
        // OK is disabled while no layer is ticked.
        Assert.False(viewModel.OkEnabled);
        viewModel.Abflusshindernis2D = true;
        // The distance is the 5 m margin inside the boundary that clipping uses.
        viewModel.Abstand = 5;
        viewModel.OkCommand.Execute(null);

        await new Clip2DLayersTool(project)
        {
            Layer2dAbflusshindernis = viewModel.Abflusshindernis2D,
            LayerDetailgebiet = viewModel.Detailgebiet,
            LayerBruchkante = viewModel.Bruchkante,
            LayerStrassenablauf = viewModel.Strassenablauf,
            LayerGelaendeaenderung = viewModel.Gelaendeaenderung,
            MultipartFeaturesTeilen = viewModel.MultipartFeaturesTeilen,
            SchneidenMitAbstand = viewModel.SchneidenMitAbstandZuAusschneidegrenzen,
            AbstandZuAusschneidegrenzen = viewModel.Abstand,
        }.ExecuteAsync();

        // Clipped to the boundary 5 m inside its edge: the crossing building keeps 40..45 x 5..10, the outer one is gone.
        Assert.Equal(new[] { 100.0, 25.0 }, Shapes(project, "Abflusshindernis2D").Select(b => Math.Round(b.Area, 6)));
        // The terrain change at x 45..55 keeps its full 10 x 10 m because its layer was not
        // ticked.
        Assert.Equal(100.0, Shapes(project, "Gelaendeaenderung").Single().Area, 6);
        // The model entities follow the geodatabase later: the building outside is deleted there
        // too.
        await Until(() => project.ExtranSystem.GetList<Abflusshindernis2DDO>().Count() == 2);
    }

    [Fact]
    public async Task Pass2DSoilClasses_GivesEachAreaTheSoilClassCoveringMostOfIt()
    {
        var project = await TestProject.CreateAsync("Boden");
        // The ids are set inside the change callback and read after it has finished.
        int first = 0, second = 0;
        await TestProject.ChangeModelAsync(project, system =>
        {
            // Wiese is the soil class that already exists before the transfer.
            system.CreateEntity<Bodenklasse2DDO>().Name = "Wiese";
            var area = system.CreateEntity<FlaecheDO>();
            area.Geometry = Square(0, 0, 10, 10);
            area.IstPolygonalflaeche = true;
            first = area.Id;
            area = system.CreateEntity<FlaecheDO>();
            area.Geometry = Square(20, 0, 30, 10);
            area.IstPolygonalflaeche = true;
            second = area.Id;
        });
        // The soil map: "Gruen" covers the first area and a little of the second, "Acker" most of the second.
        string folder = Directory.CreateTempSubdirectory().FullName;
        // The soil map lives in its own file geodatabase in a new temp folder.
        await Gdb.GdbHelper.CreateNewGeodatabase(folder, "Boden.gdb");
        using (var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "Boden.gdb")))))
        {
            using var soil = await FogProModule.Common.GeoprocessingMethods.ManagementFeatureClass.CreateFeatureClass(gdb, "Boden", GeometryType.Polygon, project.SpatialReference);
            await FogProModule.Common.GeoprocessingMethods.ManagementFields.AddField(soil, "Art", FieldType.String);
            var converter = new FogProModule.Common.GeometryUtils.NetTopoGeometryConverter2();
            // Gruen spans x -5..22, so it covers all of the first area and 20 m² of the second (x
            // 20..22). Acker spans x 22..35 and covers the other 80 m² of the second area.
            foreach (var (art, shape) in new[] { ("Gruen", Square(-5, -5, 22, 15)), ("Acker", Square(22, -5, 35, 15)) })
            {
                using var buffer = soil.CreateRowBuffer();
                buffer["Art"] = art;
                buffer[soil.GetDefinition().GetShapeField()] = converter.GetEsriPolygonFromNetTopoMultiPolygon(shape, project.SpatialReference);
                soil.CreateRow(buffer).Dispose();
            }
        }
        // The open-item dialog answers with the Boden feature class at once, so the browse command
        // needs no user.
        ArcGIS.Desktop.Catalog.OpenItemDialog.Answer = _ => new[] { ArcGIS.Desktop.Core.ItemFactory.Instance.Create(Path.Combine(folder, "Boden.gdb", "Boden")) };
        var viewModel = new Bodenklassen2DVererbenViewModel(project,
            new FogProModule.ImportExport.GIS.ArcGISProFeatureClassProvider(null) { AllowPolygonal = true, AllowLinear = false, AllowPuntual = false })
        { Close = () => { } };
        viewModel.GetBodenklassenShapefileCommand.Execute(null);
        // The attributes of the chosen class load asynchronously.
        await Until(() => viewModel.ShapefileAttributeAvailable);
        viewModel.SelectedBodenklassenAttribut = "Art";
        // One assignment row appears for each distinct Art value, so two rows.
        await Until(() => viewModel.AttributBodenklassenAssignments.Count == 2);
        // Acker becomes a new soil class, Gruen is the existing Wiese.
        viewModel.AttributBodenklassenAssignments[0].SelectedBodenklasse = viewModel.Bodenklassen.Single(b => b.OpType == Bodenklassen2DVererbenViewModel.EBodenklassenVererbenExtranOp.CreateBodenklasse);
        viewModel.AttributBodenklassenAssignments[1].SelectedBodenklasse = viewModel.Bodenklassen.Single(b => b.Content == "Wiese");
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);

        using (var tool = new Bodenklassen2DVererbenTool(project, viewModel.FeatureClass, viewModel.SelectedBodenklassenAttribut, viewModel.AttributBodenklassenAssignments))
        {
            await tool.ExecuteAsync();
            // Both areas receive a class, but only one new class is created.
            Assert.Equal(2, tool.NumBodenklassenZugewiesen);
            Assert.Equal(1, tool.NumBodenklassenErzeugt);
        }

        Assert.Equal("Wiese", project.ExtranSystem.GetById<FlaecheDO>(first).Bodenklasse2D);
        // The second area gets Acker because Acker covers 80 of its 100 m² and Gruen only 20.
        Assert.Equal("Acker", project.ExtranSystem.GetById<FlaecheDO>(second).Bodenklasse2D);
    }

    [Fact]
    public async Task ModelGeneration_WritesTheModelDefinitionAndTheControlFile()
    {
        var project = await TestProject.CreateAsync("ModGen");
        var messages = new List<string>();
        // Every yes/no question is answered No, so the offer to load the generated model is
        // declined.
        Answer(messages, MessageBoxResult.No);
        ModellgeneratorparametersatzDO parameters = null;
        await TestProject.ChangeModelAsync(project, system =>
        {
            system.CreateEntity<Bodenklasse2DDO>().Name = "Wiese";
            system.CreateEntity<Bodenklasse2DDO>().Name = "Asphalt";
            // The 100 x 50 m boundary holds one drawn area and two buildings.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Square(0, 0, 100, 50);
            AddArea(system, Square(10, 10, 20, 20));
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(30, 10, 40, 20);
            system.CreateEntity<Abflusshindernis2DDO>().Geometry = Square(60, 10, 70, 20);
            parameters = system.CreateEntity<ModellgeneratorparametersatzDO>();
            // Gebaeude turns on the buildings output, which is checked later through a file named
            // buildings.
            parameters.Gebaeude = true;
            parameters.NameModellVerzeichnis = "Modell1";
            parameters.HoehendatenVerzeichnis = "/daten/dgm";
            parameters.StandardBodenklasse2D = "Wiese";
            parameters.Aufloesung = 2;
            parameters.GewuenschteZellgroesse = 4;
        });

        // The maker's parameter dialog starts the generation through the factory the module registered.
        await Evdania.HE_Editor.Core.Modellgenerierung.ModelgeneratorFactory.CreateModel(parameters);

        // The definition is a folder named after the model directory plus .def in the project's 2D
        // workspace.
        string definition = Path.Combine(project.Workspace2D, "Modell1.def");
        foreach (var file in new[] { "table.xml", "polyg.xml", "city.xml" })
        {
            // XmlDocument.Load throws on malformed XML, so this checks that the three index files
            // parse.
            new System.Xml.XmlDocument().Load(Path.Combine(definition, file));
        }
        // The file elements of polyg.xml name the other files of the definition, which must all
        // exist in the same folder.
        var files = System.Xml.Linq.XDocument.Load(Path.Combine(definition, "polyg.xml")).Descendants("file").Select(f => (string)f).ToList();
        Assert.Contains("boundary_1.xml", files);
        Assert.All(files, f => Assert.True(File.Exists(Path.Combine(definition, f)), f));
        var table = System.Xml.Linq.XDocument.Load(Path.Combine(definition, "table.xml"));
        // Both soil classes are written, numbered 0 and 1.
        Assert.Equal(new[] { "0", "1" }, table.Descendants("groundclasses").Single().Elements("class").Select(c => (string)c.Attribute("num")).OrderBy(n => n));
        var control = System.Xml.Linq.XDocument.Load(Path.Combine(project.Workspace2D, "Modelgenerator_Parameter.xml"));
        Assert.Equal("Modell1", (string)control.Descendants("modelname").Single());
        // The control file carries the model name and the elevation folder from the parameter set.
        Assert.Equal("/daten/dgm", (string)control.Descendants("elevation_data_directory").Single());
        Assert.DoesNotContain(Properties.Resources.ValidierungNichtErfolgreich, messages);
        // The folder holds nothing except the listed files and the three index files.
        Assert.Equal(files.Count + 3, Directory.GetFiles(definition).Length);
        Assert.Contains(files, f => f.StartsWith("buildings"));
        // The generator (stand-in beside the add-in) reads both and exits with 0: loading the model is offered.
        await Until(() => messages.Contains(Properties.Resources.FrageModellLaden));
    }

    [Fact]
    public async Task ModelGeneration_WithAFaultySoilClass_WritesNoDefinition()
    {
        var project = await TestProject.CreateAsync("ModGenFault");
        var messages = new List<string>();
        Answer(messages, MessageBoxResult.No);
        ModellgeneratorparametersatzDO parameters = null;
        await TestProject.ChangeModelAsync(project, system =>
        {
            system.CreateEntity<Bodenklasse2DDO>().Name = "Wiese";
            // An unnamed soil class makes validation fail before anything is written.
            system.CreateEntity<Bodenklasse2DDO>().Name = "";
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Square(0, 0, 100, 50);
            parameters = system.CreateEntity<ModellgeneratorparametersatzDO>();
            parameters.NameModellVerzeichnis = "Modell1";
            parameters.StandardBodenklasse2D = "Wiese";
            parameters.Aufloesung = 2;
        });

        await Evdania.HE_Editor.Core.Modellgenerierung.ModelgeneratorFactory.CreateModel(parameters);

        // The only message is the validation failure, and neither the definition folder nor the
        // control file is created.
        Assert.Equal(Properties.Resources.ValidierungNichtErfolgreich, Assert.Single(messages));
        Assert.False(Directory.Exists(Path.Combine(project.Workspace2D, "Modell1.def")));
        Assert.False(File.Exists(Path.Combine(project.Workspace2D, "Modelgenerator_Parameter.xml")));
    }

    [Fact]
    public async Task SimulationFinished_TheSimulationsMessageOverThePipeAsksWhetherToLoadThe2DResult()
    {
        var project = await TestProject.CreateAsync("Simulation");
        var messages = new List<string>();
        Answer(messages, MessageBoxResult.No);
        // Keeps the id in 40000..49999 and ties it to this test process; for example, process
        // 12345 gives 42345. The id also names the pipe.
        int processId = 40000 + Environment.ProcessId % 10000;

        // The simulation starter reports the started process to the actions the module registered.
        Evdania.HE_Editor.Core.EditorManager.Manager.SimulationCustomActions.OnProcessStarted(processId, "Lauf1");
        // The simulation's side: the pipe named by its process id, one message when it has finished.
        using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", processId.ToString(), System.IO.Pipes.PipeDirection.InOut))
        {
            // Waits up to 10 s for the module to listen on that pipe.
            await pipe.ConnectAsync(10000);
            var finished = new Evdania.Simulation.Messages.SimulationFinishedDTO { ProcessId = processId, ResultName = "Lauf1", Success = true };
            // The finished message is written as one serialized protobuf message.
            byte[] bytes = Google.Protobuf.MessageExtensions.ToByteArray(finished);
            await pipe.WriteAsync(bytes);
            await pipe.FlushAsync();
            // The wait stays inside the using block so the pipe is still open while the module
            // reads the message and asks its question.
            await Until(() => messages.Count > 0);
        }

        Assert.Equal(Properties.Resources.Frage2DErgebnisLaden, Assert.Single(messages));
        // Answered no: nothing is loaded, and the process is forgotten.
        var actions = (System.Collections.IDictionary)Evdania.HE_Editor.Core.EditorManager.Manager.SimulationCustomActions.GetType()
            .GetField("_simulationFinishedActions", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Evdania.HE_Editor.Core.EditorManager.Manager.SimulationCustomActions);
        await Until(() => actions.Count == 0);
        // No 2D result layer group is added to the map.
        Assert.DoesNotContain(MapView.Active.Map.Layers, l => l.Name == Properties.Resources.Layer2DErgebnisse);
    }

    [Fact]
    public async Task Show2DModel_LoadsTheChosenModelWithClassesOverItsHeights()
    {
        var project = await TestProject.CreateAsync("Model2D");
        // Two models; the chosen one has cells 10 m to 30 m high.
        Directory.CreateDirectory(Path.Combine(project.Workspace2D, "Ebene.model"));
        // The chosen model has three 1 m cells with heights 10, 30 and 22. The geodatabase is
        // closed at once so the loader can open it.
        Make2DGeodatabase(project, "Tal.model/Model2D.gdb", new[] { "Z" }, new[] { 10.0 }, new[] { 30.0 }, new[] { 22.0 }).Dispose();
        var viewModel = new Select2DItemViewModel(Item2DType.Model) { CloseAction = () => { } };
        await viewModel.InitItemListAsync();
        // Items are listed by folder name without the .model suffix.
        Assert.Equal(new[] { "Ebene", "Tal" }, viewModel.ItemList.Select(i => i.Description).OrderBy(n => n));
        viewModel.SelectedItem = viewModel.ItemList.Single(i => i.Description == "Tal").Value;
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);

        await new LayerLoader2DModel().Load2DModel(viewModel.SelectedItem);

        var group = (GroupLayer)MapView.Active.Map.Layers.Single(l => l.Name == Properties.Resources.LayerName2DModelle);
        var layer = (FeatureLayer)Assert.Single(group.Layers);
        Assert.Equal("Tal", layer.Name);
        Assert.True(layer.IsVisible);
        // The four classes of the layer file spread evenly from the lowest to the highest cell.
        var renderer = (CIMClassBreaksRenderer)layer.GetRenderer();
        Assert.Equal(10, renderer.MinimumBreak);
        // From 10 to 30 in four equal classes of 5: upper bounds 15, 20, 25 and 30.
        Assert.Equal(new[] { 15.0, 20, 25, 30 }, renderer.Breaks.Select(b => b.UpperBound));
        Assert.Equal("25 - 30", renderer.Breaks[3].Label);
    }

    [Fact]
    public async Task Show2DResult_LoadsALayerPerOutputTimeStepAndValue()
    {
        var project = await TestProject.CreateAsync("Result2D");
        Directory.CreateDirectory(Path.Combine(project.Workspace2D, "Lauf2.result"));
        var start = new DateTime(2024, 6, 1, 12, 0, 0);
        // The result has two cells. WL1/WL2 hold water levels, V1 the velocity and R1 its
        // direction, and the geodatabase stays open for the table written below.
        using (var gdb = Make2DGeodatabase(project, "Lauf1.result/Result2D.gdb", new[] { "WL1", "WL2", "V1", "R1" }, new[] { 0.1, 0.3, 0.5, 90 }, new[] { 0.2, 0.4, 0.6, 180 }))
        {
            var builder = new ArcGIS.Core.Data.DDL.SchemaBuilder(gdb);
            // The output step table has two date fields and five text fields of 50 characters.
            builder.Create(new ArcGIS.Core.Data.DDL.TableDescription("Layer_AusgabeZeitschritt",
                new[] { "Zeitpunkt", "ZeitpunktEnde" }.Select(n => new ArcGIS.Core.Data.DDL.FieldDescription(n, FieldType.Date))
                .Concat(new[] { "DisplayNameWaterLevel", "ColumnNameWaterLevel", "DisplayNameVelocity", "ColumnNameVelocity", "ColumnNameVelocityDirection" }
                    .Select(n => ArcGIS.Core.Data.DDL.FieldDescription.CreateStringField(n, 50)))));
            Assert.True(builder.Build());
            using var table = gdb.OpenDataset<Table>("Layer_AusgabeZeitschritt");
            // The later step comes first and has no velocity column: it gets a water level layer only.
            foreach (var step in new[] { (10, "WL2", (string)null, (string)null), (5, "WL1", "V1", "R1") })
            {
                using var buffer = table.CreateRowBuffer();
                buffer["Zeitpunkt"] = start.AddMinutes(step.Item1);
                buffer["ZeitpunktEnde"] = start.AddMinutes(step.Item1 + 5);
                buffer["DisplayNameWaterLevel"] = "Wasserstand " + step.Item1;
                buffer["ColumnNameWaterLevel"] = step.Item2;
                buffer["DisplayNameVelocity"] = "Geschwindigkeit " + step.Item1;
                buffer["ColumnNameVelocity"] = step.Item3;
                buffer["ColumnNameVelocityDirection"] = step.Item4;
                table.CreateRow(buffer).Dispose();
            }
        }
        var viewModel = new Select2DItemViewModel(Item2DType.Result);
        await viewModel.InitItemListAsync();
        // Both result folders are listed, including Lauf2, which is only an empty folder.
        Assert.Equal(2, viewModel.ItemList.Count);

        await new LayerLoader2DResult().Load2DResult(viewModel.ItemList.Single(i => i.Description == "Lauf1").Value);

        var results = (GroupLayer)MapView.Active.Map.Layers.Single(l => l.Name == Properties.Resources.Layer2DErgebnisse);
        var steps = (GroupLayer)((GroupLayer)results.Layers.Single(l => l.Name == "Lauf1")).Layers.Single();
        List<FeatureLayer> LayersOf(string name) => ((GroupLayer)steps.Layers.Single(l => l.Name == name)).Layers.Cast<FeatureLayer>().ToList();
        var waterLevels = LayersOf(Properties.Resources.LayerGroupAusgabezeitschritteWasserstand);
        // The layers follow time, not insertion order: the 5-minute step comes first although it
        // was written second.
        Assert.Equal(new[] { "Wasserstand 5", "Wasserstand 10" }, waterLevels.Select(l => l.Name));
        Assert.Equal(new[] { "WL1", "WL2" }, waterLevels.Select(l => ((CIMClassBreaksRenderer)l.GetRenderer()).Field));
        // Each layer's time range starts at its step's Zeitpunkt.
        Assert.Equal(start.AddMinutes(10), waterLevels[1].TimeParameters.TimeRange.Start);
        // Only the 5-minute step names a velocity column, so there is exactly one velocity layer.
        var velocity = (CIMClassBreaksRenderer)Assert.Single(LayersOf(Properties.Resources.LayerGroupAusgabezeitschritteFliessgeschwindigkeit)).GetRenderer();
        Assert.Equal("V1", velocity.Field);
        // The arrows are rotated by the direction column, given in brackets as a field expression.
        Assert.Equal("[R1]", ((CIMRotationVisualVariable)velocity.VisualVariables.Single()).VisualVariableInfoZ.Expression);
    }

    [Fact]
    public async Task AssignedAreas_ToggleALayerOfThePipesAreas_WithOrWithoutDrawnAreas()
    {
        var project = await TestProject.CreateAsync("Zugeordnet");
        await TestProject.ChangeModelAsync(project, system =>
        {
            // The three manholes lie 50 m apart along the line y = Y0.
            var nodes = Enumerable.Range(0, 3).Select(i =>
            {
                var node = system.CreateEntity<SchachtDO>();
                node.Name = "S" + i;
                node.XKoordinate = X0 + 50 * i;
                node.YKoordinate = Y0;
                return node;
            }).ToList();
            // Each pipe joins neighbouring manholes: R0 runs from S0 to S1 and R1 from S1 to S2.
            var pipes = Enumerable.Range(0, 2).Select(i =>
            {
                var pipe = system.CreateEntity<RohrDO>();
                pipe.Name = "R" + i;
                pipe.SchachtOben = nodes[i].Name;
                pipe.SchachtUnten = nodes[i + 1].Name;
                pipe.UpdateGeometry();
                return pipe;
            }).ToList();
            // R0 drains a drawn paved area and an unpaved one without a drawing.
            var drawn = system.CreateEntity<FlaecheDO>();
            drawn.Geometry = Square(X0, Y0 + 10, X0 + 50, Y0 + 60);
            drawn.IstPolygonalflaeche = true;
            drawn.Typ = ETypFlaechenArt2.Befestigt;
            drawn.Groesse = 0.25;
            drawn.HaltungRef = pipes[0];
            var fictitious = system.CreateEntity<FlaecheDO>();
            fictitious.Typ = ETypFlaechenArt2.Unbefestigt;
            fictitious.Groesse = 0.1;
            fictitious.HaltungRef = pipes[0];
        });
        // Returns null while no layer of that name is in the map, which the last wait uses.
        Layer Layer() => MapView.Active.Map.GetLayersAsFlattenedList().SingleOrDefault(l => l.Name == Properties.Resources.ZugeordneteFlaechen);
        string[] Fields() => ((CIMChartRenderer)((FeatureLayer)Layer()).GetRenderer()).FieldNames;

        Click("FogProModule_MenuItems_ButtonZugeordneteFlaechen");
        // The layer gets one feature per pipe, so two.
        await Until(() => Layer() != null && ((FeatureLayer)Layer()).GetFeatureClass().GetCount() == 2);

        var rows = RowsOf((FeatureLayer)Layer()).OrderBy(r => r["Name"]).ToList();
        // R0 sorts first. The plain fields sum all areas of a type (0.25 paved, 0.1 unpaved),
        // while the OhneGeometrische fields sum only the undrawn ones (0 paved, 0.1 unpaved).
        Assert.Equal(new object[] { 0.25, 0.1, 0.0, 0.1 }, new[] { "BefestigteFlaeche", "UnbefestigteFlaeche", "BefestigteFlaecheOhneGeometrische", "UnbefestigteFlaecheOhneGeometrische" }.Select(f => rows[0][f]));
        // R1 drains no areas, so its sums are 0.
        Assert.Equal(0.0, rows[1]["UnbefestigteFlaeche"]);
        // The chart starts with the two plain fields.
        Assert.Equal(new[] { "BefestigteFlaeche", "UnbefestigteFlaeche" }, Fields());
        // The check box starts unchecked: the first click checks it (with drawn areas, as before), the second unchecks it.
        Click("FogProModule_Visualization2D_SplitButtonZugeordneteFlaechen_CheckboxFlaechenMitGeometrie");
        Click("FogProModule_Visualization2D_SplitButtonZugeordneteFlaechen_CheckboxFlaechenMitGeometrie");
        // After the two clicks the chart switches to the fields of the undrawn areas.
        await Until(() => Fields()[0] == "BefestigteFlaecheOhneGeometrische");
        Assert.Equal("UnbefestigteFlaecheOhneGeometrische", Fields()[1]);

        // Clicking the button again removes the layer.
        Click("FogProModule_MenuItems_ButtonZugeordneteFlaechen");
        await Until(() => Layer() == null);
    }

    /// <summary>
    /// Finds the add-in control by its DAML id and runs it as a command, the way a click in the
    /// ribbon would.
    /// </summary>
    private static void Click(string damlId) => ((System.Windows.Input.ICommand)ArcGIS.Desktop.Framework.FrameworkApplication.GetPlugInWrapper(damlId)).Execute(null);

    /// <summary>
    /// The cursor does not recycle, so each Row in the list stays valid after the next MoveNext;
    /// the rows are not disposed.
    /// </summary>
    private static List<Row> RowsOf(FeatureLayer layer)
    {
        var rows = new List<Row>();
        using var cursor = layer.GetFeatureClass().Search(null, false);
        while (cursor.MoveNext())
        {
            rows.Add(cursor.Current);
        }
        return rows;
    }

    /// <summary>
    /// Makes the geodatabase at the path in the project's 2D workspace with the polygon class "Topo":
    /// one 1 m cell in a row per value set, its values in the named double fields.
    /// </summary>
    private static Geodatabase Make2DGeodatabase(FogProProject project, string path, string[] fields, params double[][] cells)
    {
        // Creates the folders on the way, such as Tal.model, so that the file geodatabase can be
        // created inside them.
        string gdbPath = Path.Combine(project.Workspace2D, path);
        Directory.CreateDirectory(Path.GetDirectoryName(gdbPath));
        var gdb = ArcGIS.Core.Data.DDL.SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbPath)));
        var builder = new ArcGIS.Core.Data.DDL.SchemaBuilder(gdb);
        // Every named field is a double, and the shape is a polygon in the project's spatial
        // reference.
        builder.Create(new ArcGIS.Core.Data.DDL.FeatureClassDescription("Topo", fields.Select(f => new ArcGIS.Core.Data.DDL.FieldDescription(f, FieldType.Double)),
            new ArcGIS.Core.Data.DDL.ShapeDescription(GeometryType.Polygon, project.SpatialReference)));
        Assert.True(builder.Build());
        using var topo = gdb.OpenDataset<FeatureClass>("Topo");
        var converter = new FogProModule.Common.GeometryUtils.NetTopoGeometryConverter2();
        // Cell i is the 1 m square from X0 + i, so the cells sit side by side in one row; cells[i]
        // holds one value per field, in field order.
        for (int i = 0; i < cells.Length; i++)
        {
            using var buffer = topo.CreateRowBuffer();
            for (int f = 0; f < fields.Length; f++)
            {
                buffer[fields[f]] = cells[i][f];
            }
            buffer[topo.GetDefinition().GetShapeField()] = converter.GetEsriPolygonFromNetTopoMultiPolygon(Square(X0 + i, Y0, X0 + i + 1, Y0 + 1), project.SpatialReference);
            topo.CreateRow(buffer).Dispose();
        }
        // The geodatabase is returned open, and the caller must dispose it.
        return gdb;
    }

    /// <summary>
    /// Records the message boxes' texts and answers them: yes/no questions with the given answer,
    /// the others OK.
    /// </summary>
    private static void Answer(List<string> messages, MessageBoxResult yesNoAnswer)
    {
        // Replaces the host's message box for the rest of the run, and a later call replaces it
        // again. The lock is needed because boxes may be raised off the test's thread.
        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Answer = (text, caption, button) =>
        {
            lock (messages)
            {
                messages.Add(text);
            }
            // Buttons other than YesNo are always answered OK.
            return button == MessageBoxButton.YesNo ? yesNoAnswer : MessageBoxResult.OK;
        };
    }

    /// <summary>The analysis parameters as the button takes them from the dialog.</summary>
    private static TopoAnalysisParameter Parameter(FogProProject project, TopoAnalysisViewModel viewModel) => new()
    {
        RasterDirectoryPath = viewModel.SelectedGelaendemodellRaster?.AbsPath,
        DoCreateSinks = viewModel.SenkenBestimmen,
        DoCreateFlowPaths = viewModel.FliesswegeBestimmen,
        DoCreateCatchments = viewModel.EinzugsgebieteBestimmen,
        DoConsiderBuildings = viewModel.AbflusshindernisseBeruecksichtigen,
        MinSinkArea = viewModel.MindestFlaecheSenken,
        MinSinkVolume = viewModel.MindestVolumenSenken,
        MinSinkDepth = viewModel.MindestTiefeSenken,
        DoOutputAccumulationRaster = viewModel.AusgabeAbflussakkumulationsraster,
        MinimumFlowPathCatchment = viewModel.MindestgroesseFliesswegEinzugsgebiet,
        SpatialReference = project.SpatialReference,
        LayerCatchmentAnalysisArea = viewModel.SelectedPolygonLayer,
    };

    /// <summary>
    /// Picks the feature layer of that name and reads all its rows.
    /// </summary>
    private static List<Row> RowsOf(GroupLayer group, string layerName)
        => RowsOf((FeatureLayer)group.Layers.Single(l => l.Name == layerName && l is FeatureLayer));

    /// <summary>
    /// NTS's Envelope takes x1, x2, y1, y2, hence the change in argument order; the single polygon
    /// is wrapped as a multipolygon, as the model entities expect.
    /// </summary>
    private static Nts.MultiPolygon Square(double xMin, double yMin, double xMax, double yMax)
    {
        var factory = new Nts.GeometryFactory();
        return factory.CreateMultiPolygon(new[] { (Nts.Polygon)factory.ToGeometry(new Nts.Envelope(xMin, xMax, yMin, yMax)) });
    }

    /// <summary>Writes a 32-bit float GeoTIFF of the DEM grid through the host's raster API (row 0 is the north edge).</summary>
    private static async Task WriteDemAsync(string directory, string fileName, Func<int, int, double> value)
    {
        // The geoprocessing tool creates a one-band 32-bit float template raster in spatial
        // reference 25832, whose full raster is then resized and filled.
        string templateDirectory = Directory.CreateTempSubdirectory().FullName;
        var result = await Geoprocessing.ExecuteToolAsync("management.CreateRasterDataset", Geoprocessing.MakeValueArray(
            templateDirectory, "template.tif", 1, "32_BIT_FLOAT", SpatialReferenceBuilder.CreateSpatialReference(25832), 1));
        Assert.False(result.IsFailed);
        using var templateStore = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(templateDirectory), FileSystemDatastoreType.Raster));
        using var template = templateStore.OpenDataset<RasterDataset>("template.tif");
        using var raster = template.CreateFullRaster();
        // Ten columns and eight rows over a 10 x 8 m extent give 1 m cells.
        raster.SetWidth(Columns);
        raster.SetHeight(Rows);
        raster.SetExtent(EnvelopeBuilderEx.CreateEnvelope(X0, Y0, X0 + Columns, Y0 + Rows, SpatialReferenceBuilder.CreateSpatialReference(25832)));
        // -9999 marks no data; every cell below gets a real value.
        raster.SetNoDataValue(-9999f);
        // One block covers the whole raster, so a single write at (0, 0) fills it.
        using var cursor = raster.CreateCursor(Columns, Rows);
        var block = cursor.Current;
        // The array is indexed column first, cells[x, y], with y counted from the north edge.
        var cells = new float[Columns, Rows];
        for (int x = 0; x < Columns; x++)
        {
            for (int y = 0; y < Rows; y++)
            {
                cells[x, y] = (float)value(x, y);
            }
        }
        block.SetPixelData(0, cells);
        raster.Write(0, 0, block);
        using var store = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(directory), FileSystemDatastoreType.Raster));
        // SaveAs writes the GeoTIFF into the target folder, and the returned dataset is closed at
        // once so the file can be read.
        raster.SaveAs(fileName, store, "TIFF").Dispose();
    }
}
