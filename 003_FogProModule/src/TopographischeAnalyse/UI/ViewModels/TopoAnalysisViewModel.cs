/*
 * Backs the topographic analysis dialog. The constructor fills the raster choices from the project
 * and the polygon layers from the map. Bindable properties hold the analysis options and raise
 * change events through SetField. Setters that affect validity also notify OkEnabled. The OK and
 * close commands record DialogResult and then call the Close delegate, which the view must assign
 * before either command runs.
 */
using FogProModule.Common.UI;
using FogProModule.Project.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Project;
using ArcGIS.Desktop.Mapping;
using System.Collections.ObjectModel;

namespace FogProModule.TopographischeAnalyse.UI.ViewModels;
internal class TopoAnalysisViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    private readonly FogProProject _project;

    /// <summary>
    /// Each project raster is wrapped together with its Name so the view can show it in a list.
    /// </summary>
    public ObservableCollection<UiHelper<GelaendemodellRasterDO>> GelaendemodellRasters { get; } = new();
    public TopoAnalysisViewModel(FogProProject project)
    {
        _project = project;

        foreach (var item in project.ExtranSystem.GetList<GelaendemodellRasterDO>())
        {
            GelaendemodellRasters.Add(new UiHelper<GelaendemodellRasterDO>(item, item.Name));
        }

        // Only polygon feature layers of the current map are offered as catchment areas.
        PolygonLayers = LayerHelper.GetLayerCollection(_project.FogProMap.EsriMap.Layers,
            ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon);
    }

    /// <summary>
    /// Null until a button is pressed, true after OK, and false after close.
    /// </summary>
    public bool? DialogResult { get; private set; }

    private GelaendemodellRasterDO? _selectedGelaendemodellRaster = null;
    public GelaendemodellRasterDO? SelectedGelaendemodellRaster
    {
        get => _selectedGelaendemodellRaster;
        set
        {
            // OkEnabled is notified even when SetField finds the value unchanged and raises
            // nothing for this property.
            SetField(ref _selectedGelaendemodellRaster, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    private bool _abflusshindernisseBeruecksichtigen = true;
    public bool AbflusshindernisseBeruecksichtigen
    {
        get => _abflusshindernisseBeruecksichtigen;
        set => SetField(ref _abflusshindernisseBeruecksichtigen, value);
    }

    private bool _senkenBestimmen = true;
    public bool SenkenBestimmen
    {
        get => _senkenBestimmen;
        set
        {
            SetField(ref _senkenBestimmen, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    private bool _fliesswegeBestimmen = true;
    public bool FliesswegeBestimmen
    {
        get => _fliesswegeBestimmen;
        set
        {
            SetField(ref _fliesswegeBestimmen, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    /// <summary>
    /// Starts false, unlike the other two analyses, so catchment areas are opt-in.
    /// </summary>
    private bool _einzugsgebieteBestimmen;
    public bool EinzugsgebieteBestimmen
    {
        get => _einzugsgebieteBestimmen;
        set
        {
            SetField(ref _einzugsgebieteBestimmen, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    private double _mindestFlaecheSenken = 1;
    public double MindestFlaecheSenken
    {
        get => _mindestFlaecheSenken;
        set => SetField(ref _mindestFlaecheSenken, value);
    }

    private double _mindestVolumenSenken = 1;
    public double MindestVolumenSenken
    {
        get => _mindestVolumenSenken;
        set => SetField(ref _mindestVolumenSenken, value);
    }

    private double _mindestTiefeSenken = 0.1;
    public double MindestTiefeSenken
    {
        get => _mindestTiefeSenken;
        set => SetField(ref _mindestTiefeSenken, value);
    }

    private bool _ausgabeAbflussakkumulationsraster;
    public bool AusgabeAbflussakkumulationsraster
    {
        get => _ausgabeAbflussakkumulationsraster;
        set => SetField(ref _ausgabeAbflussakkumulationsraster, value);
    }

    /// <summary>
    /// Kept in the view model as entered, because the dialog applies no check or limit to this or
    /// the other numeric thresholds.
    /// </summary>
    private double _mindestgroesseFliesswegEinzugsgebiet = 10000;
    public double MindestgroesseFliesswegEinzugsgebiet
    {
        get => _mindestgroesseFliesswegEinzugsgebiet;
        set => SetField(ref _mindestgroesseFliesswegEinzugsgebiet, value);
    }

    public ObservableCollection<UiHelper<ArcGIS.Desktop.Mapping.FeatureLayer>> PolygonLayers { get; private set; }

    private FeatureLayer? _selectedPolygonLayer;
    public FeatureLayer? SelectedPolygonLayer
    {
        get => _selectedPolygonLayer;
        set
        {
            SetField(ref _selectedPolygonLayer, value);
            OnPropertyChanged(nameof(OkEnabled));
        }
    }

    #region INotifyPropertyChanged     
    public event PropertyChangedEventHandler? PropertyChanged;
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns false without raising an event when the value is equal under the default comparer.
    /// Otherwise it stores the value and notifies the calling property.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
    #endregion

    #region Ok Button
    public RelayCommand OkCommand
    {
        // A new command instance is created each time the property is read.
        get => new((param) => OnOkClick());
    }

    public bool OkEnabled
    {
        // A raster is always required, along with at least one analysis. Catchment areas count
        // only when a polygon layer is chosen. For example, with sinks and flow paths off and
        // catchments on but no layer, the result is false.
        get => SelectedGelaendemodellRaster is not null
            && (SenkenBestimmen
                || FliesswegeBestimmen
                || (EinzugsgebieteBestimmen && SelectedPolygonLayer is not null));
    }

    private void OnOkClick()
    {
        DialogResult = true;
        Close();
    }
    #endregion

    #region Close Button
    public RelayCommand CloseCommand
    {
        get => new((param) => OnClose());
    }
    private void OnClose()
    {
        DialogResult = false;
        Close();
    }
    /// <summary>
    /// Assigned by the view. Both commands call it, so it must be set before either command runs.
    /// </summary>
    public Action Close { get; set; }
    #endregion

    #region Help Button
    public ICommand HelpCommand
    {
        get => new HelpCommand(FogProHelpIds.TopographischeAnalyse);
    }
    #endregion
}
