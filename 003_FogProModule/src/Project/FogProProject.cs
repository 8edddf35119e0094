/*
 * Manages a modelling project that pairs an ArcGIS Pro project with the file geodatabase Model.gdb
 * and an in-memory ExtranSystem object model built from it. The static factories either create a
 * new project, writing a settings XML that stores the spatial reference code, or open an existing
 * one. Opening checks the stored database version, may back up and upgrade the schema, loads the
 * ExtranSystem, starts the geodatabase-to-ExtranSystem synchronizer and builds the map. Code that
 * changes the ExtranSystem directly is wrapped in BeforeExtranOperation and AfterExtranOperation,
 * so the synchronizer can carry those changes into the geodatabase. Import, export, topology
 * checks, licence warnings and reload all work through the shared _geodatabase, ExtranSystem,
 * _synchronizer and _oidBusinessEntityMapping fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Internal.Mapping;
using ArcGIS.Desktop.Mapping;
using DotSpatial.Projections;
using FogProModule.AssignmentLines;
using FogProModule.Common;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.UI;
using FogProModule.Common.Utils;
using FogProModule.Exceptions;
using FogProModule.Gdb;
using FogProModule.Gdb.TemplateGeneratation;
using FogProModule.ImportExport;
using FogProModule.ImportExport.HystemExtranModelDatabase;
using FogProModule.Laengsschnitt;
using FogProModule.Project.Mapping;
using FogProModule.Project.ObjectDialog;
using FogProModule.Project.UI.ViewModels;
using FogProModule.Project.UI.Views;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using FogProModule.Synchronization;
using FogProModule.Topology;
using FogProModule.Topology.UI.ViewModels;
using FogProModule.Topology.UI.Views;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Extran.Database;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;
using Evdania.IO;
using Evdania.ProgramManagement;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.Project
{
    /// <summary>
    /// Instances come only from CreateNewFogProProject or OpenExistingFogProProject, because the
    /// constructor is private. The instance passes itself to the synchronizer, FogProMap and the
    /// exporter, through the IFogProExport and IObjectDialogHandler interfaces.
    /// </summary>
    internal class FogProProject : IFogProExport, IObjectDialogHandler
    {
        /// <summary>
        /// The parent directory and project name together give ProjectDirectory, the folder that
        /// holds the project file, Model.gdb, the settings XML and the optional Ergebnis.gdb.
        /// </summary>
        private readonly string _parentDirectory;
        private readonly string _projectName;

        /// <summary>
        /// Fixed for the project's lifetime. It is applied to every map on creation, saved as its
        /// Wkid in the settings file, rebuilt from that Wkid on open, and converted to a DotSpatial
        /// projection for the ExtranSystem.
        /// </summary>
        private readonly SpatialReference _spatialReference;

        public ArcGIS.Desktop.Core.Project ArcGISProProject => _arcGisProject;

        /// <summary>
        /// Set by the factory methods. It is assigned after the constructor runs, so nothing in the
        /// constructor may use it.
        /// </summary>
        private ArcGIS.Desktop.Core.Project _arcGisProject;

        public SpatialReference SpatialReference => _spatialReference;

        public string ProjectDirectory => Path.Combine(_parentDirectory, _projectName);

        public string DatabasePath => Path.Combine(ProjectDirectory, "Model.gdb");

        /// <summary>
        /// Creates the 2D_Model folder on every access if it is missing. LoadGeodatabase therefore
        /// gets an existing folder for its model.idbm path.
        /// </summary>
        public string Workspace2D
        {
            get
            {
                string directory2D = Path.Combine(ProjectDirectory, "2D_Model");
                if (!Directory.Exists(directory2D))
                    Directory.CreateDirectory(directory2D);
                return directory2D;
            }
        }

        /// <summary>
        /// Stays null until OpenResultGeodatabaseAsync runs, which the open sequence does only when
        /// Ergebnis.gdb exists.
        /// </summary>
        public IGeodatabase ResultGeodatebase { get; private set; }

        public IGeodatabase Geodatabase => _geodatabase;

        /// <summary>
        /// Null when no geodatabase is loaded yet, or when _geodatabase is not a GeodatabaseProxy.
        /// </summary>
        public ArcGIS.Core.Data.Geodatabase EsriGeodatabase => (_geodatabase as GeodatabaseProxy)?.InternalGeodatabase;

        public FogProAssignmentLinesGenerator AssignmentLinesGenerator { get; private set; }

        public FogProMap FogProMap { get; private set; }

        /// <summary>
        /// A file geodatabase is stored as a folder, so the check uses Directory.Exists rather than
        /// File.Exists.
        /// </summary>
        public bool HasResultGdb => Directory.Exists(Path.Combine(ProjectDirectory, "Ergebnis.gdb"));

        public Evdania.Extran.Data.DataObjects.ExtranSystem ExtranSystem { get; private set; }

        /// <summary>
        /// Replaced on each LoadGeodatabase call. The synchronizer, the importer and the topology
        /// workflow all use this same instance.
        /// </summary>
        private IGeodatabase _geodatabase;

        /// <summary>
        /// Created by StartSynchronization. BeforeExtranOperation, AfterExtranOperation and the
        /// edit-event methods all need it, so synchronization must be started before any of them is
        /// called.
        /// </summary>
        private GeodatabaseToExtranSystemSynchronizer _synchronizer;

        private UnsynchronizedEditsWarner _unsynchronizedEditsWarner;

        /// <summary>
        /// GetDotSpatialProjectionInfo looks up Wkids in this table. A Wkid found here is replaced
        /// by its mapped code; any other Wkid is used unchanged.
        /// </summary>
        private readonly Dictionary<int, int> _esriToEpsgMapping = new Dictionary<int, int>()
        {
            { 31491, 5520 },
            { 31492, 31466},
            { 31493, 31467},
            { 31494, 31468},
            { 31495, 31469},
            { 102329, 4647},
            { 102360, 5650}
        };

        /// <summary>
        /// One mapping instance is shared by the ExtranSystemProvider, the synchronizer and the
        /// importer. Object IDs recorded while loading are therefore visible when edits are
        /// synchronized or data is imported, and the same instance is kept across reloads.
        /// </summary>
        private OidBusinessEntityMapping _oidBusinessEntityMapping = new OidBusinessEntityMapping();
        /// <summary>
        /// Only handed to ProjectLayerGenerator; this class neither reads nor writes it.
        /// </summary>
        private Dictionary<string, FeatureLayer> _layerByName = new Dictionary<string, FeatureLayer>();

        private FogProProject(string parentDirectory, string projectName, SpatialReference spatialReference)
        {
            _parentDirectory = parentDirectory;
            _projectName = projectName;
            _spatialReference = spatialReference;
        }

        /// <summary>
        /// Creates the ArcGIS project first, then sets map properties on the worker thread, then
        /// writes the settings file into ProjectDirectory. That is the folder IsFogProProject and
        /// OpenExistingFogProProject look in. Neither the geodatabase nor synchronization is
        /// started here.
        /// </summary>
        public static async Task<FogProProject> CreateNewFogProProject(string parentDirectory, string projectName, SpatialReference spatialReference)
        {
            var project = new FogProProject(parentDirectory, projectName, spatialReference);

            CreateProjectSettings currentProjectCreationOptions = new CreateProjectSettings()
            {
                Name = projectName,
                LocationPath = parentDirectory,
                TemplateType = TemplateType.Map
            };

            project._arcGisProject = await ArcGIS.Desktop.Core.Project.CreateAsync(currentProjectCreationOptions);

            // Map objects may only be changed on the ArcGIS worker thread, hence QueuedTask.Run.
            await QueuedTask.Run(project.SetPropertiesForMaps);

            var settings = new FogProSettings
            {
                SpatialReferenceEpsgCode = spatialReference.Wkid
            };
            // The presence of this file is what marks the folder as a project of this kind. The
            // stored code is read back to rebuild _spatialReference on open.
            settings.SaveToFile(Path.Combine(project.ProjectDirectory, ProjectSettingsFileName));

            return project;
        }

        /// <summary>
        /// Runs for every map item in the project. If no unit format with code 9001 exists, the map
        /// keeps its default location unit.
        /// </summary>
        private void SetPropertiesForMaps()
        {
            foreach (var mapProjectItem in _arcGisProject.GetItems<MapProjectItem>())
            {
                var map = mapProjectItem.GetMap();
                map.SetSpatialReference(_spatialReference);
                var unitFormat = map.GetAvailableLocationUnitFormats().FirstOrDefault(f => f.UnitCode == 9001); // Meter
                if (unitFormat != null)
                    map.SetLocationUnitFormat(unitFormat);
            }
        }

        public const string ProjectSettingsFileName = "FogProSettings.xml";

        /// <summary>
        /// Any exception, such as a project with no URI or no parent directory, falls through to
        /// false.
        /// </summary>
        public static bool IsFogProProject(ArcGIS.Desktop.Core.Project arcGisProject)
        {
            try
            {
                var projectFileInfo = new FileInfo(arcGisProject.URI);
                var settingsFile = Path.Combine(projectFileInfo.Directory.FullName, ProjectSettingsFileName);

                return File.Exists(settingsFile);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// The project name is the folder that contains the project file, and parentDir is that
        /// folder's parent, so ProjectDirectory matches the project file's folder. Both versions
        /// are read before any update, because WriteProgramInfo later overwrites them. A declined
        /// or impossible update throws ProjectUpdateException after the project is closed.
        /// </summary>
        public static async Task<FogProProject> OpenExistingFogProProject(ArcGIS.Desktop.Core.Project arcGisProject)
        {
            var projectFileInfo = new FileInfo(arcGisProject.URI);
            string projectName = projectFileInfo.Directory.Name;
            var parentDir = projectFileInfo.Directory.Parent.FullName;

            var settingsFileName = Path.Combine(parentDir, projectName, ProjectSettingsFileName);
            var settings = FogProSettings.LoadFromFile(settingsFileName);
            var spatialReference = SpatialReferenceBuilder.CreateSpatialReference(settings.SpatialReferenceEpsgCode);

            var project = new FogProProject(parentDir, projectName, spatialReference) { _arcGisProject = arcGisProject };

            // Both reads open their own short-lived connection to Model.gdb, because _geodatabase
            // is not created until LoadGeodatabaseAsync.
            var projectDbVersion = await project.GetProjectDbVersion();
            var oldVersion = await project.GetOldProgramVersion();
            bool doUpdate = false;
            try
            {
                doUpdate = project.CheckIfProjectNeedsUpdate(projectDbVersion);

                if (doUpdate)
                {
                    Logger.Log.Message($"Updating database schema from version {projectDbVersion} to {EvdaniaSystem.InfoModellDBVersion}");
                    await project.UpdateDatabaseSchema(projectDbVersion);
                    Logger.Log.Message($"Database schema updated successfully to version {EvdaniaSystem.InfoModellDBVersion}.");
                }
            }
            catch (Exception ex)
            {
                // At this point no geodatabase, synchronizer or ExtranSystem exists, so
                // CloseAsync's null-conditional disposals skip them. The exception is then
                // rethrown to the caller.
                await project.CloseAsync();
                throw;
            }

            using (var fogProgressor = new RootProgressor(Properties.Resources.ProjektOeffnen, false))
            {
                await project.LoadGeodatabaseAsync(fogProgressor);
                // These three steps need the ExtranSystem and _geodatabase that
                // LoadGeodatabaseAsync has just set. They write directly to the geodatabase while
                // the synchronizer is not yet running.
                await project.CreateLaengsschnittKonfigurationIfNotExists();
                await project.WriteRequiredVariables();
                await project.ReadProjektbezeichnungAsync();

                // Uses the version read before any update, so the ExtranSystem still sees the
                // program version the data came from.
                project.ExtranSystem.OldProgramVersion = oldVersion;
                Logger.Log.Message($"oldVersion = {oldVersion}");

                Version version = System.Reflection.Assembly.GetAssembly(typeof(Evdania.Extran.Data.DataObjects.ExtranSystem)).GetName().Version;
                Version majorMinorVersion = new Version(version.Major, version.Minor);

                Logger.Log.Message("ExtranSystem Assembly Version = " + majorMinorVersion);

                await project.ArcGISProProject.SetIsEditingEnabledAsync(true);

                // StartSynchronization searches the first map for the Zuordnungslinie layer and
                // builds the synchronizer. Each CheckIfSynchronizationIsClean call only logs its
                // result and does not stop opening.
                await project.StartSynchronizationAsync();
                await project.CheckIfSynchronizationIsClean("After StartSynchronizationAsync");

                // Conversion and rewriting the program info run only after a schema upgrade.
                // WriteProgramInfo stores the current DBVersion, so the next open finds equal
                // versions and skips the update.
                if (doUpdate)
                {
                    await project.UpdateExtranSystem(projectDbVersion);
                    await project.CheckIfSynchronizationIsClean("After UpdateExtranSystem");

                    await project.WriteProgramInfoAsync();
                    await project.CheckIfSynchronizationIsClean("After WriteProgramInfoAsync");
                }

                // FogProMap must exist before the topology workflow or any object dialog uses it.
                await project.CreateFogProMap(fogProgressor);
                await project.CheckIfSynchronizationIsClean("After CreateFogProMap");

                if (project.HasResultGdb)
                {
                    await project.OpenResultGeodatabaseAsync(fogProgressor);
                }
                await project.CheckIfSynchronizationIsClean("After OpenResultGeodatabaseAsync");

                return project;
            }
        }

        /// <summary>
        /// A diagnostic pair of BeforeExtranOperation and AfterExtranOperation, labelled "Test". An
        /// exception from BeforeExtranOperation is logged as unsynchronized edits and swallowed.
        /// AfterExtranOperation always runs in finally, and its exceptions still propagate.
        /// </summary>
        public async Task CheckIfSynchronizationIsClean(string message)
        {
            try
            {
                await BeforeExtranOperation();
                Logger.Log.Message("Synchronization is clean at: " + message);
            }
            catch (Exception ex)
            {
                Logger.Log.Message("Synchronization is not clean. There are unsynchronized edits at: " + message);
                Logger.Log.Message(ex);
            }
            finally
            {
                await AfterExtranOperation("Test", new DummyProgressor());
            }
        }

        /// <summary>
        /// Same pairing as CheckIfSynchronizationIsClean, but an exception from
        /// BeforeExtranOperation is logged and rethrown, so callers can stop on unsynchronized
        /// edits.
        /// </summary>
        public async Task CheckIfSyncHasUnsynchronizedEdits()
        {
            try
            {
                await BeforeExtranOperation();
            }
            catch (Exception ex)
            {
                Logger.Log.Message("There are unsynchronized edits.");
                Logger.Log.Message(ex);
                throw;
            }
            finally
            {
                await AfterExtranOperation("Test", new DummyProgressor());
            }
        }

        /// <summary>
        /// Three cases. Equal versions need no update. A newer project version with the same
        /// major.minor only warns, and a different major.minor throws. An older project version
        /// asks the user and throws on No. For example, project 1712 against current 1705 gives 1.7
        /// for both and only warns, while project 1812 gives 1.8 and throws.
        /// </summary>
        private bool CheckIfProjectNeedsUpdate(int projectDBVersion)
        {
           
            var actualDbInfoVersion = EvdaniaSystem.InfoModellDBVersion;

            if (projectDBVersion == actualDbInfoVersion)
                return false;


            if (projectDBVersion > actualDbInfoVersion)
            {
                var actualVersionMajorMinor = GetVersionMajorAndMinor(actualDbInfoVersion);
                var projectVersionMajorMinor = GetVersionMajorAndMinor(projectDBVersion);

                if (actualVersionMajorMinor != projectVersionMajorMinor)
                {
                    throw new ProjectUpdateException(string.Format(Properties.Resources.Fehler_DBhatNeuereVersionUpdate, projectVersionMajorMinor.ToString(2), actualVersionMajorMinor.ToString(2)));
                }

                MessageBox.Show(string.Format(Properties.Resources.Warnung_DBhatNeuereVersionPatch,actualVersionMajorMinor.ToString(2)), Properties.Resources.Warnung, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // Projekt muss upgedatet werden.
            var result = MessageBox.Show(Properties.Resources.FrageDbAktualisieren1 + Environment.NewLine + Environment.NewLine +
                                         Properties.Resources.FrageDbAktualisieren2 + Environment.NewLine + Environment.NewLine +
                                         Properties.Resources.FrageDbAktualisieren3, Properties.Resources.Frage, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
            {
                throw new ProjectUpdateException(Properties.Resources.ProjektaktualisierungAbgelehnt);
            }
            return true;
        }

        /// <summary>
        /// Drops the last two digits, then takes tens as major and units as minor. Example: 8623 →
        /// 86 → major 8, minor 6; major 8 becomes 1, giving 1.6.
        /// </summary>
        private Version GetVersionMajorAndMinor(int dbVersion)
        {
            int majorAndMinor = dbVersion / 100;
            int major = majorAndMinor / 10;
            int minor = majorAndMinor % 10;

            if (major == 8)
                major = 1;

            return new Version(major, minor);
        }

        /// <summary>
        /// The backup is made before any schema change, so the untouched project is saved under the
        /// old major.minor. Missing tables and fields are then created from the assembly table
        /// info. This runs before LoadGeodatabase, so the loaded ExtranSystem sees the new fields.
        /// </summary>
        private async Task UpdateDatabaseSchema(int oldDbVersion)
        {
            await QueuedTaskProxy.Run(() => CreateProjectBackup(oldDbVersion));

            var analyzer = new AssemblyAnalyzer();
            var tableInfos = analyzer.GetDatabaseTableInfo();

            var templateGenerator = new TemplateGenerator(_spatialReference);

            await templateGenerator.CreateMissingTablesAndFieldsAsync(DatabasePath, tableInfos, new DummyProgressor());
        }

        private void CreateProjectBackup(int oldDbVersion)
        {
            var majorMinor = GetVersionMajorAndMinor(oldDbVersion);

            var backupStrategy = new ProjectBackupStrategy();
            backupStrategy.CreateProjectBackup(_parentDirectory, _projectName, majorMinor);
        }

        /// <summary>
        /// ExtranSystem.Convert changes objects in memory. The Before/After pair lets the
        /// synchronizer write those changes to the geodatabase as one named operation. The
        /// suspender stays active for the whole method through the using declaration.
        /// </summary>
        private async Task UpdateExtranSystem(int oldDbVersion)
        {
            using var suspender = new FogProCustomActionSuspend();

            await BeforeExtranOperation();

            await QueuedTaskProxy.Run(() =>
            {
                ExtranSystem.Convert(oldDbVersion);
            });

            // Logged for diagnosis only; the result does not change the flow.
            bool hasEdits = _synchronizer.HasUnsynchronizedEdits();
            Logger.Log.Message(
                hasEdits
                ? "There are unsynchronized edits after ExtranSystem.Convert."
                : "No unsynchronized edits after ExtranSystem.Convert.");

            Logger.Log.Message(ExtranSystem.IsFogPro ? "ExtranSystem.IsFogPro = true" : "ExtranSystem.IsFogPro = false");

            await AfterExtranOperation(Properties.Resources.Projektaktualisierung, new DummyProgressor());
            await CheckIfSynchronizationIsClean("After ExtranSystem.Convert");

            // Saving new ExtranSystem Edits to geodatabase
            await _arcGisProject.SaveEditsAsync();
            await CheckIfSynchronizationIsClean("After SaveEditsAsync");
        }

        /// <summary>
        /// Reads DBVersion from the first row of the program-info table through a temporary
        /// connection.
        /// </summary>
        private async Task<int> GetProjectDbVersion()
        {
            int result = -1;
            await QueuedTaskProxy.Run(() =>
            {
                using (var geodatabase = new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new Uri(DatabasePath))))
                {
                    using (var evdaniaProgInfoTable = geodatabase.OpenDataset("Evdania_ProgInfo"))
                    {
                        using (var cursor = evdaniaProgInfoTable.Search())
                        {
                            if (cursor.MoveNext())
                            {
                                var row = cursor.Current;
                                // Falls mehrere Records vorhanden sind, nehmen wir einfach den ersten.
                                result = Convert.ToInt32(row[DBVersion]);
                            }
                        }
                    }
                }
            });

            // -1 means Evdania_ProgInfo had no row. Such projects are treated as DB version 8623.
            if (result == -1)
            {
                return 8623; // Projekte der Version 8.6.x haben keine DBVersion.
            }

            return result;
        }

        private const string DBVersion = "DBVersion";

        private async Task<Version> GetOldProgramVersion()
        {
            Version result = null;
            await QueuedTaskProxy.Run(() =>
            {
                using (var geodatabase = new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new Uri(DatabasePath))))
                {
                    using (var evdaniaProgInfoTable = geodatabase.OpenDataset("Evdania_ProgInfo"))
                    {
                        using (var cursor = evdaniaProgInfoTable.Search())
                        {
                            if (cursor.MoveNext())
                            {
                                var row = cursor.Current;
                                // Falls mehrere Records vorhanden sind, nehmen wir einfach den ersten.
                                var version = Convert.ToString(row["Version"]);
                                var versions = version.Split('.');
                                try
                                {
                                    if (versions.Length > 2)
                                    {
                                        int first = int.Parse(versions[0]);
                                        int second = int.Parse(versions[1]);
                                        int third = int.Parse(versions[2]);

                                        result = new Version(first, second, third);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            });

            if (result == null)
            {
                return new Version(8, 6, 6); // Projekte der Version 8.6.x haben keine DBVersion.
            }

            return result;
        }

        /// <summary>
        /// Closes the result server connection, then disposes the warner, geodatabase,
        /// synchronizer, generator and ExtranSystem on the worker thread, skipping any that are
        /// null. Finally it closes all object dialogs without validation. It is also used on a
        /// failed open, when most fields are still null.
        /// </summary>
        public async Task CloseAsync()
        {
            ResultManager.ResultManager.Manager.CloseServerConnection();

            await QueuedTask.Run(() =>
            {
                _unsynchronizedEditsWarner?.Dispose();

                _geodatabase?.Dispose();
                _synchronizer?.Dispose();
                AssignmentLinesGenerator?.Dispose();

                ExtranSystem?.Dispose();
            });
            CloseAllObjectDialogs();
        }

        public async Task LoadGeodatabaseAsync(IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(() =>
            {
                LoadGeodatabase(progressor);
            }, progressor);
        }

        /// <summary>
        /// QueuedTaskProxy.Run with an async lambda returns a task of a task. The outer await gets
        /// the inner task, and the second await waits for the geodatabase to be created. The new
        /// geodatabase is not opened here; OpenResultGeodatabaseAsync does that.
        /// </summary>
        public async Task CreateResultGeodatabaseAsync(IFogProProgressor progressor)
        {
            await await QueuedTaskProxy.Run(async () =>
            {
                await GdbHelper.CreateNewGeodatabase(ProjectDirectory, "Ergebnis.gdb", "Current");
            }, progressor);
        }

        public async Task OpenResultGeodatabaseAsync(IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(() =>
            {
                ResultGeodatebase = new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new Uri(Path.Combine(ProjectDirectory, @"Ergebnis.gdb"))));
            }, progressor);
        }

        /// <summary>
        /// Opens Model.gdb and builds the ExtranSystem through the provider, which fills the shared
        /// OID mapping. The ExtranSystem is then configured and registered with the EditorManager
        /// singleton, which the editor dialogs use.
        /// </summary>
        private void LoadGeodatabase(IFogProProgressor progressor)
        {
            _geodatabase = new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new Uri(DatabasePath)));

            var provider = new ExtranSystemProvider(
                new GeodatabaseTableProvider(_geodatabase),
                new NetTopoGeometryConverter2(),
                null);

            provider.OidBusinessEntityMapping = _oidBusinessEntityMapping;

            // The model.idbm path lies inside 2D_Model, which the Workspace2D getter creates if
            // missing.
            ExtranSystem = provider.GetExtranSystem(progressor, Path.Combine(Workspace2D, "model.idbm"));
            ExtranSystem.IsFogPro = true;

            ExtranSystem.RohrFullCalculator = new FogProRohrFullCalculator();
            // Null when the spatial reference has Wkid 0.
            ExtranSystem.Koordinatenbezugssystem = GetDotSpatialProjectionInfo();
            ExtranSystem.SetVariable("0Koordinate", "False");

            EditorManager.Manager.ExtranSystem = ExtranSystem;
            EditorManager.Manager.InitializeExtranSystem();

            EditorManager.Manager.AddAdditionalViewModelContext(
                typeof(GipsLaengsschnittDO),
                new LaengsschnittContext()
                {
                    LaengsschnittNetzansicht = new FogProLaengsschnittOwner(ExtranSystem),
                    LaengsschnittResultManager = new FogProLaengsschnittResultManager()
                });

            // Reads Katalog and discards the value, so any work its getter does happens during
            // loading, inside the ResourceSwitcher scope.
            using (new ResourceSwitcher())
                _ = EditorManager.Manager.Katalog;
        }

        public async Task WriteProgramInfoAsync()
        {
            await QueuedTaskProxy.Run(WriteProgramInfo);
        }

        /// <summary>
        /// An empty where clause deletes every row, then one row is inserted. The table is left
        /// with a single row, the one GetProjectDbVersion, GetOldProgramVersion and
        /// ReadProjektbezeichnungAsync read as the first row.
        /// </summary>
        private void WriteProgramInfo()
        {
            using (var evdaniaProgInfoTable = _geodatabase.OpenDataset("Evdania_ProgInfo"))
            {
                // Cleanup
                var deleteFilter = new QueryFilter() { WhereClause = string.Empty };
                evdaniaProgInfoTable.Delete(deleteFilter);

                // Mandatory entry
                var newRow = evdaniaProgInfoTable.CreateRowBuffer();
                newRow["Programm"] = "HE-Modell";
                newRow["Version"] = ExtranSystem.GetProgramVersion();
                newRow["Rechenzeit"] = 0;
                newRow["Projekt"] = ExtranSystem.Projektbezeichnung;
                newRow["DBVersion"] = EvdaniaSystem.InfoModellDBVersion;
                newRow["LastModified"] = DateTime.Now;

                evdaniaProgInfoTable.CreateRow(newRow);
            }
        }

        /// <summary>
        /// Runs on the worker thread. A configuration is created only when the ExtranSystem holds
        /// none, and it is written straight to the table, because this is called before
        /// synchronization starts.
        /// </summary>
        public async Task CreateLaengsschnittKonfigurationIfNotExists()
        {
            await QueuedTaskProxy.Run(() =>
            {
                if (ExtranSystem.GetCount<EvdaniaLaengsschnittKonfigurationDO>() == 0)
                {
                    var konfiguration = ExtranSystem.CreateEntity<EvdaniaLaengsschnittKonfigurationDO>();
                    konfiguration.Name = Properties.Resources.Dialog_Laengsschnittkonfiguration;

                    WriteLaengsschnitKonfigurationToDatabase(konfiguration);
                }
            });
        }

        /// <summary>
        /// Copies each public property whose name matches an editable field; null values become
        /// DBNull. Properties without a matching field are skipped, and fields without a matching
        /// property get their defaults.
        /// </summary>
        private void WriteLaengsschnitKonfigurationToDatabase(EvdaniaLaengsschnittKonfigurationDO konfiguration)
        {
            string tableName = nameof(EvdaniaLaengsschnittKonfigurationDO);

            // The table name is the type name without its last two characters. Example:
            // EvdaniaLaengsschnittKonfigurationDO gives EvdaniaLaengsschnittKonfiguration.
            using (var table = _geodatabase.OpenDataset(tableName.Substring(0, tableName.Length - 2)))
            using (var tableDefinition = table.GetDefinition())
            {
                var columns = tableDefinition.GetEditableFieldNames();

                var newRow = table.CreateRowBuffer();
                foreach (var propertyInfo in  typeof(EvdaniaLaengsschnittKonfigurationDO).GetProperties().Where(p => columns.Contains(p.Name)))
                {
                    newRow[propertyInfo.Name] = propertyInfo.GetValue(konfiguration) ?? DBNull.Value;
                }
                table.CreateRow(newRow);
            }
        }

        /// <summary>
        /// Acts only when the variable is missing or empty. The value goes into both the
        /// ExtranSystem and the table, because the synchronizer is not running yet during open.
        /// </summary>
        public async Task WriteRequiredVariables()
        {
            await QueuedTaskProxy.Run(() =>
            {
                const string hoehenbezugssystemTypName = "HoehenbezugssystemNeu";

                var hoehenbezugssystem = VariablenDO.GetVariable(ExtranSystem, hoehenbezugssystemTypName);
                if (string.IsNullOrEmpty(hoehenbezugssystem))
                {
                    const int HoehenbezugssystemNHNGKPosHN2017 = 3;
                    var value = HoehenbezugssystemNHNGKPosHN2017.ToString();

                    // Setting the 'HoehenbezugssystemNeu' variable...
                    VariablenDO.SetVariable(ExtranSystem, hoehenbezugssystemTypName, value);

                    // Once again writing the 'HoehenbezugssystemNeu' variable...
                    WriteVariableToDatabase(hoehenbezugssystemTypName, value);
                }
            });
        }

        /// <summary>
        /// Appends a row without looking for an existing one, so callers check the variable first.
        /// </summary>
        private void WriteVariableToDatabase(string name, string value)
        {
            using (var table = _geodatabase.OpenDataset("EVDANIA_VARIABLEN"))
            {
                var newRow = table.CreateRowBuffer();
                newRow["Name"] = name;
                newRow["Inhalt"] = value;

                table.CreateRow(newRow);
            }
        }

        /// <summary>
        /// Takes Projekt from the first row. With no row, Projektbezeichnung keeps its current
        /// value.
        /// </summary>
        private async Task ReadProjektbezeichnungAsync()
        {
            await QueuedTaskProxy.Run(() =>
            {
                using (var evdaniaProgInfoTable = _geodatabase.OpenDataset("Evdania_ProgInfo"))
                {
                    // Mandatory entry
                    using (var cursor = evdaniaProgInfoTable.Search())
                    {
                        if (cursor.MoveNext())
                        {
                            var row = cursor.Current;
                            ExtranSystem.Projektbezeichnung = Convert.ToString(row["Projekt"]);
                        }
                    }
                }
            });
        }

        public async Task StartSynchronizationAsync()
        {
            await QueuedTaskProxy.Run(StartSynchronization);
        }

        /// <summary>
        /// Needs a started synchronizer. Pair this with ResumeListeningToEditEvents so edits made
        /// afterwards reach the ExtranSystem again.
        /// </summary>
        public void SuspendListeningToEditEvents()
        {
            _synchronizer.UnsubscribeEditEvents();
        }

        public void ResumeListeningToEditEvents()
        {
            _synchronizer.SubscribeEditEvents();
        }

        /// <summary>
        /// Builds the assignment-line generator from the Zuordnungslinie feature class and its map
        /// layer, which may be null, then initializes it. The synchronizer is then created on the
        /// shared geodatabase, ExtranSystem, OID mapping and spatial reference, and given the
        /// generator. The cast to GeodatabaseProxy relies on LoadGeodatabase having created that
        /// type.
        /// </summary>
        private void StartSynchronization()
        {
            var zuordnungslinieFeatureClass = (IFeatureClass)_geodatabase.OpenDataset("Zuordnungslinie");
            var assignmentLinesLayer = GetAssignmentLinesFeatureLayer();

            AssignmentLinesGenerator = new FogProAssignmentLinesGenerator(
                ExtranSystem,
                zuordnungslinieFeatureClass,
                assignmentLinesLayer);
            AssignmentLinesGenerator.Initialize();

            _synchronizer = new GeodatabaseToExtranSystemSynchronizer(
                _geodatabase,
                ExtranSystem,
                new NetTopoGeometryConverter2(),
                _oidBusinessEntityMapping,
                _spatialReference,
                this);

            _synchronizer.AssignmentLinesGenerator = AssignmentLinesGenerator;


            _unsynchronizedEditsWarner = new UnsynchronizedEditsWarner(((GeodatabaseProxy)_geodatabase).InternalGeodatabase);
        }

        /// <summary>
        /// Scans the first map's layers in flattened order. The first feature layer whose origin
        /// class is named Zuordnungslinie and whose datastore path equals the Model.gdb URI is
        /// returned. Same-named classes from other geodatabases are skipped, and the result is null
        /// if none matches.
        /// </summary>
        private FeatureLayer GetAssignmentLinesFeatureLayer()
        {
            var map = GetCurrentMap();
            var workspaceUri = new Uri(DatabasePath);

            foreach (var baseLayer in map.GetLayersAsFlattenedList())
            {
                if ((baseLayer is FeatureLayer featureLayer))
                {
                    using (var featureClass = featureLayer.GetOriginFeatureClass())
                    {
                        using (var featureClassDatastore = featureClass?.GetDatastore())
                        {
                            if (featureClassDatastore != null &&
                                featureClassDatastore.GetPath() == workspaceUri &&
                                featureClass.GetName() == "Zuordnungslinie")
                            {
                                return featureLayer;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Needs a running synchronizer and warner, because they are disposed without null checks.
        /// Fields are set to null after disposal, so a failed reload leaves no disposed objects in
        /// use. FogProMap and the geodatabase-only setup steps from opening are not repeated.
        /// </summary>
        public async Task ReloadExtranSystem()
        {
            await QueuedTask.Run(() =>
            {
                // Disposing the current ExtranSystem
                _synchronizer.Dispose();
                _synchronizer = null;

                _unsynchronizedEditsWarner.Dispose();
                _unsynchronizedEditsWarner = null;

                AssignmentLinesGenerator?.Dispose();
                AssignmentLinesGenerator = null;

                ExtranSystem?.Dispose();
                ExtranSystem = null;
            });

            // Geodatabase changes saving
            if (_arcGisProject.HasEdits)
            {
                await _arcGisProject.SaveEditsAsync();
            }

            // Loading the geodatabase again
            using (var fogProgressor = new RootProgressor(Properties.Resources.ObjektmodellNeuLaden, false))
            {
                await LoadGeodatabaseAsync(fogProgressor);
                await StartSynchronizationAsync();
            }
        }

        /// <summary>
        /// Example: Wkid 31492 is in the table and maps to 31466, which becomes
        /// ProjectionInfo.FromEpsgCode(31466). A Wkid not in the table is passed through as it is.
        /// </summary>
        private ProjectionInfo GetDotSpatialProjectionInfo()
        {
            int epsgCode = _spatialReference.Wkid;

            if (_esriToEpsgMapping.ContainsKey(epsgCode))
            {
                epsgCode = _esriToEpsgMapping[epsgCode];
            }

            if (epsgCode == 0)
            {
                return null;
            }

            return ProjectionInfo.FromEpsgCode(epsgCode);
        }

        /// <summary>
        /// Layers are created on the worker thread, then the ArcGIS project is saved so they
        /// persist.
        /// </summary>
        public async Task CreateStandardLayersAync(IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(CreateStandardLayers, progressor);
            await _arcGisProject.SaveAsync();
        }

        /// <summary>
        /// Wraps the first map in FogProMap and makes it the EditorManager main window. Failures
        /// while clearing unused DGM raster datasets are only logged, so opening a project
        /// continues.
        /// </summary>
        public async Task CreateFogProMap(IFogProProgressor progressor)
        {
            await QueuedTaskProxy.Run(() =>
            {
                var map = GetCurrentMap();

                FogProMap = new FogProMap(map, this);

                // Assign fogProMap to EditorManager
                EditorManager.MainWindow = FogProMap;

            }, progressor);

            try
            {
                await FogProMap.ClearUnusedDgmRasterDatasets();
            }
            catch (Exception ex)
            {
                Logger.Log.Message(ex);
            }

        }

        /// <summary>
        /// Always the first map item. First throws if the project has no maps.
        /// </summary>
        private Map GetCurrentMap()
        {
            return _arcGisProject.GetMaps().First().GetMap();
        }

        /// <summary>
        /// Returns quietly when the dialog is cancelled. Otherwise it imports the selected element
        /// types with the chosen merge option, and any exception is shown to the user and logged,
        /// not rethrown.
        /// </summary>
        public async Task ImportHystemExtranModelDatabase()
        {
            try
            {
                var vm = new ImportNetzViewModel();
                var dlg = new ImportNetzDialog(vm) { Owner = Application.Current.MainWindow };
                dlg.ShowDialog();

                if (!vm.DialogResult.GetValueOrDefault())
                    return;

                var databasePath = vm.NetzDatei;
                var option = vm.SelectedMergeOption.Option;
                var typesToImport = vm.ElementFilters.Where(f => f.IsSelected).Select(f => f.Type).ToList();

                using (var fogProgressor = new RootProgressor(Properties.Resources.ImportHystemExtranDatenbank, false))
                {
                    // Two equal shares: one GetNextChild for the import and one for the
                    // synchronizer's AfterExtranOperation.
                    fogProgressor.PrepareSimpleTaskSharing(2);
                    using (new FogProCustomActionSuspend())
                    {
                        await BeforeExtranOperation();

                        try
                        {
                            await QueuedTaskProxy.Run(() =>
                            {
                                ImportHystemExtranModelDatabase(databasePath, new ImportOptions(option, typesToImport), fogProgressor.GetNextChild());
                            }, fogProgressor);
                        }
                        finally
                        {
                            // In finally, so changes from a partly failed import are still passed
                            // through the synchronizer before the error surfaces.
                            await AfterExtranOperation(Properties.Resources.ImportHeModelldatenbank, fogProgressor.GetNextChild());
                        }

                        WarnIfLimitExceeded();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                Logger.Log.Message(ex);
            }
        }

        /// <summary>
        /// Only warns and never blocks. An extended non-demo licence skips the check. In demo mode,
        /// more than 100 edges warns first; otherwise more than 400 areas warns. Other licences
        /// compare edges with ElementLimitFogPro. Example: a demo with 150 pipes and 500 areas gets
        /// only the edge warning.
        /// </summary>
        internal void WarnIfLimitExceeded()
        {
            var lizenzManager = LizenzManager.Instance;
            lizenzManager.MessageReceiver = new ArcGisProMessageReceiver();

            if (lizenzManager.FogProErweitert && !lizenzManager.IsDemo)
                return;

            var anzahlKanten = GetAnzahlKanten();

            if (lizenzManager.IsDemo)
            {
                var flaechenAnzahl = GetMaxCountOfFlaeche();

                if (anzahlKanten > 100)
                    MessageBox.Show(string.Format(Properties.Resources.LizenzLimitExceededWarnung, 100), Properties.Resources.Warnung, MessageBoxButton.OK, MessageBoxImage.Warning);
                else if (flaechenAnzahl > 400)
                    MessageBox.Show(string.Format(Properties.Resources.DemoLimitFlaechenExceededWarnung, 400), Properties.Resources.Warnung, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                var limit = lizenzManager.ElementLimitFogPro;
                if (anzahlKanten > limit)
                    MessageBox.Show(string.Format(Properties.Resources.LizenzLimitExceededWarnung, limit), Properties.Resources.Warnung, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Runs inside the caller's Before/After pair. The importer writes into the ExtranSystem
        /// and geodatabase using the shared OID mapping.
        /// </summary>
        private void ImportHystemExtranModelDatabase(string databasePath, ImportOptions options, IFogProProgressor progressor)
        {
            var extranDatabaseImporter = new HystemExtranDatabaseImporter(ExtranSystem, _geodatabase, _oidBusinessEntityMapping);
            extranDatabaseImporter.Import(databasePath, options, progressor);
        }

        /// <summary>
        /// Stops if there are unsaved edits and the user refuses to save them. Otherwise it saves
        /// edits, exports with the synchronized path, then offers to open the file.
        /// </summary>
        public async Task ExportHystemExtranModelDatabase()
        {
            if (_arcGisProject.HasEdits && MessageBox.Show(Properties.Resources.FrageDuerfenAenderungenGespeichertWerden, Properties.Resources.Frage, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            using (var dialog = new System.Windows.Forms.SaveFileDialog())
            {
                dialog.ShowHelp = true;
                dialog.HelpRequest += (sender, e) => FogProHelp.ShowHelp(FogProHelpIds.AlsIdbmSpeichern);

                dialog.DefaultExt = "idbm";
                dialog.Filter = Properties.Resources.DateiHeIdbm + " (*.idbm)|*.idbm";
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;

                // Save edits in geodatabase, just for the case
                await _arcGisProject.SaveEditsAsync();

                var targetPath = dialog.FileName;
                await ExportHystemExtranModelDatabase(targetPath, true);
                StartHeEditorIfDesired(targetPath);
            }
        }

        /// <summary>
        /// Export without the Before/After pair. It runs only the inner ExtranSystem preparation
        /// before writing the file.
        /// </summary>
        public async Task ExportHystemExtranModelDatabase(string dateiname)
        {
            await ExportHystemExtranModelDatabase(dateiname, false);
        }

        /// <summary>
        /// Exports Hystem-Extran-model database from the ArcGISPro-Project
        /// </summary>
        private async Task ExportHystemExtranModelDatabase(string dateiname, bool syncBackToDatabase)
        {
            // The lock is taken before the target file is deleted, so an occupied file is neither
            // removed nor overwritten. Release runs in finally even when Set failed.
            var dbLock = new DatabaseLock(dateiname);
            try
            {
                if (!dbLock.Set())
                    throw new ValidationException(dbLock.GetMessage());

                if (System.IO.File.Exists(dateiname))
                {
                    File.Delete(dateiname);
                }

                using (var fogProgressor = new RootProgressor(Properties.Resources.AlsIdbmSpeichern, false))
                {
                    // true wraps the preparation in BeforeExtranOperation/AfterExtranOperation;
                    // false runs it directly on the ExtranSystem.
                    if (syncBackToDatabase)
                        await SynchronizeExtranSystemBeforeWritingToDatabase();

                    else
                        SynchronizeExtranSystemBeforeWritingToDatabaseInner();

                    await ExportHystemExtranModelDatabase(dateiname, fogProgressor);
                }
            }
            finally
            {
                dbLock.Release();
            }
        }

        /// <summary>
        /// Returns the largest count among the six edge types, not their sum. Example: 80 pipes and
        /// 30 weirs give 80. Returns 0 when no ExtranSystem is loaded.
        /// </summary>
        internal int GetAnzahlKanten()
        {
            int result = 0;

            if (ExtranSystem == null)
                return result;

            var objectTypesToCount = new List<Type>
            {
                typeof(RohrDO),
                typeof(QReglerDO),
                typeof(HReglerDO),
                typeof(WehrDO),
                typeof(PumpeDO),
                typeof(SchieberDO),
            };

            foreach (var objectType in objectTypesToCount)
            {
                var count = ExtranSystem.GetList(objectType.Name).Count;
                result = Math.Max(result, count);
            }

            return result;
        }

        /// <summary>
        /// Returns the number of FlaecheDO entities in the loaded ExtranSystem.
        /// </summary>
        internal int GetMaxCountOfFlaeche(bool isDemo = false)
        {
            var result = ExtranSystem.GetCount<FlaecheDO>();
            return result;
        }

        /// <summary>
        /// Prepares the ExtranSystem for model database output, then updates special items for each
        /// entity flagged ModelOutputFogPro.
        /// </summary>
        private void SynchronizeExtranSystemBeforeWritingToDatabaseInner()
        {
            ExtranSystem.SyncBeforeDoModelDatabase();

            foreach (var businessEntity in ExtranSystem.GetList<BusinessEntity>(b => b.ModelOutputFogPro))
            {
                ExtranSystemToDatabase.UpdateSpecialItemsBefore(businessEntity);
            }
        }

        /// <summary>
        /// The suspender is held through both the Before and After calls by the using declaration.
        /// </summary>
        private async Task SynchronizeExtranSystemBeforeWritingToDatabase()
        {
            using var suspender = new FogProCustomActionSuspend();

            await BeforeExtranOperation();
            SynchronizeExtranSystemBeforeWritingToDatabaseInner();
            await AfterExtranOperation(
                Properties.Resources.DatenbankAktualisieren,
                new DummyProgressor());
        }

        /// <summary>
        /// Runs on the worker thread and must be followed by AfterExtranOperation. Callers in this
        /// class treat an exception here as a sign of unsynchronized edits.
        /// </summary>
        public async Task BeforeExtranOperation()
        {
            await QueuedTask.Run(() =>
            {
                _synchronizer.BeforeExtranOperation();
            });
        }

        public async Task HasUnsynchronizedEdits()
        {
            await QueuedTask.Run(() =>
            {
                _synchronizer.HasUnsynchronizedEdits();
            });
        }

        /// <summary>
        /// The double await unwraps the task returned for the async lambda. operationName labels
        /// the synchronized operation, for example the upgrade or import name.
        /// </summary>
        public async Task AfterExtranOperation(string operationName, IFogProProgressor progressor)
        {
            await await QueuedTaskProxy.Run(async () =>
           {
               await _synchronizer.AfterExtranOperation(operationName, progressor);
           }, progressor);
        }

        /// <summary>
        /// Shows a message when no errors are found. Otherwise it opens a non-modal errors window
        /// whose view model keeps the workflow and is disposed when the window closes.
        /// </summary>
        public async Task ExecuteTopologyWorkflowAsync(List<TopologyRule> rules)
        {
            var internalGeodatabase = ((GeodatabaseProxy)_geodatabase).InternalGeodatabase;
            var workflow = new TopologyWorkflow(internalGeodatabase, ExtranSystem, FogProMap, _spatialReference);

            using (var progress = new RootProgressor(Properties.Resources.Topologiepruefung, false))
            {
                var errors = await workflow.AnalyzeTopologyErrors(rules, progress);

                if (!errors.Any())
                {
                    MessageBox.Show(Properties.Resources.KeinFehlerGefunden);
                    return;
                }

                var errorViewModel = new TopologyErrorsViewModel(errors, FogProMap, workflow);

                var window = new TopologyErrorsView(errorViewModel)
                {
                    Owner = Application.Current.MainWindow,
                };

                window.Closed += (sender, args) => errorViewModel.Dispose();
                window.Show();
            }
        }

        /// <summary>
        /// The exporter receives this project through IFogProExport and reads the ExtranSystem from
        /// it.
        /// </summary>
        private async Task ExportHystemExtranModelDatabase(string databasePath, IFogProProgressor progressor)
        {
            var exporter = new HystemExtranDatabaseExporter(this);
            await exporter.Export(databasePath, progressor);
        }

        /// <summary>
        /// Offers to open the file only when it exists and the starter reports it can start; starts
        /// only on Yes.
        /// </summary>
        private void StartHeEditorIfDesired(string databasePath)
        {
            if (File.Exists(databasePath))
            {
                var starter = new StarterHEEditor { FileName = databasePath };
                if (starter.IsStartable && (MessageBox.Show(Properties.Resources.DatenbankMitHEEditorOeffnenFrage, "", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                    starter.Start();
            }
        }

        /// <summary>
        /// Called on the worker thread through CreateStandardLayersAync.
        /// </summary>
        private void CreateStandardLayers()
        {
            var generator = new ProjectLayerGenerator(_arcGisProject, DatabasePath, _layerByName);
            generator.CreateStandardLayers();
        }

        /// <summary>
        /// Same call as CloseAllObjectDialogs but passes true. In both cases windows close without
        /// validation.
        /// </summary>
        public void CloseWinFormsDialogsOnly()
        {
            EditorManager.Manager.fensterListe.CloseAllWindowsNoValidation(true);
        }

        /// <summary>
        /// Passes false to the same close call. CloseAsync uses this after disposing the model.
        /// </summary>
        public void CloseAllObjectDialogs()
        {
            EditorManager.Manager.fensterListe.CloseAllWindowsNoValidation(false);
        }
    }
}
