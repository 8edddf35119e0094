/*
 * Lets the user pick a feature class, choose one of its integer or string fields, and pair each
 * distinct value of that field with a soil class operation. GetBodenklassenShapefileAsync resets
 * the state, asks the feature class provider for a source and fills the field candidates. Choosing
 * a field raises a change that OnPropertyChanged turns into a rebuild of the distinct values, the
 * operation list and the assignment rows. Reads from the feature class run inside QueuedTask.Run.
 */
using FogProModule.Common.UI;
using FogProModule.ImportExport.GIS;
using FogProModule.Project;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.Collections;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FogProModule.Tools.UI.ViewModels
{
    internal partial class Bodenklassen2DVererbenViewModel : ObservableObject, IDialogResultViewModel, IHelpCommandViewModel, IDataErrorInfo
    {
        private ExtranSystem _extranSystem;
        private IFeatureClassProvider _featureClassProvider;
        private FeatureClass _featureClass;


        /// <summary>
        /// The toolkit generates a public property named SelectedBodenklassenAttribut from this
        /// field, and OnPropertyChanged watches that property's notification to rebuild the
        /// assignment grid.
        /// </summary>
        [ObservableProperty]
        public string? selectedBodenklassenAttribut;
        [ObservableProperty]
        public RangeObservableCollection<string>? candidatesBodenklassenAttributFromDataSource = new RangeObservableCollection<string>();


        [ObservableProperty]
        public string? filePathBodenklassenShapefile;


        [ObservableProperty]
        public ObservableCollection<AttributBodenklassenAssignment>? attributBodenklassenAssignments = new ObservableCollection<AttributBodenklassenAssignment>();

        [ObservableProperty] public RangeObservableCollection<string> distinctAttributeValues = new RangeObservableCollection<string>();

        [ObservableProperty] public RangeObservableCollection<BodenklassenOp> bodenklassen = new RangeObservableCollection<BodenklassenOp>();

        internal Bodenklassen2DVererbenViewModel(FogProProject project, IFeatureClassProvider featureClassProvider)
        {
            _featureClassProvider = featureClassProvider;
            _extranSystem = project.ExtranSystem;
        }

        #region dialog

        public bool? DialogResult { get; set; }

        /// <summary>
        /// A new command is built on each read. Its second delegate ties OK to the chosen feature
        /// class having at least one integer or string field.
        /// </summary>
        public RelayCommand OkCommand => new RelayCommand(param => OnOkClick(), _ => ShapefileAttributeAvailable);

        public bool OkEnabled
        {
            get
            {
                // no relevant input parameters are available
                return true;
            }
        }

        public ICommand HelpCommand => new HelpCommand(FogProHelpIds.Bodenklassen2DVererben);

        public RelayCommand CloseCommand => new RelayCommand(param => OnClose());

        public Action Close { get; set; }

        private void OnOkClick()
        {
            DialogResult = true;
            Close.Invoke();
        }

        private void OnClose()
        {
            DialogResult = false;
            Close.Invoke();
        }

        #endregion

        /// <summary>
        /// The setter also raises FeatureClassAvailable, because that property is computed from
        /// this one and has no setter of its own.
        /// </summary>
        public FeatureClass? FeatureClass
        {
            get => _featureClass;
            set
            {
                _featureClass = value;
                OnPropertyChanged("FeatureClass");
                OnPropertyChanged("FeatureClassAvailable");
            }
        }

        public bool FeatureClassAvailable => FeatureClass != null;
        public bool ShapefileAttributeAvailable => CandidatesBodenklassenAttributFromDataSource.Any();

        #region Error handling

        /// <summary>
        /// No validation is done here: Error is null and the indexer returns an empty string for
        /// every column, which IDataErrorInfo treats as valid.
        /// </summary>
        public string Error => null;

        // The string next to get means a property name from wpf view.
        public string this[string columnName] => string.Empty;

        #endregion



        public AsyncRelayCommand GetBodenklassenShapefileCommand => new AsyncRelayCommand(GetBodenklassenShapefileAsync, ShowExceptionMessage);

        private async Task GetBodenklassenShapefileAsync()
        {
            // If an attribute was selected, clearing it triggers FillAssignmentGrid through
            // OnPropertyChanged, so the old distinct values and rows are emptied before a new
            // source is chosen.
            SelectedBodenklassenAttribut = null;
            FilePathBodenklassenShapefile = null;

            // Dispose Feature Class before new one is tried to open
            FeatureClass = null;
            // With FeatureClass null, this call only empties the candidate and assignment lists
            // and refreshes ShapefileAttributeAvailable, which then reports false while the user
            // picks.
            await FillSourceColumns();

            FeatureClass = await _featureClassProvider.GetFeatureClassFromUser();

            if (FeatureClass == null)
            {
                return;
            }

            FilePathBodenklassenShapefile = _featureClassProvider.FeatureClassPath;

            await FillSourceColumns();
        }


        private void ShowExceptionMessage(Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

        /// <summary>
        /// Both lists are emptied before refilling, so repeated calls never duplicate candidates.
        /// ShapefileAttributeAvailable is raised by hand because it is computed from the candidate
        /// list.
        /// </summary>
        private async Task FillSourceColumns()
        {
            AttributBodenklassenAssignments.Clear();
            CandidatesBodenklassenAttributFromDataSource.Clear();

            if (FeatureClass == null)
            {
                OnPropertyChanged("ShapefileAttributeAvailable");
                return;
            }

            var fields = await (GetFieldsAsync());
            // Only integer and string fields qualify, so a field of any other type, such as double
            // or date, is never offered as the soil class attribute.
            CandidatesBodenklassenAttributFromDataSource.AddRange(
                fields
                    .Where(field => field.FieldType == FieldType.Integer || field.FieldType == FieldType.String)
                    .Select(field => field.Name)
            );

            OnPropertyChanged("ShapefileAttributeAvailable");
            OnPropertyChanged("FeatureClassAvailable");
        }

        private async Task<IEnumerable<ArcGIS.Core.Data.Field>> GetFieldsAsync()
        {
            if (FeatureClass == null)
                return null;

            return await QueuedTask.Run(() =>
            {
                using (var def = FeatureClass.GetDefinition())
                    return def.GetFields();
            });
        }

        private async Task FillDistinctAttributeValues()
        {
            DistinctAttributeValues.Clear();
            if (!string.IsNullOrEmpty(SelectedBodenklassenAttribut))
            {
                IEnumerable<string> rows = await GetDistinctValues();
                DistinctAttributeValues.AddRange(rows);
            }
        }

        /// <summary>
        /// Scans every row of the feature class on the QueuedTask thread. A HashSet keeps each
        /// value once and blank values are skipped, so rows A, B, A and an empty one yield A and B.
        /// </summary>
        private async Task<IEnumerable<string>> GetDistinctValues()
        {
            return await QueuedTask.Run(() =>
            {
                using (var cursor = FeatureClass.Search())
                {
                    HashSet<string> values = new HashSet<string>();
                    while (cursor.MoveNext())
                    {
                        var val = cursor.Current[SelectedBodenklassenAttribut!];
                        if (val != null && !string.IsNullOrWhiteSpace(val.ToString()))
                            values.Add(val.ToString());
                    }
                    return values;
                }
            });
        }

        /// <summary>
        /// The list starts with an empty None entry and the create entry, followed by each soil
        /// class the Extran system returns.
        /// </summary>
        private void FillBodenklassen()
        {
            Bodenklassen.Clear();
            Bodenklassen.Add(new BodenklassenOp()
            {
                Content = string.Empty,
                OpType = EBodenklassenVererbenExtranOp.None
            });

            Bodenklassen.Add(new BodenklassenOp()
            {
                Content = Properties.Resources.Werkzeug2DBodenklassen_BodenklasseErzeugen,
                OpType = EBodenklassenVererbenExtranOp.CreateBodenklasse
            });

            var candidates = _extranSystem
                .GetEnum<Bodenklasse2DDO>()
                .Select(bod => new BodenklassenOp()
                {
                    Content = bod.Name,
                    OpType = EBodenklassenVererbenExtranOp.AssignBodenklasse
                })
                .ToList();

            // Only the existing classes are sorted, by name in the current culture, so the two
            // fixed entries stay at the top.
            candidates.Sort((a, b) => string.Compare(a.Content, b.Content, StringComparison.CurrentCulture));

            Bodenklassen.AddRange(candidates);

        }

        private void CreateAssignmentObjects()
        {
            AttributBodenklassenAssignments.Clear();

            // Values sort as strings, so for an integer field 10 comes before 2.
            foreach (string value in DistinctAttributeValues.OrderBy(value => value))
            {
                AttributBodenklassenAssignments.Add(new AttributBodenklassenAssignment()
                {
                    AttributeValue = value,
                });
            }
        }

        /// <summary>
        /// Order matters here, because the distinct values must be loaded before
        /// CreateAssignmentObjects turns them into rows. Being async void, its completion is not
        /// awaited by OnPropertyChanged.
        /// </summary>
        private async void FillAssignmentGrid()
        {
            await FillDistinctAttributeValues();
            FillBodenklassen();
            CreateAssignmentObjects();
        }

        /// <summary>
        /// Runs for every notification, including those raised by generated properties, and reacts
        /// only to a change of the selected attribute.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "SelectedBodenklassenAttribut")
            {
                FillAssignmentGrid();
            }


        }

        /// <summary>
        /// ToString returns Content, so a control that shows the object as text displays the class
        /// name or the label of a fixed entry.
        /// </summary>
        public class BodenklassenOp
        {
            public EBodenklassenVererbenExtranOp OpType { get; init; }
            public string Content { get; init; }
            public override string ToString()
            {
                return this.Content;
            }
        }

        public class AttributBodenklassenAssignment
        {
            public string AttributeValue { get; set; }
            public BodenklassenOp SelectedBodenklasse { get; set; }
        }

        public enum EBodenklassenVererbenExtranOp
        {
            None,
            CreateBodenklasse,
            AssignBodenklasse
        }
    }
}
