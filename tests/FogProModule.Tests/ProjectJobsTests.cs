/*
 * Drives the add-in's project jobs through the host as a user would, and checks what each job
 * leaves behind. Each test builds a project, mostly with MakeProjectAsync on top of TestProject.
 * It then clicks a plug-in by its DAML id, fills a dialog's view model, or calls a non-public
 * method through reflection. Afterwards it checks the geodatabase, the object model in
 * ExtranSystem, the framework state and the message texts. The constructor installs a message-box
 * callback that records every text and answers Yes, and Answer swaps that answer mid-test. Most
 * tests read ProjectRepository.Instance.CurrentProject, which the host keeps across projects.
 */
using System.Reflection;
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.UI.ViewModels;
using FogProModule.ImportExport.HystemExtranModelDatabase;
using FogProModule.Project;
using FogProModule.Project.UI.ViewModels;
using FogProModule.Properties;
using Xunit;
using ArcGISProject = ArcGIS.Desktop.Core.Project;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace FogProModule.Tests;

/// <summary>
/// The 003 jobs around the project and its model database: new, open and close a
/// project, save as and import a model database, reload, assignment lines, messages, search, and
/// map edits reaching the object model.
/// </summary>
public class ProjectJobsTests
{
    /// <summary>
    /// Texts of every message box shown since this test's constructor ran, in order. xUnit makes a
    /// new instance per test, so the list starts empty each time. It is never cleared, so an
    /// assertion on it also sees boxes from earlier steps of the same test.
    /// </summary>
    private readonly List<string> _messages = new();

    public ProjectJobsTests()
    {
        // Message boxes of this test's flow are recorded and answered Yes (or OK).
        Answer(MessageBoxResult.Yes);
    }

    /// <summary>
    /// Sets the answer to the message boxes of this test's flow (and records their texts): yes/no
    /// questions get the given answer, the others OK.
    /// </summary>
    private void Answer(MessageBoxResult yesNoAnswer)
    {
        // Assigning replaces the whole callback, so the latest Answer call decides all later boxes
        // while the list keeps collecting.
        MessageBox.Answer = (text, caption, button) =>
        {
            _messages.Add(text);
            // Only YesNo boxes get the chosen answer; any other button set gets OK. After
            // Answer(No), a YesNo question returns No while a plain OK box still returns OK.
            return button == MessageBoxButton.YesNo ? yesNoAnswer : MessageBoxResult.OK;
        };
    }

    /// <summary>A project with three manholes S1-S3, two pipes R1, R2 and an inlet A1 assigned to S2.</summary>
    private static async Task<FogProProject> MakeProjectAsync(string name)
    {
        // The project comes from TestProject, and the model is changed through its
        // ChangeModelAsync callback so the objects reach the project's storage.
        var project = await TestProject.CreateAsync(name);
        await TestProject.ChangeModelAsync(project, system =>
        {
            SchachtDO previous = null;
            // The manholes lie 20 m apart on one line: S1 at x 500020, S2 at 500040 and S3 at
            // 500060, all at y 5700000.
            for (int i = 1; i <= 3; i++)
            {
                var schacht = system.CreateEntity<SchachtDO>();
                schacht.Name = "S" + i;
                schacht.XKoordinate = 500000 + 20 * i;
                schacht.YKoordinate = 5700000;
                // A pipe is made only from the second manhole on, joining the previous manhole to
                // this one. i = 2 gives R1 from S1 to S2, and i = 3 gives R2 from S2 to S3, so
                // three manholes yield two pipes.
                if (previous != null)
                {
                    var rohr = system.CreateEntity<RohrDO>();
                    rohr.Name = "R" + (i - 1);
                    // Pipe ends are set by manhole name, not by object reference.
                    rohr.SchachtOben = previous.Name;
                    rohr.SchachtUnten = schacht.Name;
                }
                previous = schacht;
            }
            var ablauf = system.CreateEntity<StrassenablaufDO>();
            ablauf.Name = "A1";
            // The inlet sits at S2's x, 10 m north of it.
            ablauf.XKoordinate = 500040;
            ablauf.YKoordinate = 5700010;
            // This is the model's only assignment, so regenerating assignment lines later yields
            // exactly one line.
            ablauf.Anschlussschacht = "S2";
        });
        return project;
    }

