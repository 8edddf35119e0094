/*
 * Holds the state of the OAK raster clip dialog and hands it to the caller once the dialog closes.
 * Setting the input directory rebuilds Scenarios from that directory and re-announces OkEnabled.
 * The polygon layers are filled only when UpdatePolygonLayersAsync is awaited, so the list stays
 * empty until then. OK and Cancel set DialogResult first and then call CloseAction, which the view
 * has to supply for the dialog to close. Setters go through SetField, which raises PropertyChanged
 * only when the value really changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.UI;
using FogProModule.Project;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Dialog state for clipping OAK rasters: input directory with its complete scenarios, output
/// location and, optionally, a polygon layer to clip to instead of the model boundary.
/// </summary>
internal class ClipOakRasterViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    private readonly FogProProject _project;
    private string _oakRasterInputDirectory;
    private string _outputParentDirectory;
    /// <summary>
    /// Default name of the output subfolder, kept until the user enters another.
    /// </summary>
    private string _outputDirectoryName = "OAK_zugeschnitten";
    private bool _clipToOtherLayer;
    private FeatureLayer _selectedPolygonLayer;
    private List<FeatureLayer> _polygonLayers = new();

    public ClipOakRasterViewModel(FogProProject project)
    {
        _project = project;
    }

    public bool? DialogResult { get; private set; }

    public Action CloseAction { get; set; }

    public ObservableCollection<OakScenario> Scenarios { get; } = new();

    /// <summary>
    /// Setting the directory lists the scenarios whose twelve time-step rasters it holds.
    /// </summary>
    public string OakRasterInputDirectory
    {
        get => _oakRasterInputDirectory;
        set
        {
            SetField(ref _oakRasterInputDirectory, value);
            // Runs even when SetField found the same value, so picking the same folder again still
            // rebuilds the scenario list.
            UpdateScenarios();
            // OkEnabled has no setter of its own, so its change has to be announced here by hand.
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    public string OutputParentDirectory
    {
        get => _outputParentDirectory;
        set => SetField(ref _outputParentDirectory, value);
    }

    public string OutputDirectoryName
    {
        get => _outputDirectoryName;
        set => SetField(ref _outputDirectoryName, value);
    }

    public bool ClipToOtherLayer
    {
        get => _clipToOtherLayer;
        set => SetField(ref _clipToOtherLayer, value);
    }

    public List<FeatureLayer> PolygonLayers
    {
        get => _polygonLayers;
        private set => SetField(ref _polygonLayers, value);
    }

    public FeatureLayer SelectedPolygonLayer
    {
        get => _selectedPolygonLayer;
        set => SetField(ref _selectedPolygonLayer, value);
    }

    /// <summary>
    /// Only the input directory counts here; an empty output location does not disable OK.
    /// </summary>
    public bool OkEnabled => !string.IsNullOrEmpty(OakRasterInputDirectory);

    /// <summary>
    /// Reads the polygon layers of the project map on the worker thread.
    /// </summary>
    public async Task UpdatePolygonLayersAsync()
    {
        // GetFeatureLayers reads feature classes, so it runs on the worker thread. The assignment
        // after the await raises PropertyChanged for the new list.
        PolygonLayers = await QueuedTask.Run(() => MapLayers.GetFeatureLayers(_project.FogProMap.EsriMap, ArcGIS.Core.Geometry.GeometryType.Polygon));
    }

    private void UpdateScenarios()
    {
        // Cleared first so that scenarios of the previous directory do not stay in the list.
        Scenarios.Clear();
        foreach (EOakScenario scenario in new OakRasterDirectory(_oakRasterInputDirectory).GetScenarios())
        {
            Scenarios.Add(new OakScenario(scenario));
        }
    }

    public ICommand SelectInputDirectoryCommand => new RelayCommand(_ =>
    {
        string directory = FolderDialog.SelectFolder(OakRasterInputDirectory);
        // Null means the dialog was cancelled, and the current directory is kept.
        if (directory != null)
        {
            OakRasterInputDirectory = directory;
        }
    });

    public ICommand SelectOutputParentDirectoryCommand => new RelayCommand(_ =>
    {
        string directory = FolderDialog.SelectFolder(OutputParentDirectory);
        if (directory != null)
        {
            OutputParentDirectory = directory;
        }
    });

    public RelayCommand OkCommand => new(_ =>
    {
        // Set before CloseAction so that the view can read the result while it closes.
        DialogResult = true;
        CloseAction?.Invoke();
    });

    public RelayCommand CancelCommand => new(_ =>
    {
        DialogResult = false;
        CloseAction?.Invoke();
    });

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.GalmevikRasterZuschneiden);

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Lists compare by reference, so assigning a new layer list always counts as a change.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
