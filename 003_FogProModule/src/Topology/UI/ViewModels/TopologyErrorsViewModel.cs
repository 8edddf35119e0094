/*
 * Drives the window of found topology errors. It keeps the full error list from the check and
 * shows only the unfixed ones in Errors. FixCommand hands those errors and the chosen strategies
 * to the workflow, then keeps in the error layer only the rows of errors still open. The zoom
 * commands pass the selected error's shape or its object ids to the map, and failures of any
 * command go to a message box and the log. The view model owns the workflow and disposes it with
 * itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ArcGIS.Desktop.Framework.Dialogs;
using Evdania.IO.Logger;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Properties;

namespace FogProModule.Topology.UI.ViewModels;

/// <summary>
/// State of the non-modal window of the topology errors found: lists the unfixed errors, zooms to
/// an error or its objects and fixes the errors with the chosen methods. Disposing it ends the
/// workflow, which removes the error layer's connections.
/// </summary>
internal class TopologyErrorsViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// The complete list from the check; fixed errors stay in it and are filtered out by IsFixed
    /// wherever only the open ones are needed.
    /// </summary>
    private readonly List<TopologyError> _errors;
    private readonly FogProMap _map;
    private readonly TopologyWorkflow _workflow;
    private TopologyError _selectedError;
    private EGapFixingStrategy _gapFixingStrategy = EGapFixingStrategy.LongestEdge;
    private EOverlapFixingStrategy _overlapFixingStrategy = EOverlapFixingStrategy.Thiessen;
    private bool _updateNumericArea = true;

    public TopologyErrorsViewModel(List<TopologyError> errors, FogProMap map, TopologyWorkflow workflow)
    {
        _errors = errors;
        _map = map;
        _workflow = workflow;
        // Fills Errors before the commands exist, and the selection starts empty.
        RefreshErrors();

        // ShowException is given to each command as its error handler.
        FixCommand = new AsyncRelayCommand(FixErrorsAsync, ShowException);
        // Without a chosen error the zoom commands do nothing.
        ZoomToErrorCommand = new AsyncRelayCommand(
            () => SelectedError == null ? Task.CompletedTask : _map.ZoomToGeometry(SelectedError.ErrorShape), ShowException);
        ZoomToObjectsCommand = new AsyncRelayCommand(
            () => SelectedError == null ? Task.CompletedTask : _map.ZoomToFeatures(SelectedError.IdsGroupedByFeatureClassName), ShowException);
    }

    /// <summary>
    /// The errors not fixed yet.
    /// </summary>
    public ObservableCollection<TopologyError> Errors { get; } = new();

    public string ErrorCountText => $"{Resources.AnzahlFehler}: {Errors.Count}";

    public TopologyError SelectedError
    {
        get => _selectedError;
        set => SetField(ref _selectedError, value);
    }

    public List<UiHelper<EGapFixingStrategy>> GapFixingStrategies { get; } = new()
    {
        new UiHelper<EGapFixingStrategy>(EGapFixingStrategy.LongestEdge, Resources.LaengsteGemeinsameKante),
        new UiHelper<EGapFixingStrategy>(EGapFixingStrategy.ByPriority, Resources.NachPrioritaet),
    };

    public List<UiHelper<EOverlapFixingStrategy>> OverlapFixingStrategies { get; } = new()
    {
        new UiHelper<EOverlapFixingStrategy>(EOverlapFixingStrategy.Thiessen, Resources.Thiessen),
        new UiHelper<EOverlapFixingStrategy>(EOverlapFixingStrategy.ByPriority, Resources.NachPrioritaet),
    };

    public EGapFixingStrategy GapFixingStrategy
    {
        get => _gapFixingStrategy;
        set => SetField(ref _gapFixingStrategy, value);
    }

    public EOverlapFixingStrategy OverlapFixingStrategy
    {
        get => _overlapFixingStrategy;
        set => SetField(ref _overlapFixingStrategy, value);
    }

    /// <summary>
    /// Whether the stored size ("Groesse") of changed areas is recalculated.
    /// </summary>
    public bool UpdateNumericArea
    {
        get => _updateNumericArea;
        set => SetField(ref _updateNumericArea, value);
    }

    public ICommand FixCommand { get; }

    public ICommand ZoomToErrorCommand { get; }

    public ICommand ZoomToObjectsCommand { get; }

    /// <summary>
    /// Fixes the open errors, then leaves only the still unfixed ones in the error layer and in the
    /// list.
    /// </summary>
    private async Task FixErrorsAsync()
    {
        // The open errors are taken once before fixing, and IsFixed is read again afterwards, so
        // errors marked fixed during the run drop out of the layer and the list.
        List<TopologyError> openErrors = _errors.Where(e => !e.IsFixed).ToList();
        TopologyFixingParameters parameters = new TopologyFixingParameters(GapFixingStrategy, OverlapFixingStrategy, UpdateNumericArea);
        // The progressor is disposed as soon as fixing ends, before the error layer is updated.
        using (RootProgressor progressor = new RootProgressor(Resources.TopologiefehlerBereinigen, false))
        {
            await _workflow.FixTopologyErrors(openErrors, parameters, progressor.Progressor);
        }

        // The set holds the LayerOid of each error still open after fixing; an error that was
        // never drawn contributes -1.
        await _workflow.RemoveAllErrorsBut(_errors.Where(e => !e.IsFixed).Select(e => e.LayerOid).ToHashSet());
        RefreshErrors();
    }

    private void RefreshErrors()
    {
        // Rebuilt from scratch so the list follows the order of _errors and fixed errors vanish;
        // the selection is cleared because the selected error may be gone.
        Errors.Clear();
        foreach (TopologyError error in _errors.Where(e => !e.IsFixed))
        {
            Errors.Add(error);
        }

        SelectedError = null;
        // Changes to Errors raise no change for ErrorCountText on their own, so it is announced
        // here.
        OnPropertyChanged(nameof(ErrorCountText));
    }

    private static void ShowException(Exception ex)
    {
        MessageBox.Show(ex.Message);
        Log.Message(ex);
    }

    public void Dispose()
    {
        // Disposing the workflow here ties its lifetime to this view model.
        _workflow.Dispose();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        // Equal values raise no PropertyChanged, so picking the same strategy again does not
        // notify the view.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
