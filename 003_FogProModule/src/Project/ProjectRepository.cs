/*
 * Keeps the add-in's single current project in one lazily created instance that follows the host
 * application's project open and close events. Opening an existing project loads it, checks
 * licence limits, starts the result server and verifies synchronization. Creating a new project
 * validates the target and coordinate system, then builds the databases, configuration, layers and
 * map in a fixed order. Setting CurrentProject also installs or removes the object dialog actions
 * factory and toggles a UI state condition. Licence checks compare the project's edge and area
 * counts with demo or licensed limits, then close the project or refuse the action when a limit is
 * exceeded.
 */
using System;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Common.ProgressBars;
using FogProModule.Exceptions;
using FogProModule.Gdb.TemplateGeneratation;
using FogProModule.Project.ObjectDialog;
using FogProModule.Project.UI.Views;
using FogProModule.Project.UI.ViewModels;
using Evdania.Business.Framework;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using Evdania.Gis.Interfaces;
using Evdania.Gui.Controls;
using Evdania.Gui.Forms;
using Evdania.HE_Editor.Core;
using Evdania.IO;
using Evdania.ProgramManagement;
using FogProModule.ResultManager;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using FogProModule.Properties;
using Log = Evdania.IO.Logger.Log;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.Project
{
    class ProjectRepository : IFogProExportProvider
    {
        public static ProjectRepository _instance;
        private FogProProject _currentProject;
        private static EvdaniaHub _evdaniaHub;
        /// <summary>
        /// ID of the application state condition that is active whenever a project is current.
        /// </summary>
        public const string CurrentProjectExistsStateID = "current_project_exists";
        /// <summary>
        /// Demolizenz Grenzfall in maximal Anzahl Elementen (Anzahl Kanten)
        /// </summary>
        public const int MAXDEMOCOUNT = 100;
        /// <summary>
        /// Demolizenz Grenzfall in max Elemente (Anzahlen Flächen)
        /// </summary>
        public const int MAXDEMOCOUNTFLAECHE = 400;

        /// <summary>
        /// Created on first access; the constructor subscribes to the project events, so the
        /// handlers are only active once Instance has been read.
        /// </summary>
        public static ProjectRepository Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProjectRepository();
                }
                return _instance;
            }
        }

        public static EvdaniaHub EvdaniaHub
        {
            get
            {
                if (_evdaniaHub == null)
                {
                    _evdaniaHub = new EvdaniaHub();
                }

                return _evdaniaHub;
            }
        }
        
        private ProjectRepository()
        {
            // Registering here ties the handlers to the singleton, which also becomes the editor's
            // export provider.
            ProjectClosingEvent.Subscribe(OnProjectClosingAsync);
            ProjectOpenedAsyncEvent.Subscribe(OnProjectOpendedAsync);
            EditorManager.Manager.FogProExportProvider = this;
        }

        #region Event handler

        private async Task OnProjectOpendedAsync(ProjectEventArgs args)
        {
            // An open event for the project that is already current is ignored, so its loaded
            // state is kept.
            if (args.Project == CurrentProject?.ArcGISProProject) return;
            // New projects and projects that are not recognized as this module's projects end up
            // with no current project; errors while opening also clear it after a message is
            // shown.
            if (args.ProjectOpenMode == ProjectOpenMode.ExistingProject && FogProProject.IsFogProProject(args.Project))
            {
                try
                {
                    CurrentProject = await FogProProject.OpenExistingFogProProject(args.Project);
                    await CheckLicenceAsync();
                }
                catch (ProjectUpdateException ex)
                {
                    // Update failures show only their own message, without the internal-error
                    // prefix used for other exceptions.
                    MessageBox.Show(ex.Message);
                    CurrentProject = null;
                    Log.Message(ex);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Resources.FehlerOeffnenFogProProjekt + " " + Resources.InternerFehler + Environment.NewLine + ex.Message);
                    Log.Message(ex);
                    CurrentProject = null;
                }   
            }
            else
            {
                CurrentProject = null;
            }

            if (FogProProject.IsFogProProject(args.Project) && CurrentProject != null)
            {
                // The result server starts only when loading and the licence check have left a
                // project current.
                await ResultManager.ResultManager.Manager.StartServerForProject(CurrentProject);
            }
            if (CurrentProject != null)
            {
                await CurrentProject.CheckIfSynchronizationIsClean("After ProjectRepository.OnProjectOpendedAsync");
            }
        }

        private async Task CheckLicenceAsync()
        {
            LizenzManager lizenzManager = LizenzManager.Instance;
            // The same receiver is given to both the system and the licence manager, so licence
            // messages appear in the host application.
            EvdaniaSystem.MessageReceiver = lizenzManager.MessageReceiver = new ArcGisProMessageReceiver();
            lizenzManager.ValidateLicence(new LizenzAssistentImplementation(), null);
            // Demo limits are fixed constants. Edges are checked first, and areas only if the
            // project is still open, because exceeding a limit closes the project and clears
            // CurrentProject.
            if (lizenzManager.IsDemo)
            {
                #region Demolizenz
                // Kanten
                int currentCount = CurrentProject.GetAnzahlKanten();
                await CloseWithMessageIfExceededAsync(Resources.DemoLimitExceeded, MAXDEMOCOUNT, currentCount);
                if (CurrentProject != null)
                {
                    // Flaechen
                    currentCount = CurrentProject.GetMaxCountOfFlaeche(false);
                    await CloseWithMessageIfExceededAsync(Resources.DemoLimitExceeded, MAXDEMOCOUNTFLAECHE, currentCount);
                }

                #endregion
            }
            else
            {
                #region kommerzielle Lizenz
                // Extended commercial licences have no limit; otherwise only the edge count is
                // compared with the licensed element limit.
                if (!lizenzManager.FogProErweitert)
                {
                    int maxcount = lizenzManager.ElementLimitFogPro;
                    int currentCount = CurrentProject.GetAnzahlKanten();
                    await CloseWithMessageIfExceededAsync(Resources.LizenzLimitExceededClosing, maxcount, currentCount);
                }
                #endregion
            }
        }

        private async Task CloseWithMessageIfExceededAsync(string message, int maxNumber, int existNumber)
        {
            // Only a count strictly greater than the limit fails: with the demo limit of 100, a
            // project with 100 edges stays open and one with 101 is closed.
            if (maxNumber < existNumber)
            {
                // The message format receives the limit as its first argument.
                MessageBox.Show(string.Format(message, maxNumber), Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                await CurrentProject.CloseAsync();
                CurrentProject = null;
            }
        }

        private async Task OnProjectClosingAsync(ProjectClosingEventArgs args)
        {
            // If any editor window cannot close, the whole project close is cancelled.
            if (!EditorManager.Manager.fensterListe.CanCloseAllWindows())
            {
                MessageBox.Show(Resources.DasProjektKannNichtGeschlossenWerdenDaEsNochOffeneFensterGibt, Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                args.Cancel = true;
                return;
            }
            // All windows are closed first; the current project is released only if it is the one
            // being closed.
            EditorManager.Manager.fensterListe.CloseAllWindows(false);

            if (CurrentProject != null && CurrentProject.ArcGISProProject == args.Project)
            {
                await CurrentProject.CloseAsync();
                CurrentProject = null;
            }
            ResultManager.ResultManager.Manager.HidePane();
        }

        #endregion

        public FogProProject CurrentProject
        {
            get
            {
                return _currentProject;
            }
            // Every assignment, including null, goes through here, so the dialog factory and the
            // state condition always match the current project.
            private set
            {
                _currentProject = value;
                if (_currentProject != null)
                {
                    EditorManager.Manager.ObjectDialogCustomActionsFactory = new FogProObjectDialogCustomActionsFactory(_currentProject);
                    FrameworkApplication.State.Activate(CurrentProjectExistsStateID);
                }
                else
                {
                    EditorManager.Manager.ObjectDialogCustomActionsFactory = null;
                    FrameworkApplication.State.Deactivate(CurrentProjectExistsStateID);
                }
            }
        }
        #region Isdemo/ Lizenzen
        internal bool ActionAllowed()
        {
            LizenzManager lizenzManager = LizenzManager.Instance;
            // A limit of zero means no limit in the final check below; the demo branch leaves it
            // at zero because it tests its own limits.
            int limitLizenz = 0;
            if (lizenzManager.IsDemo)
            {
                //wenn Demo, dann max Liz.
                if (CurrentProject.GetAnzahlKanten() > ProjectRepository.MAXDEMOCOUNT)
                {
                    MessageBox.Show(string.Format(Resources.DemoLimitExcActionNotAllowed, MAXDEMOCOUNT), Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                else if (CurrentProject.GetMaxCountOfFlaeche(false) > ProjectRepository.MAXDEMOCOUNTFLAECHE)
                {
                    MessageBox.Show(string.Format(Resources.DemoLimitFlaechenExcActionNotAllowed, MAXDEMOCOUNTFLAECHE), Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            else if (!lizenzManager.FogProErweitert)
            {
                limitLizenz = lizenzManager.ElementLimitFogPro;
            }
            else
            {
                // Extended licences allow every action.
                return true;
            }

            // Example: with a limit of 500, a project with 501 edges is refused the action, while
            // one with 500 edges is allowed.
            if (CurrentProject.GetAnzahlKanten() > limitLizenz && limitLizenz != 0)
            {
                MessageBox.Show(string.Format(Resources.LizenzLimitExcActionNotAllowed, limitLizenz), Resources.Fehler, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            
            return true;
        }
        #endregion

        public async Task CreateNewProject()
        {
            CreateNewProjectDialogViewModel viewModel = new CreateNewProjectDialogViewModel();
            new CreateNewProjectDialogView(viewModel) { Owner = Application.Current.MainWindow }.ShowDialog();
            // A dialog closed without confirmation leaves the current project unchanged.
            if (viewModel.DialogResult ?? false)
            {
                await CreateNewProject(viewModel.ProjectParentDirectory, viewModel.ProjectName,
                    viewModel.SpatialReference);
            }
        }

        private async Task CreateNewProject(string parentDirectory, string projectName, SpatialReference spatialReference)
        {
            // All checks run before anything is created, so a rejected request leaves the file
            // system and the current project untouched.
            if (!Directory.Exists(parentDirectory))
            {
                throw new InvalidOperationException(string.Format(Resources.VerzeichnisExistiertNicht, parentDirectory));
            }
            var projectDirectory = Path.Combine(parentDirectory, projectName);
            if (Directory.Exists(projectDirectory))
            {
                throw new InvalidOperationException(string.Format(Resources.DasVerzeichnisExistiertBereits, projectDirectory));
            }
            if (spatialReference.IsGeographic)
            {
                throw new InvalidOperationException(Resources.GeographischesKoordinatensytemNichtUnterstuetzt);
            }
            // Only projected EPSG coordinate systems pass these two checks.
            if (!spatialReference.IsEPSG())
            {
                throw new InvalidOperationException(Resources.NurEpsgKoordinatensystemeUnterstuetzt);
            }

            // CurrentProject is assigned first, which activates the project state before the
            // database exists. The following steps then run strictly in sequence, creating the
            // databases before loading them and the layers before the map.
            CurrentProject = await FogProProject.CreateNewFogProProject(parentDirectory, projectName, spatialReference);
            using RootProgressor fogProgressor = new RootProgressor(Resources.ProjektErstellen, true);
            await CreateNewDatabase(projectDirectory, spatialReference, fogProgressor);
            await CurrentProject.LoadGeodatabaseAsync(fogProgressor);
            await CurrentProject.CreateLaengsschnittKonfigurationIfNotExists();
            await CurrentProject.WriteRequiredVariables();
            await CurrentProject.WriteProgramInfoAsync();
            await CurrentProject.CreateStandardLayersAync(fogProgressor);
            await CurrentProject.CreateFogProMap(fogProgressor);
            await CurrentProject.FogProMap.ResetMapSpatialReference();
            await CheckLicenceAsync();
            await CurrentProject.ArcGISProProject.SetIsEditingEnabledAsync(true);
            await CurrentProject.StartSynchronizationAsync();
        }

        private async Task CreateNewDatabase(string projectDirectory, SpatialReference spatialReference, IFogProProgressor progressor)
        {
            // The generator, bound to the chosen spatial reference, first writes the geodatabase
            // template into the project directory and then creates the tables found by assembly
            // analysis in Model.gdb.
            var generator = new TemplateGenerator(spatialReference);
            await generator.GenerateGeodatabaseTemplateAsync(projectDirectory);
            var modelDatabasePath = Path.Combine(projectDirectory, "Model.gdb");
            AssemblyAnalyzer oAssemblyAnalyzer = new();
            var tableInfos = oAssemblyAnalyzer.GetDatabaseTableInfo();
            await generator.CreateTablesAsync(modelDatabasePath, tableInfos, progressor);
        }

        public IFogProExport GetFogProExport()
        {
            // Returns the current project as the export source, or null when no project is open.
            return _currentProject;
        }
    }
}
