using System.Reflection;
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using ArcGIS.Desktop.Framework;
using Evdania.ProgramManagement;
using FogProModule.Common.UI;
using FogProModule.Common.Utils;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using FogProModule.ResultManager.UI.ViewModels;
using FogProModule.Tools.UI.ViewModels;
using Microsoft.Data.Sqlite;
using Xunit;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.Tests;

/// <summary>
/// The galleries, the help menu and the result manager (its workers, as its view model calls them).
/// </summary>
public class ResultAndHelpJobsTests
{
    private const string Prefix = "FogProModule_MenuItems_";

    /// <summary>
    /// Sets the test's answer to the message boxes (null: none) and records their texts.
    /// </summary>
    private static void AnswerMessageBoxes(List<string> messages, string answer)
    {
        if (answer == null)
        {
            MessageBox.Answer = null;
            return;
        }
        var result = Enum.Parse<System.Windows.MessageBoxResult>(answer);
        MessageBox.Answer = (text, caption, button) =>
        {
            messages.Add(text);
            return result;
        };
    }

    /// <summary>Clicks a plug-in as the host does and returns the message boxes it showed.</summary>
    private static List<string> Click(string id, object parameter = null, string answer = "OK")
    {
        var messages = new List<string>();
        AnswerMessageBoxes(messages, answer);
        try
        {
            ((ICommand)FrameworkApplication.GetPlugInWrapper(id)).Execute(parameter);
        }
        finally
        {
            AnswerMessageBoxes(null, null);
        }
        return messages;
    }

    [Fact]
    public async Task Galleries_FillFromTheirCategoriesInSequenceOrder()
    {
        // As in the host, the galleries (condition: an open project) are filled once a project is open.
        await TestProject.CreateAsync("Galerien");
        string[] galleries = { "Aktualisieren", "Anzeigen", "Aufbereiten", "Flaechen", "FlaechenAufbereiten", "FlaechenZuordnen",
            "GALMEVIK", "KanalnetzAufbereiten", "Kanalnetz_Sonstige", "Kopplung", "Laengsschnitt", "Selection", "Zeichnen" };

        // A plug-in that cannot be created is reported with a message box and left out.
        var messages = new List<string>();
        AnswerMessageBoxes(messages, "OK");
        try
        {
            foreach (var name in galleries)
            {
                var type = typeof(FPGallery).Assembly.GetType("FogProModule.MenuItems.Gallery_" + name, true);
                var items = ((FPGallery)Activator.CreateInstance(type, true)).ItemCollection.Cast<FPGalleryItem>().ToList();
                Assert.NotEmpty(items);
                Assert.Equal(items.Select(i => i.Sequence).OrderBy(s => s), items.Select(i => i.Sequence));
            }
        }
        finally
        {
            AnswerMessageBoxes(null, null);
        }
        Assert.Empty(messages);

        var zeichnen = new MenuItems.Gallery_Zeichnen().ItemCollection.Cast<FPGalleryItem>().Select(i => i.PlugInWrapper.ID);
        Assert.Equal(new[] { Prefix + "MapToolDrawNewManhole", Prefix + "MapToolDrawSeriesOfConduits", "FogProModule_DrawingTools_MapToolDrawCulvert" }, zeichnen);
    }

    [Fact(Timeout = 60000)]
    public async Task GalleryClick_RunsThePlugIn_OnlyWhenRelevant()
    {
        await TestProject.CreateAsync("Galerie");

        Click(Prefix + "Gallery_Zeichnen", 1);
        Assert.Equal(Prefix + "MapToolDrawSeriesOfConduits", FrameworkApplication.CurrentTool);
        // An item whose plug-in stops at a WPF window ends the click with that window's message.
        Assert.Contains("System.Windows.Window", Assert.Single(Click(Prefix + "Gallery_Kopplung", 0)));

        // Without an open project the drawing tools are not relevant: the item does nothing.
        var gallery = new MenuItems.Gallery_Zeichnen();
        FrameworkApplication.State.Deactivate(ProjectRepository.CurrentProjectExistsStateID);
        try
        {
            ((FPGalleryItem)gallery.ItemCollection[0]).Execute();
            Assert.Equal(Prefix + "MapToolDrawSeriesOfConduits", FrameworkApplication.CurrentTool);
        }
        finally
        {
            FrameworkApplication.State.Activate(ProjectRepository.CurrentProjectExistsStateID);
        }
    }

