/*
 * End-to-end tests for four GALMEVIK OAK jobs: clipping, adjusting to reference points, generating
 * rain series and tabling a series file. Each test builds a TestProject and edits its model
 * through ChangeModelAsync. It then writes GeoTIFF rasters with OakDirectoryAsync and
 * WriteRasterAsync, sets up the view model the way the dialog would, and calls OkCommand before
 * handing the view model (or the table creator) to the tool's ExecuteAsync. Results are read back
 * through ReadRaster, ReadSeries or the geodatabase API. Every raster value comes from Rain, so
 * any expected number can be recomputed from scenario, step, column and row.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.RasterProcessing;
using FogProModule.Common.UI;
using FogProModule.Exceptions;
using FogProModule.GALMEVIKTools;
using FogProModule.GALMEVIKTools.UI.ViewModels;
using Xunit;
using Nts = NetTopologySuite.Geometries;

namespace FogProModule.Tests;

/// <summary>
/// The GALMEVIK heavy-rain jobs (OAK rasters): each through its view model as the dialog leaves it,
/// then the tool, on rasters written here as GeoTIFF in the layout of an OAK raster folder.
/// </summary>
public class GalmevikJobsTests
{
    // The OAK rasters: 4 columns by 3 rows of 10 m cells, lower left corner at (X0, Y0).
    private const double X0 = 500000, Y0 = 5700000, Cell = 10;
    /// <summary>
    /// ReadRaster returns arrays indexed [column, row], and row 0 is the top row (largest Y). A
    /// point at Y0 + 25 therefore lies in row 0, and one at Y0 + 5 lies in row 2.
    /// </summary>
    private const int Columns = 4, Rows = 3;
    private const short NoData = -9999;

    [Fact]
    public async Task ClipOakRaster_CutsEveryRasterOfTheChosenScenariosToTheModelBoundary()
    {
        var project = await TestProject.CreateAsync("Clip");
        // The model boundary covers the two left columns.
        await TestProject.ChangeModelAsync(project, system =>
        {
            // Spans X0..X0+20, so only columns 0 and 1 fall inside; all three rows are kept.
            system.CreateEntity<Modellgrenze2DDO>().Geometry = Square(X0, Y0, X0 + 2 * Cell, Y0 + Rows * Cell);
        });
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem, EOakScenario.UnverschlaemmtSelten, EOakScenario.VerschlaemmtAussergewoehnlich);
        await WriteRasterAsync(input, "OAK_SEL_V_1HSUM.tif", (x, y) => 7);
        // Deleting the 60-minute raster leaves that scenario incomplete, so the view model must
        // not offer it.
        File.Delete(Path.Combine(input, "OAK_AUS_V_60.tif"));
        string parent = Directory.CreateTempSubdirectory().FullName;
        // An output folder of an earlier run is replaced (the question's default answer is yes).
        Directory.CreateDirectory(Path.Combine(parent, "OAK_zugeschnitten"));
        File.WriteAllText(Path.Combine(parent, "OAK_zugeschnitten", "alt.txt"), "");

        var viewModel = new ClipOakRasterViewModel(project);
        // Loads the polygon layers the view model offers for clipping.
        await viewModel.UpdatePolygonLayersAsync();
        viewModel.OakRasterInputDirectory = input;
        viewModel.OutputParentDirectory = parent;
        // Offered are the complete scenarios only; one of them is left out.
        Assert.Equal(new[] { EOakScenario.UnverschlaemmtSelten, EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem },
            viewModel.Scenarios.Select(s => s.ScenarioType));
        // Leaves two scenarios of 12 rasters each; the extra 1HSUM raster makes the 25 files
        // counted below.
        viewModel.Scenarios[0].IsEnabled = false;
        viewModel.OkCommand.Execute(null);
        await new GalmevikClipOakRasterTool(project).ExecuteAsync(viewModel);

        string output = Path.Combine(parent, "OAK_zugeschnitten");
        // The count is exactly 25, so the old alt.txt must be gone: the earlier folder was
        // replaced, not merged.
        Assert.Equal(25, Directory.GetFiles(output).Length);
        Assert.Empty(Directory.GetFiles(output, "OAK_SEL_UV*"));
        var clipped = ReadRaster(output, "OAK_EXT_V_15.tif");
        // Column 0 holds rows 0..2 and column 1 holds rows 0..2: 2 columns × 3 rows, the left half
        // of the 4×3 grid.
        Assert.Equal(new[,] { { 4200, 4201, 4202 }, { 4210, 4211, 4212 } }, clipped);
        // Column 1, row 2 is the bottom cell of the last kept column; the non-step raster is
        // clipped too.
        Assert.Equal(7, ReadRaster(output, "OAK_SEL_V_1HSUM.tif")[1, 2]);
    }

    [Fact]
    public async Task ClipOakRaster_WithoutAScenario_StopsBeforeWritingAnything()
    {
        var project = await TestProject.CreateAsync("ClipNone");
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem);
        string parent = Directory.CreateTempSubdirectory().FullName;
        var viewModel = new ClipOakRasterViewModel(project)
        {
            OakRasterInputDirectory = input,
            OutputParentDirectory = parent,
            ClipToOtherLayer = true,
        };
        // With every scenario off and ClipToOtherLayer set but no layer chosen, two problems are
        // present at once.
        foreach (var scenario in viewModel.Scenarios)
        {
            scenario.IsEnabled = false;
        }
        viewModel.OkCommand.Execute(null);

        var error = await Assert.ThrowsAsync<ValidationException>(() => new GalmevikClipOakRasterTool(project).ExecuteAsync(viewModel));

        // Both messages appear in one exception, so validation gathers all problems before
        // throwing.
        Assert.Contains("keine Szenarien", error.Message);
        Assert.Contains("kein Layer", error.Message);
        // The parent stays empty; not even the OAK_zugeschnitten folder may be created.
        Assert.Empty(Directory.GetFileSystemEntries(parent));
    }

    [Fact]
    public async Task AdjustOakRaster_GivesEachAreaTheRainOfItsReferencePoint()
    {
        var project = await TestProject.CreateAsync("Adjust");
        string firstName = null, secondName = null;
        // Two manholes as reference points (cells 0,0 and 3,2) and two areas naming them (cells 1,0 + 1,1 and 2,2).
        await TestProject.ChangeModelAsync(project, system =>
        {
            var first = system.CreateEntity<SchachtDO>();
            first.XKoordinate = X0 + 5;
            first.YKoordinate = Y0 + 25;
            var second = system.CreateEntity<SchachtDO>();
            second.XKoordinate = X0 + 35;
            second.YKoordinate = Y0 + 5;
            var area = system.CreateEntity<Abflusshindernis2DDO>();
            area.Geometry = Square(X0 + 10, Y0 + 10, X0 + 20, Y0 + 30);
            area.Kommentar = first.Name;
            area = system.CreateEntity<Abflusshindernis2DDO>();
            area.Geometry = Square(X0 + 20, Y0, X0 + 30, Y0 + 10);
            area.Kommentar = second.Name;
            (firstName, secondName) = (first.Name, second.Name);
        });
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem);
        // A 1HSUM raster of constant 7 tells the copied value (7) apart from one the tool computes
        // from the time steps.
        await WriteRasterAsync(input, "OAK_SEL_V_1HSUM.tif", (x, y) => 7);
        string parent = Directory.CreateTempSubdirectory().FullName;
        var areas = project.FogProMap.GetFeatureLayerByClassName("Abflusshindernis2DDO");
        var manholes = project.FogProMap.GetFeatureLayerByClassName("SchachtDO");

        var viewModel = new AdjustOAKRasterViewModel(project);
        // Reference layers fill asynchronously after construction, so the test polls before
        // choosing layers.
        await Until(() => viewModel.ReferenceLayers.Count > 0);
        viewModel.InputDirectory = input;
        viewModel.OutputDirectory = parent;
        viewModel.SelectedPolygonLayer = Assert.Single(viewModel.PolygonLayers, l => l == areas);
        viewModel.SelectedReferenceLayer = Assert.Single(viewModel.ReferenceLayers, l => l == manholes);
        // Column lists load only after a layer is selected, so the test waits again.
        await Until(() => viewModel.PolygonLayerColumns.Count > 0 && viewModel.ReferenceLayerColumns.Count > 0);
        // The polygon layer's Kommentar column holds the reference name, and the point layer's
        // Name column is matched against it.
        viewModel.SelectedReferenceIDColumn = Assert.Single(viewModel.PolygonLayerColumns, c => c == "Kommentar");
        viewModel.SelectedIDColumn = Assert.Single(viewModel.ReferenceLayerColumns, c => c == "Name");
        Assert.True(viewModel.OkEnabled);
        viewModel.OkCommand.Execute(null);
        await new GalmevikAdjustOakRasterTool(project).ExecuteAsync(viewModel);

        string output = Path.Combine(parent, "OAK_angepasst");
        var adjusted = ReadRaster(output, "OAK_EXT_V_20.tif");
        // The test pairs the 20-minute raster with time step 3 of the extreme scenario.
        int Input(int x, int y) => Rain(EOakScenario.VerschlaemmtExtrem, 3, x, y);
        // Rows of this literal are columns. Column 1 rows 0 and 1 take cell (0,0), column 2 row 2
        // takes cell (3,2), and every other cell keeps its input.
        Assert.Equal(new[,]
        {
            { Input(0, 0), Input(0, 1), Input(0, 2) },
            { Input(0, 0), Input(0, 0), Input(1, 2) },
            { Input(2, 0), Input(2, 1), Input(3, 2) },
            { Input(3, 0), Input(3, 1), Input(3, 2) },
        }, adjusted);
        // The sum over all 12 steps of the first reference cell: what a 1h-sum cell inside its
        // area must hold.
        int firstSum = Enumerable.Range(0, 12).Sum(step => Rain(EOakScenario.VerschlaemmtSelten, step, 0, 0));
        var sum = ReadRaster(output, "OAK_SEL_V_1HSUM.tif");
        // Cell (1,1) lies in the first area and gets firstSum, not 7, so the sum is computed from
        // the steps. Cell (0,0) is outside every area and keeps 7.
        Assert.Equal((firstSum, 7), (sum[1, 1], sum[0, 0]));
        // The extreme scenario had no 1HSUM input, so no adjusted 1HSUM raster is written for it.
        Assert.False(File.Exists(Path.Combine(output, "OAK_EXT_V_1HSUM.tif")));
        // Per scenario a feature class of the changed areas with the series of their reference point.
        using var changed = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(output, "GeaenderteBereiche.gdb"))));
        using var areasOfScenario = changed.OpenDataset<FeatureClass>("OAK_SEL_V");
        using var cursor = areasOfScenario.Search();
        var rows = new Dictionary<string, (int, int)>();
        while (cursor.MoveNext())
        {
            // Keys each changed-area row by its reference point name and keeps its 60-minute value
            // and 1h sum.
            rows[(string)cursor.Current["Referenzpunkt"]] = (Convert.ToInt32(cursor.Current["OAK_WERT_60"]), Convert.ToInt32(cursor.Current["OAK_WERT_1h_SUM"]));
        }
        Assert.Equal(2, rows.Count);
        // The 60-minute value is step 11, the last of the twelve, at the reference cell (0,0).
        Assert.Equal((Rain(EOakScenario.VerschlaemmtSelten, 11, 0, 0), firstSum), rows[firstName]);
        Assert.Equal(Rain(EOakScenario.VerschlaemmtSelten, 11, 3, 2), rows[secondName].Item1);
        using var other = changed.OpenDataset<FeatureClass>("OAK_EXT_V");
        // The extreme scenario gets its own feature class with the same two areas.
        Assert.Equal(2, other.GetCount());
    }

    // An area that names a point not in the point layer, or two areas on one cell, are refused before any raster is written.
    [Theory]
    [InlineData("Unbekannt", 10, "Der Referenzpunkt Unbekannt")]
    [InlineData(null, 0, "überlappen")]
    public async Task AdjustOakRaster_WithAWrongArea_WritesNoRaster(string reference, double left, string expected)
    {
        var project = await TestProject.CreateAsync("AdjustWrong");
        await TestProject.ChangeModelAsync(project, system =>
        {
            var manhole = system.CreateEntity<SchachtDO>();
            manhole.XKoordinate = X0 + 5;
            manhole.YKoordinate = Y0 + 5;
            var area = system.CreateEntity<Abflusshindernis2DDO>();
            area.Geometry = Square(X0, Y0, X0 + 10, Y0 + 10);
            area.Kommentar = manhole.Name;
            area = system.CreateEntity<Abflusshindernis2DDO>();
            // With left = 10 the second area covers column 1, row 2, next to the first. With left
            // = 0 it covers the same cell as the first.
            area.Geometry = Square(X0 + left, Y0, X0 + left + 10, Y0 + 10);
            area.Kommentar = reference ?? manhole.Name;
        });
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten);
        string parent = Directory.CreateTempSubdirectory().FullName;
        var viewModel = new AdjustOAKRasterViewModel(project);
        await Until(() => viewModel.ReferenceLayers.Count > 0);
        viewModel.InputDirectory = input;
        viewModel.OutputDirectory = parent;
        viewModel.SelectedPolygonLayer = project.FogProMap.GetFeatureLayerByClassName("Abflusshindernis2DDO");
        viewModel.SelectedReferenceLayer = project.FogProMap.GetFeatureLayerByClassName("SchachtDO");
        viewModel.SelectedReferenceIDColumn = "Kommentar";
        viewModel.SelectedIDColumn = "Name";
        viewModel.OkCommand.Execute(null);

        var error = await Assert.ThrowsAsync<ValidationException>(() => new GalmevikAdjustOakRasterTool(project).ExecuteAsync(viewModel));

        Assert.Contains(expected, error.Message);
        // Directory.GetFiles throws on a missing directory, so this also requires the
        // OAK_angepasst folder to exist after the refused run.
        Assert.Empty(Directory.GetFiles(Path.Combine(parent, "OAK_angepasst"), "*.tif"));
    }

    [Fact]
    public async Task GenerateOakRainseries_WritesTheSeriesOfEveryModelCellAndBuildingPerScenario()
    {
        var project = await TestProject.CreateAsync("Rainseries");
        await TestProject.ChangeModelAsync(project, system =>
        {
            var building = system.CreateEntity<Abflusshindernis2DDO>();
            building.Name = "H1";
            // H1 covers cells (0,2) and (1,2) in the bottom row.
            building.Geometry = Square(X0, Y0, X0 + 20, Y0 + 10);
            building = system.CreateEntity<Abflusshindernis2DDO>();
            building.Name = "H2";
            // H2 is a 3 m square inside cell (3,1) that does not contain the cell centre (X0+35,
            // Y0+15).
            building.Geometry = Square(X0 + 31, Y0 + 11, X0 + 34, Y0 + 14);
        });
        string model = Path.Combine(project.Workspace2D, "Modell.model");
        // Model cell 1 holds the centre of cell (0,0), model cell 2 those of (2,1), (3,1) and (3,2).
        MakeModel(model, (1, new[] { (0.0, 30.0), (18.0, 30.0), (0.0, 12.0) }), (2, new[] { (16.0, 22.0), (40.0, 22.0), (40.0, -2.0) }));
        // An empty .model folder, so the item list is expected to show it alongside Modell.
        Directory.CreateDirectory(Path.Combine(project.Workspace2D, "Anderes.model"));
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem);
        // A series of the same name is replaced (the question's default answer is yes).
        File.WriteAllText(Path.Combine(project.Workspace2D, "Extrem.2dr"), "alt");

        var viewModel = new GenerateRainseriesViewModel();
        await viewModel.InitItemListAsync();
        Assert.Equal(new[] { "Anderes", "Modell" }, viewModel.ItemList.Select(i => i.Description).Order());
        viewModel.SelectedItem = viewModel.ItemList.Single(i => i.Description == "Modell").Value;
        viewModel.OakRasterDirectory = input;
        // Renames only the extreme scenario; the other scenario keeps its default file name,
        // OAK_SEL_V.2dr.
        viewModel.Scenarios.Single(s => s.ScenarioType == EOakScenario.VerschlaemmtExtrem).RainseriesName = "Extrem";
        viewModel.OkCommand.Execute(null);
        await new GalmevikGenerateOakRainseriesTool(project).ExecuteAsync(viewModel);

        var series = ReadSeries(Path.Combine(project.Workspace2D, "OAK_SEL_V.2dr"), out string guid, out var buildings);
        // The series' guid must equal the model folder's guid.txt as it exists after the run.
        Assert.Equal(File.ReadAllText(Path.Combine(model, "guid.txt")), guid);
        // Series values are raster values divided by ten, so each step adds 100 / 10 = 10.
        double[] Expected(double first) => Enumerable.Range(0, 12).Select(step => first + 10 * step).ToArray();
        AssertSeries(Expected(200), series[1]);
        // Model cell 2 is the mean of cells (2,1), (3,1) and (3,2): digits 21, 31 and 32 average
        // 28, which adds 2.8 to the base 200.
        AssertSeries(Expected(202.8), series[2]);
        // H1 averages cells (0,2) and (1,2): digits 2 and 12 give 7, which adds 0.7.
        AssertSeries(Expected(200.7), buildings["H1"]);
        // H2 takes cell (3,1), digits 31, adding 3.1. A building is matched to the cell it lies in
        // even when it misses that cell's centre.
        AssertSeries(Expected(203.1), buildings["H2"]);
        var extreme = ReadSeries(Path.Combine(project.Workspace2D, "Extrem.2dr"), out string extremeGuid, out _);
        // Extrem.2dr was replaced: it now holds the same model guid, and cell 1 starts with the
        // extreme scenario's step 0 value, 400.
        Assert.Equal((guid, 400.0), (extremeGuid, extreme[1][0]));
    }

    [Fact]
    public async Task GenerateOakRainseries_WhenARasterIsGoneBeforeTheRun_WritesNoSeries()
    {
        var project = await TestProject.CreateAsync("RainseriesMissing");
        string model = Path.Combine(project.Workspace2D, "Modell.model");
        MakeModel(model, (1, new[] { (0.0, 30.0), (18.0, 30.0), (0.0, 12.0) }));
        string input = await OakDirectoryAsync(EOakScenario.VerschlaemmtSelten, EOakScenario.VerschlaemmtExtrem);
        var viewModel = new GenerateRainseriesViewModel();
        await viewModel.InitItemListAsync();
        viewModel.SelectedItem = viewModel.ItemList.Single().Value;
        viewModel.OakRasterDirectory = input;
        viewModel.OkCommand.Execute(null);
        // The raster is deleted after OK, so only the tool's own run can notice it is gone.
        File.Delete(Path.Combine(input, "OAK_SEL_V_35.tif"));

        var error = await Assert.ThrowsAsync<FileNotFoundException>(() => new GalmevikGenerateOakRainseriesTool(project).ExecuteAsync(viewModel));

        Assert.Contains("OAK_SEL_V_35.tif", error.Message);
        // Writing no file at all means the rasters of every scenario are read or checked before
        // the first series file is written.
        Assert.Empty(Directory.GetFiles(project.Workspace2D, "*.2dr"));
    }

    [Fact]
    public async Task MakeOakTable_CopiesTheCellSeriesOfARainSeriesFileIntoANewTable()
    {
        var project = await TestProject.CreateAsync("OakTable");
        var writer = new RainSeries2DWriter();
        var cells = new Dictionary<int, double[]>
        {
            [3] = Enumerable.Range(0, 12).Select(i => i * 0.5).ToArray(),
            [8] = Enumerable.Range(0, 12).Select(i => 10.0 + i).ToArray(),
        };
        using (var file = File.Create(Path.Combine(project.Workspace2D, "Starkregen.2dr")))
        {
            // Building series go into the file as well; the table is expected to hold cell series
            // only.
            writer.WriteToStream(cells, new Dictionary<string, double[]> { ["H1"] = new double[12] }, "guid", file);
        }
        using (var file = File.Create(Path.Combine(project.Workspace2D, "Anderer.2dr")))
        {
            // An empty series file, which still shows up in the item list.
            writer.WriteToStream(new Dictionary<int, double[]>(), new Dictionary<string, double[]>(), "guid", file);
        }
        string gdb = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Ziel.gdb");
        SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb))).Dispose();

        var viewModel = new MakeOakTableViewModel { HelpCommand = new HelpCommand("9722") };
        viewModel.InitItemList();
        // Items come back ordered by name, so index 1 is Starkregen.
        Assert.Equal(new[] { "Anderer", "Starkregen" }, viewModel.ItemList.Select(i => i.Description));
        viewModel.SelectedItem = viewModel.ItemList[1].Value;
        viewModel.TargetGeodatabasePath = gdb;
        viewModel.TableName = "OAK_Tabelle";
        viewModel.OkCommand.Execute(null);
        await new GalmevikRainSeriesTableCreator(project, viewModel).ExecuteAsync();

        using (var geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdb))))
        using (var table = geodatabase.OpenDataset<Table>("OAK_Tabelle"))
        using (var cursor = table.Search())
        {
            var rows = new Dictionary<int, double[]>();
            while (cursor.MoveNext())
            {
                // Each row holds an ID and the twelve values R0 to R11.
                rows[Convert.ToInt32(cursor.Current["ID"])] = Enumerable.Range(0, 12).Select(i => Convert.ToDouble(cursor.Current[$"R{i}"])).ToArray();
            }
            // Exact equality: one row per cell series, none for H1.
            Assert.Equal(cells, rows);
        }

        // A second run under the same name is refused: the table is never replaced.
        var error = await Assert.ThrowsAsync<ValidationException>(() => new GalmevikRainSeriesTableCreator(project, viewModel).ExecuteAsync());
        Assert.Contains("existiert bereits", error.Message);

        // With no file chosen the user is told so.
        viewModel.SelectedItem = null;
        // Clearing the selection is checked after the table exists; the missing file is the
        // reported reason.
        error = await Assert.ThrowsAsync<ValidationException>(() => new GalmevikRainSeriesTableCreator(project, viewModel).ExecuteAsync());
        Assert.Equal("Keine Regenreihendatei angegeben", error.Message);
    }

    private static async Task Until(Func<bool> condition)
    {
        // Up to 200 polls 25 ms apart, about five seconds, before the final assertion fails the
        // test.
        for (int i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(25);
        }
        Assert.True(condition());
    }

    /// <summary>A 2D model folder with its Model2D.gdb whose Topo feature class holds the given triangles (offsets from X0, Y0) by ID.</summary>
    private static void MakeModel(string folder, params (int Id, (double X, double Y)[] Corners)[] cells)
    {
        // WKID 25832, the same reference system WriteRasterAsync gives the rasters, so model cells
        // and rasters overlay.
        var sr = SpatialReferenceBuilder.CreateSpatialReference(25832);
        using var gdb = SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(folder, "Model2D.gdb"))));
        var builder = new SchemaBuilder(gdb);
        builder.Create(new FeatureClassDescription("Topo", new[] { new FieldDescription("ID", FieldType.Integer) }, new ShapeDescription(GeometryType.Polygon, sr)));
        Assert.True(builder.Build());
        using var topo = gdb.OpenDataset<FeatureClass>("Topo");
        foreach (var (id, corners) in cells)
        {
            var points = corners.Select(c => new Coordinate2D(X0 + c.X, Y0 + c.Y)).ToList();
            // The modulo links the last corner back to the first, closing each triangle.
            var segments = points.Select((p, i) => (Segment)LineBuilderEx.CreateLineSegment(p, points[(i + 1) % points.Count], sr));
            using var buffer = topo.CreateRowBuffer();
            buffer["ID"] = id;
            buffer["SHAPE"] = PolygonBuilderEx.CreatePolygon(segments, sr);
            // The returned row is unused; disposing it releases it at once.
            topo.CreateRow(buffer).Dispose();
        }
    }

    private static Dictionary<int, double[]> ReadSeries(string file, out string guid, out Dictionary<string, double[]> buildings)
    {
        using var stream = File.OpenRead(file);
        new RainSeries2DWriter().ReadFromStream(stream, out guid, out var cells, out buildings);
        return cells;
    }

    private static void AssertSeries(double[] expected, double[] actual)
    {
        Assert.Equal(expected.Length, actual.Length);
        for (int i = 0; i < expected.Length; i++)
        {
            Assert.Equal(expected[i], actual[i], 6);
        }
    }

    private static Nts.MultiPolygon Square(double xMin, double yMin, double xMax, double yMax)
    {
        var factory = new Nts.GeometryFactory();
        // The NTS Envelope constructor takes x1, x2, y1, y2, hence the reordering. The polygon is
        // wrapped in a multipolygon for the entity geometries.
        return factory.CreateMultiPolygon(new[] { (Nts.Polygon)factory.ToGeometry(new Nts.Envelope(xMin, xMax, yMin, yMax)) });
    }

    /// <summary>The OAK value of a cell (rain in 0.1 mm): scenario, time step, column and row in its digits.</summary>
    private static short Rain(EOakScenario scenario, int step, int x, int y) => (short)(1000 * (int)scenario + 100 * step + 10 * x + y);

    /// <summary>A new OAK raster folder with the twelve time steps of each scenario, valued by <see cref="Rain"/>.</summary>
    private static async Task<string> OakDirectoryAsync(params EOakScenario[] scenarios)
    {
        string directory = Directory.CreateTempSubdirectory().FullName;
        foreach (var scenario in scenarios)
        {
            for (int step = 0; step < 12; step++)
            {
                // The lambda captures the loop variable, but it only runs inside the awaited
                // write, so it still sees the current step.
                await WriteRasterAsync(directory, OakRasterDirectory.GetRasterFileName(scenario, step), (x, y) => Rain(scenario, step, x, y));
            }
        }
        return directory;
    }

    /// <summary>Writes a 16-bit GeoTIFF of the OAK grid through the host's raster API.</summary>
    private static async Task WriteRasterAsync(string directory, string fileName, Func<int, int, short> value)
    {
        string templateDirectory = Directory.CreateTempSubdirectory().FullName;
        // A one-band, 16-bit signed raster dataset with 10 m cells, created in its own temporary
        // folder so the target folder holds only the saved TIFF.
        var result = await Geoprocessing.ExecuteToolAsync("management.CreateRasterDataset", Geoprocessing.MakeValueArray(
            templateDirectory, "template.tif", Cell, "16_BIT_SIGNED", SpatialReferenceBuilder.CreateSpatialReference(25832), 1));
        Assert.False(result.IsFailed);
        using var templateStore = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(templateDirectory), FileSystemDatastoreType.Raster));
        using var template = templateStore.OpenDataset<RasterDataset>("template.tif");
        using var raster = template.CreateFullRaster();
        raster.SetWidth(Columns);
        raster.SetHeight(Rows);
        // Sets the extent after the size, so each of the 4×3 pixels covers exactly one 10 m cell
        // from (X0, Y0) upward.
        raster.SetExtent(EnvelopeBuilderEx.CreateEnvelope(X0, Y0, X0 + Columns * Cell, Y0 + Rows * Cell, SpatialReferenceBuilder.CreateSpatialReference(25832)));
        raster.SetNoDataValue(NoData);
        // A single cursor block of Columns × Rows covers the whole raster, so one write fills it.
        using var cursor = raster.CreateCursor(Columns, Rows);
        var block = cursor.Current;
        // Filled as [column, row], the same order ReadRaster returns.
        var cells = new short[Columns, Rows];
        for (int x = 0; x < Columns; x++)
        {
            for (int y = 0; y < Rows; y++)
            {
                cells[x, y] = value(x, y);
            }
        }
        block.SetPixelData(0, cells);
        raster.Write(0, 0, block);
        using var store = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(directory), FileSystemDatastoreType.Raster));
        // Saves a TIFF copy into the target folder under the requested name; the returned dataset
        // is disposed at once.
        raster.SaveAs(fileName, store, "TIFF").Dispose();
    }

    private static int[,] ReadRaster(string directory, string fileName)
    {
        using var dataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(directory, fileName);
        using var raster = dataset.CreateFullRaster();
        // Converts every pixel to int so assertions can compare against int literals and Rain
        // values.
        return new RasterReader().ReadRaster(raster, Convert.ToInt32);
    }
}