    /// <summary>
    /// The plug-in wrapper is run as an ICommand with a null parameter, as a button press would run
    /// it. Tests whose messages can come after Execute returns poll for them.
    /// </summary>
    private static void Click(string damlId) => ((ICommand)FrameworkApplication.GetPlugInWrapper(damlId)).Execute(null);

    private static long Count(FogProProject project, string table)
    {
        // The dataset is opened by table name and disposed after counting, so no handle stays open
        // between steps.
        using var t = project.Geodatabase.OpenDataset(table);
        return t.GetCount();
    }

    // The dialog's input, then the creation the dialog's OK leads to.
    [Fact]
    public async Task NewProject_FromTheDialogInput_MakesSettingsDatabaseLayersAndMap()
    {
        // The value is discarded; only reading the property is needed before the dialog and
        // repository are used.
        _ = AddIn.Config;
        var viewModel = new CreateNewProjectDialogViewModel
        {
            ProjectParentDirectory = Directory.CreateTempSubdirectory().FullName,
            ProjectName = "Neu",
            // ETRS89 / UTM zone 32N with zone prefix: a projected system among the EPSG 4000s.
            SpatialReference = SpatialReferenceBuilder.CreateSpatialReference(4647)
        };
        // A fresh parent folder, a name and a projected system are enough for OK to be enabled.
        Assert.True(viewModel.OkEnabled);
        // OK only closes the dialog with a true result; creating the project is the caller's step,
        // done below through reflection.
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);