    [Fact]
    public void UpdateSearch_ReportsThatNoUpdateWasFound()
    {
        _ = AddIn.Config;
        var message = Assert.Single(Click(Prefix + "MenuHelpDialoge_UpdateSuchen"));
        Assert.Contains("Kein Update für \"FOG Pro\"", message);
    }

    [Fact]
    public void AboutDialog_ShowsThatNoLicenceIsInstalled()
    {
        _ = AddIn.Config;
        var viewModel = new AboutDialogViewModel();

        Assert.Equal(LizenzManager.Instance.Kunde, viewModel.LizenNummer);
        // The add-in's own version, not the host's (here the test host's).
        Assert.Equal(typeof(FogProArcGisProModule).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, viewModel.Version);
    }

    [Fact]
    public async Task SampleData_IsExtracted_ImportedAndReplacedOnlyWhenTheUserAgrees()
    {
        _ = AddIn.Config;
        string home = Environment.GetEnvironmentVariable("HOME");
        // The user's documents folder, where the sample data goes: a new one under a new home.
        string newHome = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(newHome, "Documents"));
        Environment.SetEnvironmentVariable("HOME", newHome);
        try
        {
            Assert.Equal(new[] { Resources.BeispieldatenKopiert }, Click(Prefix + "MenuHelpDialoge_Beispielkopieren"));
            // The folder is named after the add-in's version, known once the extractor ran.
            string sample = Path.Combine(SampleDataExtractor.DestinationPath, "FOG-Mustermodell");
            Assert.StartsWith(newHome, sample);

            // The sample model database is read by the import, as its Liesmich.txt says.
            var project = await TestProject.CreateAsync("Muster");
            await ProjectJobsTests.ImportAsync(project, Path.Combine(sample, "Mustermodell.idbm"));
            Assert.Equal((4, 1, 4), (project.ExtranSystem.GetCount<SchachtDO>(), project.ExtranSystem.GetCount<AuslassDO>(), project.ExtranSystem.GetCount<RohrDO>()));
            Assert.Equal("Auslass_1", project.ExtranSystem.GetList<RohrDO>().Single(r => r.Name == "Rohr_4").SchachtUnten);

            string own = Path.Combine(sample, "Eigenes.txt");
            File.WriteAllText(own, "x");
            Assert.Equal(new[] { Resources.OverwriteExisting }, Click(Prefix + "MenuHelpDialoge_Beispielkopieren", answer: "No"));
            Assert.True(File.Exists(own));

            Click(Prefix + "MenuHelpDialoge_Beispielkopieren", answer: "Yes");
            Assert.False(File.Exists(own));
            Assert.True(File.Exists(Path.Combine(sample, "Liesmich.txt")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    /// <summary>
    /// A result database as the replacement server reads it: two manholes, one pipe, one street inlet;
    /// no stormwater treatment results.
    /// </summary>
    private static string CreateResultDatabase()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Lauf1.idbr");
        using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE ResultTypes (Name TEXT);
            INSERT INTO ResultTypes VALUES ('EXTRAN'), ('HYSTEM');
            CREATE TABLE Schacht (Name TEXT, Gelaendehoehe REAL, XKoordinate REAL, YKoordinate REAL);
            INSERT INTO Schacht VALUES ('S1', 100.0, 500000, 5700000), ('S2', 99.0, 500010, 5700000);
            CREATE TABLE LAU_MAX_S (Knoten TEXT, Wasserstand REAL, Ueberstauvolumen REAL, AbflussAn2D REAL, ZuflussVon2D REAL);
            INSERT INTO LAU_MAX_S VALUES ('S1', 98.5, 0.0, 0.0, 0.0), ('S2', 99.2, 3.5, 0.1, 0.0);
            CREATE TABLE Rohr (Name TEXT, SchachtOben TEXT, SchachtUnten TEXT, DurchflussVollfuellung REAL);
            INSERT INTO Rohr VALUES ('R1', 'S1', 'S2', 0.5);
            CREATE TABLE LAU_MAX_EL (Kante TEXT, Durchfluss REAL, AuslastungOben REAL, AuslastungUnten REAL, WasserstandOben REAL, WasserstandUnten REAL);
            INSERT INTO LAU_MAX_EL VALUES ('R1', 0.6, 1.0, 1.2, 98.5, 99.2);
            CREATE TABLE Strassenablauf (Name TEXT, Schacht TEXT, XKoordinate REAL, YKoordinate REAL);
            INSERT INTO Strassenablauf VALUES ('A1', 'S2', 500012, 5700003);
            CREATE TABLE LAU_MAX_STRABLA (Strassenablauf TEXT, AbflussAn2D REAL, ZuflussVon2D REAL);
            INSERT INTO LAU_MAX_STRABLA VALUES ('A1', 0.02, NULL);
            """;
        command.ExecuteNonQuery();
        return path;
    }

    /// <summary>The replacement result server: named by FOGPRO_VIEWERSRV, else beside the tests.</summary>
    private static string ViewerServer =>
        Environment.GetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable) is { Length: > 0 } path
            ? path
            : Path.Combine(AppContext.BaseDirectory, "HE-ViewerSrv.dll");

    [Fact]
    public async Task ResultManager_ShowsItsPane_ImportsResultTablesAsFeatureClasses_AndRemovesThem()
    {
        await WithServer("Ergebnis", async (project, manager) =>
        {

            // The button shows the pane, which gets the connection to the project's server.
            Assert.Empty(Click(Prefix + "ButtonResultManager"));
            var pane = (ResultManager.UI.ViewModels.ResultManagerViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_ResultManagerUserControl");
            Assert.True(pane.IsVisible);
            Assert.Same(manager.Client, pane.Client);
            Assert.Same(project, pane.FogProProject);
            string database = CreateResultDatabase();
            Assert.Equal(new[] { "EXTRAN", "HYSTEM" }, await manager.Client.OpenDb(database));

            var messages = new List<string>();
            AnswerMessageBoxes(messages, "OK");
            await new ResultManager.ResultRemover(project).Remove("Lauf1");
            await new ResultManager.ResultImporter(project, manager.Client).Import(database, "Lauf1");
            AnswerMessageBoxes(null, null);

            // The database holds no stormwater treatment results: that import fails and says so.
            Assert.Equal(new[] { Resources.ErgebnisImportFehler }, messages);
            var gdb = (GeodatabaseProxy)project.ResultGeodatebase;
            using (var manholes = gdb.InternalGeodatabase.OpenDataset<FeatureClass>("Lauf1_Schacht"))
            using (var pipes = gdb.InternalGeodatabase.OpenDataset<FeatureClass>("Lauf1_Haltung"))
            using (var inlets = gdb.InternalGeodatabase.OpenDataset<FeatureClass>("Lauf1_StrAbla"))
            {
                Assert.Equal(2, manholes.GetCount());
                using (var inlet = inlets.Search(null))
                {
                    Assert.True(inlet.MoveNext());
                    Assert.Equal(0.02, (double)inlet.Current["AbflussAn2D"], 6);
                    Assert.True(inlet.Current["ZuflussVon2D"] is null or DBNull);
                    Assert.False(inlet.MoveNext());
                }
                using var cursor = pipes.Search(null);
                Assert.True(cursor.MoveNext());
                var pipe = (Feature)cursor.Current;
                Assert.Equal("R1", pipe["Name"]);
                Assert.Equal(1.2, (double)pipe["QmaxQvoll"], 6);
                Assert.Equal(10, ((ArcGIS.Core.Geometry.Polyline)pipe.GetShape()).Length, 6);
            }
            Assert.DoesNotContain("Lauf1_RWB", gdb.GetTableNames());

            // The ticked result layers are loaded under Ergebnisse / Lauf1, drawn from their layer files.
            foreach (var item in pane.LayerItems.Where(i => i.Type is ResultLayerType.QmaxQvoll or ResultLayerType.MaxUeberstauvolumen))
                item.IsChecked = true;
            await new Visualization2D.LayerLoader1DResult(project, "Lauf1").LoadResult(pane.LayerItems);
            var results = MapView.Active.Map.Layers.OfType<GroupLayer>().Single(l => l.Name == Resources.LayerErgebnisse);
            var layers = results.Layers.OfType<GroupLayer>().Single(l => l.Name == "Lauf1").Layers.OfType<FeatureLayer>().ToList();
            Assert.Equal(2, layers.Count);
            var qmaxQvoll = layers.Single(l => l.Name == Resources.QmaxQvoll);
            Assert.Equal("QmaxQvoll", ((ArcGIS.Core.CIM.CIMClassBreaksRenderer)qmaxQvoll.GetRenderer()).Field);

            // Result layers are read-only: an edit is cancelled.
            var edit = new ArcGIS.Desktop.Editing.EditOperation { Name = "Ergebnis ändern" };
            edit.Modify(qmaxQvoll.GetTable(), 1, new Dictionary<string, object> { ["QmaxQvoll"] = 5.0 });
            Assert.False(await edit.ExecuteAsync());
            using (var pipes = gdb.InternalGeodatabase.OpenDataset<FeatureClass>("Lauf1_Haltung"))
            using (var cursor = pipes.Search(null))
            {
                Assert.True(cursor.MoveNext());
                Assert.Equal(1.2, (double)cursor.Current["QmaxQvoll"], 6);
            }

            // Removing Lauf1 leaves the tables of Lauf10.
            AnswerMessageBoxes([], "OK");
            await new ResultManager.ResultImporter(project, manager.Client).Import(database, "Lauf10");
            AnswerMessageBoxes(null, null);
            // Tables that cannot be created again are reported like a failed query.
            var again = new List<string>();
            AnswerMessageBoxes(again, "OK");
            await new ResultManager.ResultImporter(project, manager.Client).Import(database, "Lauf10");
            AnswerMessageBoxes(null, null);
            Assert.Equal(Enumerable.Repeat(Resources.ErgebnisImportFehler, 4), again);
            await new ResultManager.ResultRemover(project).Remove("Lauf1");
            Assert.DoesNotContain(gdb.GetTableNames(), name => name.StartsWith("Lauf1_"));
            Assert.Contains("Lauf10_Haltung", gdb.GetTableNames());
            Assert.DoesNotContain(MapView.Active.Map.Layers, l => l.Name == Resources.LayerErgebnisse);
        });
    }

    [Fact]
    public async Task LastResultDatabases_AreOpenedByTheServerAtTheProjectsNextStart()
    {
        await WithServer("Zuletzt", async (project, manager) =>
        {
            string database = CreateResultDatabase();
            string gone = Path.Combine(Path.GetTempPath(), "Geloescht.idbr");
            await manager.LastResultDatabases.Save(new Dictionary<string, string> { [database] = "Lauf 1", [gone] = "weg" });
            manager.CloseServerConnection();

            await TestProject.SaveAndReopenAsync();

            // A database whose file is gone is not handed to the server.
            var info = await manager.Client.GetOpenDatabasesInfo();
            Assert.Equal(new[] { database }, info.DatabaseInfos.Select(d => d.Datenbank));
            Assert.Equal("Lauf 1", manager.LastResultDatabases.GetUserProvidedName(database));

            // The pane shows them, a tree per result type, under the name the user gave.
            Click(Prefix + "ButtonResultManager");
            var pane = (ResultManagerViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_ResultManagerUserControl");
            Assert.Equal(new[] { "Lauf 1", "Lauf 1" }, pane.Structures.Select(s => s.MainNode.UserProvidedOrDisplayName));
        });
    }

    /// <summary>
    /// Runs the test on a project opened with the replacement result server running, as the project
    /// start starts it; the connection is closed afterwards, which ends the server.
    /// </summary>
    private static async Task WithServer(string name, Func<FogProProject, ResultManager.ResultManager, Task> test, Action<ExtranSystem> model = null, string viewerServer = null)
    {
        string server = Environment.GetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable);
        Environment.SetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable, viewerServer ?? ViewerServer);
        var manager = ResultManager.ResultManager.Manager;
        try
        {
            var project = await TestProject.CreateAsync(name);
            if (model != null) await TestProject.ChangeModelAsync(project, model);
            project = await TestProject.SaveAndReopenAsync();
            Assert.NotNull(manager.Client);
            await test(project, manager);
        }
        finally
        {
            AnswerMessageBoxes(null, null);
            manager.CloseServerConnection();
            Environment.SetEnvironmentVariable(StarterHEViewerSrv.UmgebungsVariable, server);
        }
    }

    private const double X0 = 500000, Y0 = 5700000;

    /// <summary>Two manholes 10 m apart joined by a pipe; control sections around each manhole.</summary>
    private static void Network(ExtranSystem system)
    {
        var upper = system.CreateEntity<SchachtDO>();
        upper.XKoordinate = X0;
        upper.YKoordinate = Y0;
        var lower = system.CreateEntity<SchachtDO>();
        lower.XKoordinate = X0 + 10;
        lower.YKoordinate = Y0;
        var pipe = system.CreateEntity<RohrDO>();
        pipe.SchachtObenRef = upper;
        pipe.SchachtUntenRef = lower;
        pipe.UpdateGeometry();
        var factory = new NetTopologySuite.Geometries.GeometryFactory();
        foreach (var x in new[] { X0, X0 + 10 })
        {
            var section = system.CreateEntity<KontrollquerschnittDO>();
            var square = (NetTopologySuite.Geometries.Polygon)factory.ToGeometry(new NetTopologySuite.Geometries.Envelope(x - 2, x + 2, Y0 + 20, Y0 + 24));
            section.Geometry = factory.CreateMultiPolygon(new[] { square });
        }
    }

    private static async Task<List<string>> Sketch(string toolId, Geometry geometry)
    {
        await FrameworkApplication.SetCurrentToolAsync("esri_mapping_exploreTool");
        await FrameworkApplication.SetCurrentToolAsync(toolId);
        var messages = new List<string>();
        AnswerMessageBoxes(messages, "OK");
        try
        {
            await MapView.Active.CompleteSketchAsync(geometry);
        }
        finally
        {
            AnswerMessageBoxes(null, null);
        }
        return messages;
    }

    private static Envelope Box(double xmin, double ymin, double xmax, double ymax)
        => EnvelopeBuilderEx.CreateEnvelope(xmin, ymin, xmax, ymax, MapView.Active.Map.SpatialReference);

    [Fact]
    public async Task ShowCurveTool_AsksTheServerForTheCurveOfTheObjectClicked()
    {
        // The server prints each display request; here its output goes to a file.
        string directory = Directory.CreateTempSubdirectory().FullName;
        string output = Path.Combine(directory, "server.txt"), script = Path.Combine(directory, "server.sh");
        string command = ViewerServer.EndsWith(".dll") ? $"dotnet \"{ViewerServer}\"" : $"\"{ViewerServer}\"";
        File.WriteAllText(script, $"#!/bin/sh\nexec {command} \"$@\" >> \"{output}\"\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        string[] CurveRequests() => File.ReadAllLines(output).Where(l => l.StartsWith("Kurve")).ToArray();

        await WithServer("Kurve", async (project, manager) =>
        {
            Assert.Empty(await Sketch(Prefix + "MapToolShowCurve", Box(X0 + 3, Y0 - 1, X0 + 7, Y0 + 1)));
            string pipe = project.ExtranSystem.GetList<RohrDO>().Single().Name;
            Assert.Equal(new[] { $"Kurve anzeigen: {nameof(RohrDO)} {pipe}" }, CurveRequests());
            // Nothing there: no curve.
            Assert.Empty(await Sketch(Prefix + "MapToolShowCurve", Box(X0 + 3, Y0 + 50, X0 + 7, Y0 + 51)));
            Assert.Single(CurveRequests());
        }, Network, script);
    }

    [Fact]
    public async Task ShowResultsTool_GoesOnToTheResultsOfTheControlSectionHit()
    {
        var project = await TestProject.CreateAsync("Kontrollquerschnitt");
        await TestProject.ChangeModelAsync(project, Network);

        Assert.Empty(await Sketch(Prefix + "MapToolShowResults", Box(X0 - 5, Y0 + 50, X0 + 15, Y0 + 60)));
        // One control section hit: the tool goes on to its results window (the time series of its
        // result tables), a WPF window, which cannot be loaded here; the tool reports that.
        var messages = await Sketch(Prefix + "MapToolShowResults", Box(X0 - 1, Y0 + 21, X0 + 1, Y0 + 23));
        Assert.Contains("PresentationCore", Assert.Single(messages));
    }

    /// <summary>Runs a command of the pane as a click does and waits until it is done.</summary>
    private static async Task Run(ICommand command)
    {
        command.Execute(null);
        while (((AsyncCommandBase)command).IsExecuting)
            await Task.Delay(10);
    }

    [Fact]
    public async Task ResultPane_OpensADatabaseAsTrees_ShowsATable_AndClosesTheDatabase()
    {
        await WithServer("Ergebnisbaum", async (project, manager) =>
        {
            Click(Prefix + "ButtonResultManager");
            var pane = (ResultManagerViewModel)FrameworkApplication.DockPaneManager.Find("FogProModule_ResultManagerUserControl");
            // The file dialog is cancelled: nothing is opened.
            await Run(pane.OpenDatabaseCommand);
            Assert.Empty(pane.Structures);

            // A file that is no result database is reported and not shown.
            string noDatabase = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Kein.idbr");
            File.WriteAllText(noDatabase, "kein Ergebnis");
            var messages = new List<string>();
            AnswerMessageBoxes(messages, "OK");
            await pane.OpenDatabase(noDatabase);
            AnswerMessageBoxes(null, null);
            Assert.Equal(new[] { Resources.FehlerErgebnisLaden }, messages);
            Assert.Empty(pane.Structures);

            // One tree per result type, named after the file, a leaf per table; kept for the next start.
            string database = CreateResultDatabase();
            await pane.OpenDatabase(database);
            Assert.Equal(new[] { "EXTRAN", "HYSTEM" }, pane.Structures.Select(s => s.ResultType));
            var tree = pane.Structures[1].MainNode;
            Assert.Equal("Lauf1", tree.UserProvidedOrDisplayName);
            Assert.Equal(new[] { "LAU_MAX_EL", "LAU_MAX_S", "LAU_MAX_STRABLA", "Rohr", "Schacht", "Strassenablauf" }, tree.Nodes.Select(n => n.Name));
            Assert.Equal(new[] { database }, manager.LastResultDatabases.LastDatabaseFiles.Keys);

            // A leaf's menu opens its table in the server, with its database and result type made active.
            var open = Assert.Single(tree.Nodes[4].ContextMenu.Items.Cast<System.Windows.Controls.MenuItem>());
            Assert.Equal(Resources.Oeffnen, open.Header);
            await Run(open.Command);
            var info = await manager.Client.GetOpenDatabasesInfo();
            Assert.Equal((database, "HYSTEM"), (info.ActiveDatabase, info.ActiveResultType));

            // The database's menu closes its windows, then the database: in the server, in the pane and for the next start.
            var menu = tree.ContextMenu.Items.Cast<System.Windows.Controls.MenuItem>().ToList();
            Assert.Equal(new object[] { Resources.Schliessen, Resources.AlleFensterSchliessen }, menu.Select(m => m.Header));
            await Run(menu[1].Command);
            await Run(menu[0].Command);
            Assert.Empty(pane.Structures);
            Assert.Empty(pane.DatabaseList);
            Assert.Empty((await manager.Client.GetOpenDatabasesInfo()).DatabaseInfos);
            Assert.Empty(manager.LastResultDatabases.LastDatabaseFiles);
        });
    }

    [Fact]
    public void LicenceAssistant_GoesOnToTheLicenceManagersWindow()
    {
        _ = AddIn.Config;
        // The refusing licence manager shows its assistant, a Windows Forms window, which cannot be loaded here.
        var error = Assert.Throws<FileNotFoundException>(() => Click(Prefix + "MenuHelpDialoge_Lizenassistent"));
        Assert.StartsWith("System.Windows.Forms,", error.FileName);
        Assert.Equal(nameof(LizenzManager.StartAssistent), new System.Diagnostics.StackTrace(error).GetFrame(0).GetMethod().Name);
    }
}
