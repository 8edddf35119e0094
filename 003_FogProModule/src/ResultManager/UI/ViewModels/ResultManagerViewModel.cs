using ArcGIS.Desktop.Framework.Contracts;
using Evdania.IO.Logger;
using FogPro.Grpc;
using FogProModule.Common.UI;
using FogProModule.Common.Utils;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Visualization2D;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.ResultManager.UI.ViewModels
{
    /// <summary>
    /// Dock pane of the result manager: the result databases open in the viewer server, each as a
    /// tree per result type, and per database the import of its results into the project and the
    /// loading of the ticked result layers.
    /// </summary>
    public class ResultManagerViewModel : DockPane
    {
        /// <summary>
        /// Set once the databases open in the server were read into the tree; cleared with the
        /// connection so the next Show reads them again.
        /// </summary>
        internal static bool initLastDatasesHasRun;

        private bool _enabled = true;
        private string _selectedDatabase;
        private string _selectedDatabaseName;

        public ResultManagerViewModel()
        {
            LayerItems = new List<LayerItem>
            {
                new LayerItem(ResultLayerType.MaxWasserstandUnterGelaende, Resources.MaxWasserstandUnterGelaende),
                new LayerItem(ResultLayerType.MaxUeberstauvolumen, Resources.MaxUeberstauvolumen),
                new LayerItem(ResultLayerType.EinstauUeberstau, Resources.EinstauUeberstau),
                new LayerItem(ResultLayerType.QmaxQvoll, Resources.QmaxQvoll),
                new LayerItem(ResultLayerType.AuslastungUnten, Resources.AuslastungUnten),
                new LayerItem(ResultLayerType.AuslastungOben, Resources.Auslastung_oben),
                new LayerItem(ResultLayerType.MaxWasserstandUnterGelaendeOben, Resources.MaxWasserstandUnterGelaendeOben),
                new LayerItem(ResultLayerType.MaxWasserstandUnterGelaendeUnten, Resources.MaxWasserstandUnterGelaendeUnten),
                new LayerItem(ResultLayerType.AbflussAn2DDirektUeberSchacht, Resources.AbflussAn2DDirektUeberSchacht),
                new LayerItem(ResultLayerType.AbflussAn2DDirektUeberStrassenablauf, Resources.AbflussAn2DDirektUeberStrassenablauf),
                new LayerItem(ResultLayerType.ZuflussVon2DDirektUeberSchacht, Resources.ZuflussVon2DDirektUeberSchacht),
                new LayerItem(ResultLayerType.ZuflussVon2DDirektUeberStrassenablauf, Resources.Zuflussvon2DDirektUeberStrassenablauf),
            };
            OpenDatabaseCommand = new AsyncRelayCommand(OpenDatabaseFromDialog, ShowExceptionMessage, _ => Client != null);
            ImportResultCommand = new AsyncRelayCommand(ImportSelectedResult, ShowExceptionMessage, _ => CanEditSelectedResult);
        }

        internal FogProProject FogProProject { get; set; }

        internal Client Client { get; set; }

        internal LastResultDatabases LastResultDatabases { get; set; }

        /// <summary>
        /// The host's DockPane has no Enabled; the view binds its content to this one.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        /// <summary>
        /// One tree per open database and result type.
        /// </summary>
        public ObservableCollection<TreeViewNodeStructure> Structures { get; } = new ObservableCollection<TreeViewNodeStructure>();

        /// <summary>
        /// The open databases with their result types, by file.
        /// </summary>
        public Dictionary<string, List<string>> OpenDatabases { get; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// The name the user gave each open database (file name without ending if none), by file.
        /// </summary>
        public Dictionary<string, string> UserProvidedDatabaseNames { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The open databases for the selection box, shown by their file names.
        /// </summary>
        public ObservableCollection<UiHelper<string>> DatabaseList { get; } = new ObservableCollection<UiHelper<string>>();

        public List<LayerItem> LayerItems { get; }

        public string SelectedDatabase
        {
            get => _selectedDatabase;
            set
            {
                if (!SetProperty(ref _selectedDatabase, value))
                    return;
                _selectedDatabaseName = value != null && UserProvidedDatabaseNames.TryGetValue(value, out var name) ? name : null;
                NotifyPropertyChanged(nameof(SelectedDatabaseName));
            }
        }

        /// <summary>
        /// Renaming the selected database renames its trees and is stored with the project.
        /// </summary>
        public string SelectedDatabaseName
        {
            get => _selectedDatabaseName;
            set
            {
                if (SelectedDatabase == null || string.IsNullOrWhiteSpace(value) || value == _selectedDatabaseName)
                    return;
                _selectedDatabaseName = value;
                NotifyPropertyChanged();
                RenameSelectedDatabase(value);
            }
        }

        public ICommand OpenDatabaseCommand { get; }

        public ICommand ImportResultCommand { get; }

        private bool CanEditSelectedResult => Client != null && FogProProject != null && SelectedDatabase != null
            && (LastResultDatabases?.IsEditingEnabled ?? false);

        /// <summary>
        /// Reads the databases the server opened at its start (the project's last ones) into the
        /// tree; only once per connection.
        /// </summary>
        internal async Task InitLastDatabases()
        {
            Enabled = true;
            if (initLastDatasesHasRun || Client == null)
                return;
            initLastDatasesHasRun = true;

            var info = await Client.GetOpenDatabasesInfo();
            foreach (var database in info.DatabaseInfos)
            {
                await AddDatabase(database.Datenbank, database.ResultTypes.ToList());
            }
        }

        /// <summary>
        /// Empties the pane when the connection to the server ends.
        /// </summary>
        internal void Clear()
        {
            Structures.Clear();
            OpenDatabases.Clear();
            UserProvidedDatabaseNames.Clear();
            DatabaseList.Clear();
            SelectedDatabase = null;
            Client = null;
            LastResultDatabases = null;
            initLastDatasesHasRun = false;
        }

        internal async Task ShowTable(TreeViewNodeItem node)
        {
            var structure = GetStructure(node);
            if (Client == null || structure == null)
                return;
            await Client.SetActiveDb(structure.Datenbank, structure.ResultType);
            await Client.ShowTable(node.Name, node.DisplayName);
        }

        /// <summary>
        /// Closes the database of the node in the server and forgets it, also for the next start.
        /// </summary>
        internal async Task CloseDb(TreeViewNodeItem node)
        {
            var structure = GetStructure(node);
            if (Client == null || structure == null)
                return;
            var database = structure.Datenbank;
            await Client.CloseDb(database);

            foreach (var closed in Structures.Where(s => s.Datenbank == database).ToList())
                Structures.Remove(closed);
            OpenDatabases.Remove(database);
            UserProvidedDatabaseNames.Remove(database);
            var entry = DatabaseList.FirstOrDefault(item => item.Value == database);
            if (entry != null)
                DatabaseList.Remove(entry);
            if (SelectedDatabase == database)
                SelectedDatabase = null;

            if (LastResultDatabases != null)
            {
                var databaseFiles = new Dictionary<string, string>(LastResultDatabases.LastDatabaseFiles);
                databaseFiles.Remove(database);
                await LastResultDatabases.Save(databaseFiles);
            }
        }

        internal async Task CloseWindows(TreeViewNodeItem node)
        {
            var structure = GetStructure(node);
            if (Client == null || structure == null)
                return;
            await Client.CloseWindows(structure.Datenbank);
        }

        private TreeViewNodeStructure GetStructure(TreeViewNodeItem node)
        {
            return Structures.FirstOrDefault(structure => structure.MainNode == node.MainNode);
        }

        private async Task OpenDatabaseFromDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Resources.ErgebnisdatenbankOeffnen,
                Filter = "HE-Ergebnisdatenbank (*.idbr)|*.idbr|Alle Dateien (*.*)|*.*"
            };
            if (dialog.ShowDialog() != true)
                return;
            await OpenDatabase(dialog.FileName);
        }

        /// <summary>
        /// Opens the database in the server, shows its trees and remembers it for the next start.
        /// </summary>
        internal async Task OpenDatabase(string database)
        {
            if (OpenDatabases.ContainsKey(database))
                return;

            var resultTypes = await Client.OpenDb(database);
            if (resultTypes.Count == 0)
            {
                MessageBox.Show(Resources.FehlerErgebnisLaden);
                return;
            }
            await AddDatabase(database, resultTypes);

            if (LastResultDatabases != null)
            {
                var databaseFiles = new Dictionary<string, string>(LastResultDatabases.LastDatabaseFiles);
                databaseFiles[database] = UserProvidedDatabaseNames[database];
                await LastResultDatabases.Save(databaseFiles);
            }
        }

        private async Task AddDatabase(string database, List<string> resultTypes)
        {
            var name = LastResultDatabases?.GetUserProvidedName(database);
            if (string.IsNullOrEmpty(name))
                name = Path.GetFileNameWithoutExtension(database);

            OpenDatabases[database] = resultTypes;
            UserProvidedDatabaseNames[database] = name;
            if (DatabaseList.All(item => item.Value != database))
                DatabaseList.Add(new UiHelper<string>(database, Path.GetFileName(database)));

            foreach (var resultType in resultTypes)
            {
                var reply = await Client.GetTreeViewStructure(database, resultType);
                // A failed request gives a reply without a tree.
                if (reply.MainNode == null)
                    continue;
                var structure = new TreeViewNodeStructure(reply, this);
                // The tree of the server's reply may name its database differently.
                structure.Datenbank = database;
                structure.ResultType = resultType;
                structure.MainNode.UserProvidedName = name;
                Structures.Add(structure);
            }
        }

        private async void RenameSelectedDatabase(string name)
        {
            try
            {
                await RenameDatabase(SelectedDatabase, name);
            }
            catch (Exception ex)
            {
                ShowExceptionMessage(ex);
            }
        }

        private async Task RenameDatabase(string database, string name)
        {
            UserProvidedDatabaseNames[database] = name;
            foreach (var structure in Structures.Where(s => s.Datenbank == database))
                structure.MainNode.UserProvidedName = name;
            if (LastResultDatabases != null)
            {
                var databaseFiles = new Dictionary<string, string>(LastResultDatabases.LastDatabaseFiles);
                databaseFiles[database] = name;
                await LastResultDatabases.Save(databaseFiles);
            }
        }

        /// <summary>
        /// The feature classes of a result are named after the database's name, made valid.
        /// </summary>
        private string GetFeatureClassPrefix()
        {
            return ArcGISProDescriptorValidator.MakeDescriptorValid(UserProvidedDatabaseNames[SelectedDatabase]);
        }

        /// <summary>
        /// Replaces the result of the selected database in the project and loads the ticked layers.
        /// </summary>
        private async Task ImportSelectedResult()
        {
            var prefix = GetFeatureClassPrefix();
            if (prefix == null)
                return;
            await new ResultRemover(FogProProject).Remove(prefix);
            await new ResultImporter(FogProProject, Client).Import(SelectedDatabase, prefix);
            await new LayerLoader1DResult(FogProProject, prefix).LoadResult(LayerItems);
        }

        private void ShowExceptionMessage(Exception ex)
        {
            Log.Message(ex);
            MessageBox.Show(ex.Message);
        }
    }
}
