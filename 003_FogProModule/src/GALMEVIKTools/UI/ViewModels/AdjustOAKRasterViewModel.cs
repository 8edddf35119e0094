using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.IO.Logger;
using FogProModule.Common.UI;
using FogProModule.Project;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Dialog state for adjusting OAK rasters: input directory with its complete scenarios, output
/// location, the polygon layer of the areas with their reference point field, and the point layer
/// of the reference points with its id field.
/// </summary>
internal class AdjustOAKRasterViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    private string _inputDirectory;
    private string _outputDirectory;
    private string _outputDirectoryName = "OAK_angepasst";
    private FeatureLayer _selectedPolygonLayer;
    private FeatureLayer _selectedReferenceLayer;
    private List<FeatureLayer> _polygonLayers = new();
    private List<FeatureLayer> _referenceLayers = new();
    private List<string> _polygonLayerColumns = new();
    private List<string> _referenceLayerColumns = new();
    private string _selectedReferenceIDColumn;
    private string _selectedIDColumn;

    /// <summary>
    /// The layers are read once, from the project map, while the dialog opens.
    /// </summary>
    public AdjustOAKRasterViewModel(FogProProject project)
    {
        _ = LoadLayersAsync(project);
    }

    public bool? DialogResult { get; private set; }

    public Action CloseAction { get; set; }

    public ObservableCollection<OakScenario> Scenarios { get; } = new();

    public List<FeatureLayer> PolygonLayers
    {
        get => _polygonLayers;
        private set => SetField(ref _polygonLayers, value);
    }

    public List<FeatureLayer> ReferenceLayers
    {
        get => _referenceLayers;
        private set => SetField(ref _referenceLayers, value);
    }

    /// <summary>
    /// Setting the directory lists the scenarios whose twelve time-step rasters it holds.
    /// </summary>
    public string InputDirectory
    {
        get => _inputDirectory;
        set
        {
            SetField(ref _inputDirectory, value);
            Scenarios.Clear();
            foreach (EOakScenario scenario in new OakRasterDirectory(_inputDirectory).GetScenarios())
            {
                OakScenario oakScenario = new(scenario);
                // Ticking a scenario on or off changes whether OK is possible.
                oakScenario.PropertyChanged += (_, _) => OnPropertyChanged(nameof(OkEnabled));
                Scenarios.Add(oakScenario);
            }
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public string OutputDirectory
    {
        get => _outputDirectory;
        set
        {
            SetField(ref _outputDirectory, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public string OutputDirectoryName
    {
        get => _outputDirectoryName;
        set
        {
            SetField(ref _outputDirectoryName, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public FeatureLayer SelectedPolygonLayer
    {
        get => _selectedPolygonLayer;
        set
        {
            SetField(ref _selectedPolygonLayer, value);
            SelectedReferenceIDColumn = null;
            _ = LoadTextColumnsAsync(value, columns => PolygonLayerColumns = columns);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public FeatureLayer SelectedReferenceLayer
    {
        get => _selectedReferenceLayer;
        set
        {
            SetField(ref _selectedReferenceLayer, value);
            SelectedIDColumn = null;
            _ = LoadTextColumnsAsync(value, columns => ReferenceLayerColumns = columns);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    /// <summary>
    /// Text fields of the polygon layer, one of which names each area's reference point.
    /// </summary>
    public List<string> PolygonLayerColumns
    {
        get => _polygonLayerColumns;
        private set => SetField(ref _polygonLayerColumns, value);
    }

    /// <summary>
    /// Text fields of the reference point layer, one of which is the point id.
    /// </summary>
    public List<string> ReferenceLayerColumns
    {
        get => _referenceLayerColumns;
        private set => SetField(ref _referenceLayerColumns, value);
    }

    public string SelectedReferenceIDColumn
    {
        get => _selectedReferenceIDColumn;
        set
        {
            SetField(ref _selectedReferenceIDColumn, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public string SelectedIDColumn
    {
        get => _selectedIDColumn;
        set
        {
            SetField(ref _selectedIDColumn, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public bool OkEnabled =>
        !string.IsNullOrEmpty(InputDirectory)
        && !string.IsNullOrEmpty(OutputDirectory)
        && !string.IsNullOrEmpty(OutputDirectoryName)
        && SelectedPolygonLayer != null
        && SelectedReferenceLayer != null
        && !string.IsNullOrEmpty(SelectedReferenceIDColumn)
        && !string.IsNullOrEmpty(SelectedIDColumn)
        && Scenarios.Any(s => s.IsEnabled);

    private async Task LoadLayersAsync(FogProProject project)
    {
        try
        {
            PolygonLayers = await QueuedTask.Run(() => MapLayers.GetFeatureLayers(project.FogProMap.EsriMap, GeometryType.Polygon));
            ReferenceLayers = await QueuedTask.Run(() => MapLayers.GetFeatureLayers(project.FogProMap.EsriMap, GeometryType.Point));
        }
        catch (Exception ex)
        {
            Log.Message(ex);
        }
    }

    /// <summary>
    /// The reference ids are read as strings, so only text fields are offered.
    /// </summary>
    private static async Task LoadTextColumnsAsync(FeatureLayer layer, Action<List<string>> setColumns)
    {
        if (layer == null)
        {
            setColumns(new List<string>());
            return;
        }

        List<string> columns = await QueuedTask.Run(() =>
        {
            using FeatureClass featureClass = layer.GetFeatureClass();
            using FeatureClassDefinition definition = featureClass.GetDefinition();
            return definition.GetFields().Where(f => f.FieldType == FieldType.String).Select(f => f.Name).ToList();
        });
        setColumns(columns);
    }

    public ICommand SelectInputDirectoryCommand => new RelayCommand(_ =>
    {
        string directory = FolderDialog.SelectFolder(InputDirectory);
        if (directory != null)
        {
            InputDirectory = directory;
        }
    });

    public ICommand SelectOutputDirectoryCommand => new RelayCommand(_ =>
    {
        string directory = FolderDialog.SelectFolder(OutputDirectory);
        if (directory != null)
        {
            OutputDirectory = directory;
        }
    });

    public RelayCommand OkCommand => new(_ =>
    {
        DialogResult = true;
        CloseAction?.Invoke();
    });

    public RelayCommand CancelCommand => new(_ =>
    {
        DialogResult = false;
        CloseAction?.Invoke();
    });

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.GalmevikRasterAnpassen);

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