        // The exact parameter types select the private instance overload. If its name or signature
        // changes, GetMethod returns null and the Invoke below fails.
        var create = typeof(ProjectRepository).GetMethod("CreateNewProject", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(string), typeof(string), typeof(SpatialReference) });
        // Invoke hands back the method's Task as an object. Awaiting it after the cast lets
        // exceptions from the async creation reach the test.
        await (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { viewModel.ProjectParentDirectory, viewModel.ProjectName, viewModel.SpatialReference });

        var project = ProjectRepository.Instance.CurrentProject;
        Assert.NotNull(project);
        Assert.True(File.Exists(Path.Combine(project.ProjectDirectory, FogProProject.ProjectSettingsFileName)));
        Assert.True(project.Geodatabase.ContainsTable("Schacht"));
        // The program info table is expected to hold a single row.
        Assert.Equal(1, Count(project, "Evdania_ProgInfo"));
        Assert.Equal(1, project.ExtranSystem.GetCount<EvdaniaLaengsschnittKonfigurationDO>());
        Assert.Contains("SchachtDO", project.FogProMap.GetCurrentFogProFeatureLayers().Keys);
        Assert.True(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));
    }

    [Fact]
    public async Task NewProject_RefusesAnExistingFolderAndAGeographicSystem()
    {
        _ = AddIn.Config;
        var parent = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(parent, "Da"));
        var create = typeof(ProjectRepository).GetMethod("CreateNewProject", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(string), typeof(string), typeof(SpatialReference) });

        // "Da" was created above, so the folder already exists and creation is refused with a
        // message naming its full path.
        var existing = await Assert.ThrowsAsync<InvalidOperationException>(() => (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { parent, "Da", SpatialReferenceBuilder.CreateSpatialReference(25832) }));
        // EPSG 4326 is geographic and is refused.
        var geographic = await Assert.ThrowsAsync<InvalidOperationException>(() => (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { parent, "Neu", SpatialReferenceBuilder.CreateSpatialReference(4326) }));
        // EPSG 4258 is also geographic and gets the same refusal.
        var etrs89 = await Assert.ThrowsAsync<InvalidOperationException>(() => (Task)create.Invoke(ProjectRepository.Instance,
            new object[] { parent, "Neu", SpatialReferenceBuilder.CreateSpatialReference(4258) }));

        Assert.Equal(string.Format(Resources.DasVerzeichnisExistiertBereits, Path.Combine(parent, "Da")), existing.Message);
        Assert.Equal(Resources.GeographischesKoordinatensytemNichtUnterstuetzt, geographic.Message);
        Assert.Equal(Resources.GeographischesKoordinatensytemNichtUnterstuetzt, etrs89.Message);
        // The refused creations leave no project folder behind.
        Assert.False(Directory.Exists(Path.Combine(parent, "Neu")));
    }

    // The open button opens the chosen project; another project closes it.
    [Fact]
    public async Task OpenProject_ByTheButton_LoadsTheModel_AndAnotherProjectClosesIt()
    {
        var project = await MakeProjectAsync("Oeffnen");
        // Edits and the .aprx are saved first so that opening from disk later reads the model
        // written here.
        await ArcGISProject.Current.SaveEditsAsync();
        await ArcGISProject.Current.SaveAsync();
        var aprx = ArcGISProject.Current.URI;
        // Creating another host project replaces the current one, which closes the FogPro project
        // and clears the state checked below.
        var other = await ArcGISProject.CreateAsync(new CreateProjectSettings
        {
            Name = "Fremd", LocationPath = Directory.CreateTempSubdirectory().FullName, TemplateType = TemplateType.Map
        });
        Assert.Null(ProjectRepository.Instance.CurrentProject);
        Assert.False(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));

        // The open dialog's result is the saved .aprx item.
        OpenItemDialog.Answer = _ => new[] { ItemFactory.Instance.Create(aprx) };
        Click("FogProModule_MenuItems_ButtonOpenProject");

        var opened = ProjectRepository.Instance.CurrentProject;
        Assert.NotNull(opened);
        // Opening builds a new FogProProject from disk instead of reusing the earlier instance.
        Assert.NotSame(project, opened);
        // The names are sorted before comparing, so the order in which the model lists them does
        // not matter.
        Assert.Equal(new[] { "S1", "S2", "S3" }, opened.ExtranSystem.GetList<SchachtDO>().Select(s => s.Name).OrderBy(n => n));
        Assert.Equal("S2", opened.ExtranSystem.GetList<RohrDO>().Single(r => r.Name == "R1").SchachtUnten);
        Assert.True(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));

        // A project that is no FogPro project is refused before it is opened.
        OpenItemDialog.Answer = _ => new[] { ItemFactory.Instance.Create(other.URI) };
        Click("FogProModule_MenuItems_ButtonOpenProject");
        // The refused open keeps the already opened project current.
        Assert.Same(opened, ProjectRepository.Instance.CurrentProject);
        Assert.Contains(Resources.EsHandeltSichUmKeinFogProProjekt, _messages);
    }

    // The version check of an opened project.
    [Fact]
    public async Task OpenProject_RefusesANewerDatabase_AndUpdatesAnOlderOneOnlyOnYes()
    {
        var project = await MakeProjectAsync("Version");
        var uri = ArcGISProject.Current.URI;
        // The version the add-in's code expects; the database is set around it.
        int current = Evdania.Extran.Data.DataObjects.EvdaniaSystem.InfoModellDBVersion;

        // A database 1000 versions newer is not opened at all, and no project becomes current.
        SetDbVersion(project, current + 1000);
        await ArcGISProject.OpenAsync(uri);
        Assert.Null(ProjectRepository.Instance.CurrentProject);
        Assert.False(FrameworkApplication.State.Contains(ProjectRepository.CurrentProjectExistsStateID));

        // A database one version older needs an update. Answered No, it stays closed and the
        // refusal text is shown.
        SetDbVersion(project, current - 1);
        Answer(MessageBoxResult.No);
        await ArcGISProject.OpenAsync(uri);
        Assert.Null(ProjectRepository.Instance.CurrentProject);
        Assert.Contains(Resources.ProjektaktualisierungAbgelehnt, _messages);

        Answer(MessageBoxResult.Yes);
        // Answered Yes, the update runs and the project opens with its model intact.
        await ArcGISProject.OpenAsync(uri);
        var updated = ProjectRepository.Instance.CurrentProject;
        Assert.NotNull(updated);
        Assert.Equal(3, updated.ExtranSystem.GetCount<SchachtDO>());
        // Exactly one backup named after the project lies in the project directory's parent
        // folder; the refused attempts left none.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(project.ProjectDirectory), "Version_*.bak"));
        using var info = updated.Geodatabase.OpenDataset("Evdania_ProgInfo");
        using var cursor = info.Search();
        Assert.True(cursor.MoveNext());
        // The update writes the current version into the info row.
        Assert.Equal(current, Convert.ToInt32(cursor.Current["DBVersion"]));
    }

    private static void SetDbVersion(FogProProject project, int version)
    {
        // The SQLite file inside the project's database folder is written directly, bypassing the
        // host. With pooling off, disposing the connection really closes the file, so the host can
        // reopen it.
        using var connection = new Microsoft.Data.Sqlite.SqliteConnection(
            "Data Source=" + Path.Combine(project.DatabasePath, "gdb.sqlite") + ";Pooling=False");
        connection.Open();
        using var command = connection.CreateCommand();
        // The statement has no WHERE clause; the assertion below confirms the table has one row,
        // so one row is updated.
        command.CommandText = "UPDATE Evdania_ProgInfo SET DBVersion = $version";
        command.Parameters.AddWithValue("$version", version);
        Assert.Equal(1, command.ExecuteNonQuery());
    }

    // The model database written by "save as" is read back by the import.
    [Fact]
    public async Task SaveAsIdbm_ThenImport_CarriesTheModelIntoAnotherProject()
    {
        await MakeProjectAsync("Quelle");
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "netz.idbm");
        // The target already exists with known content, which shows whether the export touched it.
        File.WriteAllText(file, "alt");
        // The exporter is reached through the repository's IFogProExportProvider interface.
        var export = ((IFogProExportProvider)ProjectRepository.Instance).GetFogProExport();

        // A database another program holds is neither deleted nor written.
        var otherProgram = new Evdania.HE_Editor.Core.DatabaseLock(file);
        // Set returning true means this lock was taken, so the export below finds the file in use.
        Assert.True(otherProgram.Set());
        var locked = await Assert.ThrowsAnyAsync<Exception>(() => export.ExportHystemExtranModelDatabase(file));
        Assert.Contains("bereits verwendet", locked.Message);
        // The refused export neither deleted nor rewrote the existing file.
        Assert.Equal("alt", File.ReadAllText(file));
        otherProgram.Release();

        // Once the lock is released the export succeeds and replaces the file.
        await export.ExportHystemExtranModelDatabase(file);
        // The export leaves no lock file of its own beside the database.
        Assert.False(File.Exists(file + ".lock"));

        var target = await TestProject.CreateAsync("Ziel");
        await ImportAsync(target, file);

        Assert.Equal(new[] { "S1", "S2", "S3" }, target.ExtranSystem.GetList<SchachtDO>().Select(s => s.Name).OrderBy(n => n));
        Assert.Equal(2, Count(target, "Rohr"));
        Assert.Equal("S2", target.ExtranSystem.GetList<StrassenablaufDO>().Single().Anschlussschacht);
        // Neither the export nor the import showed any message box.
        Assert.Empty(_messages);
    }

    /// <summary>The import dialog's input, taken as the project takes it after OK.</summary>
    internal static async Task ImportAsync(FogProProject target, string file)
    {
        // A path that does not exist keeps OK disabled; the real path enables it.
        var viewModel = new ImportNetzViewModel { NetzDatei = file + "x" };
        Assert.False(viewModel.OkEnabled);
        viewModel.NetzDatei = file;
        viewModel.OkCommand.Execute(null);
        Assert.True(viewModel.DialogResult);
        // The options are built from the dialog as the project builds them: the chosen merge
        // option and only the ticked element filters.
        var options = new ImportOptions(viewModel.SelectedMergeOption.Option,
            viewModel.ElementFilters.Where(f => f.IsSelected).Select(f => f.Type).ToList());

        // The import runs between BeforeExtranOperation and AfterExtranOperation, in the order the
        // project uses for model operations.
        await target.BeforeExtranOperation();
        var import = typeof(FogProProject).GetMethod("ImportHystemExtranModelDatabase", BindingFlags.NonPublic | BindingFlags.Instance,
            new[] { typeof(string), typeof(ImportOptions), typeof(IFogProProgressor) });
        // The private import is invoked on the host's worker thread through QueuedTask.Run.
        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => import.Invoke(target, new object[]
        {
            viewModel.NetzDatei, options, new DummyProgressor()
        }));
        await target.AfterExtranOperation("Import", new DummyProgressor());
        // The limit check runs last, over the imported model.
        target.WarnIfLimitExceeded();
    }

    // The data set the data takeover asks for is picked in the host and read as a feature set.
    [Fact]
    public async Task ImportGisDataset_ReadsThePickedFeatureClass_AndRefusesNothingAndAnotherSystem()
    {
        var project = await MakeProjectAsync("Gis");
        // The picked item is the project's own manhole feature class.
        var schacht = ItemFactory.Instance.Create(Path.Combine(project.DatabasePath, "Schacht"));

        OpenItemDialog.Answer = _ => new[] { schacht };
        var read = await new FogProModule.ImportExport.GIS.ArcGISProFeatureSetProvider(project.SpatialReference).GetFeatureSetFromUser();
        Assert.True(read.Success);
        // The three manholes of MakeProjectAsync are read as three features.
        Assert.Equal(3, read.FeatureSet.Features.Count);
        Assert.Equal(new[] { "S1", "S2", "S3" }, read.FeatureSet.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n));

        // The dialog still returns the same feature class, but the provider now expects EPSG
        // 25833. The data's 25832 makes the read fail with both codes in the message.
        var otherSystem = await new FogProModule.ImportExport.GIS.ArcGISProFeatureSetProvider(
            SpatialReferenceBuilder.CreateSpatialReference(25833)).GetFeatureSetFromUser();
        Assert.False(otherSystem.Success);
        Assert.Equal(string.Format(Resources.KoordinatensystemStimmtNichtMitDemProjektUeberein, 25832, 25833), otherSystem.Message);

        // With no dialog answer nothing is picked, and the read fails with its own message.
        OpenItemDialog.Answer = null;
        var nothing = await new FogProModule.ImportExport.GIS.ArcGISProFeatureSetProvider(project.SpatialReference).GetFeatureSetFromUser();
        Assert.False(nothing.Success);
        Assert.Equal(Resources.EsWurdeNichtsAusgewaehlt, nothing.Message);
    }

    // The overview's window is a Windows Forms one; over the licence's limit the button refuses
    // before it opens it.
    [Fact]
    public async Task ModelOverview_OverTheDemoLimit_IsRefused()
    {
        var project = await MakeProjectAsync("Grenze");
        await TestProject.ChangeModelAsync(project, system =>
        {
            // Ninety-nine unnamed pipes from S1 to S3 are added to R1 and R2, giving 101 pipes and
            // putting the model over the demo limit.
            for (int i = 0; i < 99; i++)
            {
                var rohr = system.CreateEntity<RohrDO>();
                rohr.SchachtOben = "S1";
                rohr.SchachtUnten = "S3";
            }
        });

        Click("FogProModule_MenuItems_ButtonModelluebersicht");

        // The single message is the formatted limit text, shown before the overview window would
        // open.
        Assert.Equal(new[] { string.Format(Resources.DemoLimitExcActionNotAllowed, ProjectRepository.MAXDEMOCOUNT) }, _messages);
    }

    [Fact]
    public async Task ReloadObjectModel_OnYes_ReadsTheModelAgain_OnNo_KeepsIt()
    {
        var project = await MakeProjectAsync("Neuladen");
        // The object model instance is kept so a reload can be told apart by reference.
        var before = project.ExtranSystem;

        Answer(MessageBoxResult.No);
        Click("FogProModule_MenuItems_ButtonReloadExtranSystem");
        // Answered No, the same instance stays.
        Assert.Same(before, project.ExtranSystem);

        Answer(MessageBoxResult.Yes);
        Click("FogProModule_MenuItems_ButtonReloadExtranSystem");
        // Answered Yes, a new instance is read from storage with the same counts.
        Assert.NotSame(before, project.ExtranSystem);
        Assert.Equal(3, project.ExtranSystem.GetCount<SchachtDO>());
        Assert.Equal(2, project.ExtranSystem.GetCount<RohrDO>());
    }

    [Fact]
    public async Task RegenerateAssignmentLines_WritesOneLinePerAssignedObject()
    {
        var project = await MakeProjectAsync("Zuordnung");
        using (var lines = project.Geodatabase.OpenDataset("Zuordnungslinie"))
        {
            // Geodatabase writes run on the host's worker thread; an empty filter deletes every
            // line.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => lines.Delete(new QueryFilter()));
        }
        Assert.Equal(0, Count(project, "Zuordnungslinie"));

        Click("FogProModule_MenuItems_ButtonUpdateAssignmentLines");

        // One line is written for the only assigned object, A1 to S2.
        Assert.Equal(1, Count(project, "Zuordnungslinie"));
        Assert.Empty(_messages);
    }

    // The check and the view model the messages window shows.
    [Fact]
    public async Task Messages_ListTheModelsErrors()
    {
        var project = await MakeProjectAsync("Meldungen");
        await TestProject.ChangeModelAsync(project, system =>
        {
            // R9 has no manholes at either end.
            system.CreateEntity<RohrDO>().Name = "R9";
            // A second manhole named S1 duplicates an existing name.
            system.CreateEntity<SchachtDO>().Name = "S1";
        });

        // ValidateAll fills the validator's result list, which the view model then wraps.
        project.ExtranSystem.ValidateAll();
        var viewModel = new ValidationResultsViewModel(project.ExtranSystem.Validator.ResultList);

        const string ohneKnoten = "Kante ohne oberen oder unteren Knoten";
        Assert.Contains(viewModel.Results, r => r.Objektname == "R9" && r.Message == ohneKnoten
                                                && r.Typ == Evdania.Basestructures.Enums.ValidationType.Error);
        // R1 has both ends set, so it must not get the missing-node error.
        Assert.DoesNotContain(viewModel.Results, r => r.Objektname == "R1" && r.Message == ohneKnoten);
        Assert.Contains(viewModel.Results, r => r.Objektname == "S1" && r.Message.Contains("mehrfach"));
    }

    // The search the dialog runs.
    [Fact]
    public async Task Search_FindsNamesByTheirStart_AndTakesUnderscoreLiterally()
    {
        var project = await MakeProjectAsync("Suche");

        // Lower-case "s" finds all three manholes but none of the pipes or the inlet. The search
        // is case-insensitive and matches the start of a name.
        await project.FogProMap.DoSearchAndSelectInNetzansicht("s");
        var found = project.FogProMap.ListeGefundenerNetzobjekte2;
        Assert.Equal(new[] { "S1", "S2", "S3" }, found.Select(f => f.Name).OrderBy(n => n));
        Assert.All(found, f => Assert.Equal("SchachtDO", f.className));
        Assert.All(found, f => Assert.True(f.hasGeometry));

        // If "_" were a one-character wildcard, "S_" would match S1 to S3. It matches nothing, so
        // the underscore is taken literally.
        await project.FogProMap.DoSearchAndSelectInNetzansicht("S_");
        Assert.Empty(project.FogProMap.ListeGefundenerNetzobjekte2);
    }

    // An edit made in the map reaches the object model, and is not warned about.
    [Fact]
    public async Task MapEdits_ReachTheObjectModel()
    {
        var project = await MakeProjectAsync("Karte");
        var layer = project.FogProMap.GetCurrentFogProFeatureLayers()["SchachtDO"];

        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
        {
            using var featureClass = layer.GetFeatureClass();
            var create = new EditOperation { Name = "Neu" };
            // The new manhole gets only a name and a point. Its coordinates in the model come from
            // the shape.
            create.Create(featureClass, new Dictionary<string, object>
            {
                ["Name"] = "S4",
                ["Shape"] = MapPointBuilderEx.CreateMapPoint(500100, 5700000, project.SpatialReference)
            });
            Assert.True(await create.ExecuteAsync());

            var oids = new Dictionary<string, long>();
            // The cursor runs without recycling, and the object IDs are looked up by name for the
            // edits below.
            using (var cursor = featureClass.Search(new QueryFilter { WhereClause = "Name IN ('S1', 'S2')" }, false))
            {
                while (cursor.MoveNext())
                {
                    oids[(string)cursor.Current["Name"]] = cursor.Current.GetObjectID();
                }
            }
            // A single edit operation renames S2 and deletes S1.
            var change = new EditOperation { Name = "Umbenennen und Löschen" };
            change.Modify(featureClass, oids["S2"], new Dictionary<string, object> { ["Name"] = "S2a" });
            change.Delete(featureClass, oids["S1"]);
            Assert.True(await change.ExecuteAsync());
        });
        // Edits are saved before the object model is read.
        await ArcGISProject.Current.SaveEditsAsync();

        var system = project.ExtranSystem;
        Assert.Equal(new[] { "S2a", "S3", "S4" }, system.GetList<SchachtDO>().Select(s => s.Name).OrderBy(n => n));
        Assert.Equal(500100, system.GetList<SchachtDO>().Single(s => s.Name == "S4").XKoordinate);
        // Deleting S1 clears R1's upper manhole reference.
        Assert.Null(system.GetList<RohrDO>().Single(r => r.Name == "R1").SchachtObenRef);
        // The rename reaches R1's lower end, which is stored by name.
        Assert.Equal("S2a", system.GetList<RohrDO>().Single(r => r.Name == "R1").SchachtUnten);
        Assert.Empty(_messages);
        await project.CheckIfSyncHasUnsynchronizedEdits();
    }

    // Saves outside an edit operation (ApplyEdits, as other tools write): the first one after the
    // model change's edit operation counts as that operation's, then they are judged in pairs; a pair
    // that leaves the FogPro table empty is harmless, the next pair is warned about, and another pair
    // within five seconds is not warned about again.
    [Fact]
    public async Task EditsSavedOutsideAnEditOperation_AreWarnedAbout()
    {
        var project = await MakeProjectAsync("Aussen");
        using var manholes = project.FogProMap.GetCurrentFogProFeatureLayers()["SchachtDO"].GetFeatureClass();
        // Each Save applies one edit through the geodatabase's ApplyEdits, outside any edit
        // operation.
        Task Save(Action edit) => ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => ((Geodatabase)manholes.GetDatastore()).ApplyEdits(edit));
        void Add(string name)
        {
            // A row with only a name is created and disposed at once.
            using var buffer = manholes.CreateRowBuffer();
            buffer["Name"] = name;
            manholes.CreateRow(buffer).Dispose();
        }

        // The first save counts as the model change's own operation.
        await Save(() => Add("S4"));
        // The pair made by this save and the next empties the manhole table, so it is harmless.
        await Save(() => manholes.DeleteRows(new QueryFilter { WhereClause = "Name = 'S1'" }));
        await Save(() => manholes.DeleteRows(new QueryFilter()));
        // After three saves nothing has been warned about.
        Assert.Empty(_messages);

        // These four saves make two pairs. S5 and S6 are warned about, and S7 and S8, within five
        // seconds, are not warned about again.
        foreach (var name in new[] { "S5", "S6", "S7", "S8" })
        {
            await Save(() => Add(name));
        }
        // The single message joins the warning and its instruction with a blank line between them.
        Assert.Equal(new[] { Resources.AenduerungAusserhalbEditOperation + Environment.NewLine + Environment.NewLine + Resources.AenduerungAusserhalbEditOperationAnweisung }, _messages);
    }

    // The buttons reach the maker's settings and multiple assignment windows, which cannot
    // be shown here; the button reports that instead of letting it escape.
    [Theory]
    [InlineData("FogProModule_MenuItems_ButtonEinstellungen")]
    [InlineData("FogProModule_MenuItems_ButtonMehrfachzuweisung")]
    public async Task SettingsAndMultipleAssignment_ReachTheMakersWindow(string damlId)
    {
        var project = await MakeProjectAsync("Fenster");

        Click(damlId);
        // The message can come after Click returns. The loop waits up to 100 times 100 ms and
        // stops as soon as one is recorded.
        for (int i = 0; i < 100 && _messages.Count == 0; i++)
        {
            await Task.Delay(100);
        }

        // Exactly one message reports the window-loading failure, and the model is left unchanged.
        Assert.Contains("System.Windows", Assert.Single(_messages));
        Assert.Equal(3, project.ExtranSystem.GetCount<SchachtDO>());
    }
}
