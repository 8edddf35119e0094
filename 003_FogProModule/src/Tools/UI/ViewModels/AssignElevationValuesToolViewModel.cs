/*
 * Backs a dialog in which the user picks which elevation attribute to set on the selected objects,
 * where the value comes from (another elevation or a raster), and how it relates (Equal or at a
 * Distance), then reports OK or cancel through DialogResult. The constructor turns the selected
 * object types into target choices. Every assignment of SelectedTargetProperty rebuilds
 * SourceTypes through UpdateSourceTypes and resets the default source and relation. Raster choices
 * carry their raster object in the item's Tag, which SelectedDgmRaster reads back. The view must
 * assign Close before either command runs, since both invoke it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Evdania.Extran.Data.DataObjects;
using FogProModule.Common.UI;
using FogProModule.Properties;
using RelayCommand = FogProModule.Common.UI.RelayCommand;

namespace FogProModule.Tools.UI.ViewModels;

internal class AssignElevationValuesToolViewModel : INotifyPropertyChanged, IDialogResultViewModel, IHelpCommandViewModel
{
    /// <summary>
    /// Raster sources appended to every source list; must not be null, because AddDgmSourceItems
    /// enumerates it with foreach.
    /// </summary>
    private readonly HashSet<GelaendemodellRasterDO> _dgms;
    private UiHelper<EAssignValueSourceTypes> _selectedSourceItem;
    private EAssignValueTargetTypes _selectedTargetProperty;
    private EAssignValueRelationTypes _selectedRelationType;
    private double _distance;
    private bool _onlyChangeMissingValues = true;
    
    public ObservableCollection<UiHelper<EAssignValueSourceTypes>> SourceTypes { get; } = new();
    public ObservableCollection<UiHelper<EAssignValueTargetTypes>> TargetTypes { get; } = new();

    public AssignElevationValuesToolViewModel(HashSet<Type> selectedTypes, HashSet<GelaendemodellRasterDO> dgms)
    {
        _dgms = dgms;
        
        // A set, so when several selected types map to the same target, such as two types
        // assignable to KnotenDO, each target is offered only once.
        var targetTypes = new HashSet<EAssignValueTargetTypes>();

        foreach (var selectedType in selectedTypes)
        {
            if (selectedType.IsAssignableTo(typeof(KnotenDO)))
            {
                targetTypes.Add(EAssignValueTargetTypes.Sohlhoehe);
                targetTypes.Add(EAssignValueTargetTypes.Gelaendehoehe);
            }

            // Exact type match, unlike the other two checks: a subclass of SchachtDO does not add
            // Deckelhoehe.
            if (selectedType == typeof(SchachtDO))
            {
                targetTypes.Add(EAssignValueTargetTypes.Deckelhoehe);
            }

            if (selectedType.IsAssignableTo(typeof(RohrDO)))
            {
                targetTypes.Add(EAssignValueTargetTypes.Haltungssohle);
            }
        }

        // Goes through the setter, which runs UpdateSourceTypes; with None no case matches, so
        // SourceTypes stays empty and no source is selected if no target type was found.
        SelectedTargetProperty = EAssignValueTargetTypes.None;
        foreach (var type in targetTypes)
        {
            TargetTypes.Add(new UiHelper<EAssignValueTargetTypes>(type, GetTargetTypeDisplayName(type)));
        }

        // The first entry becomes the default target, and assigning it rebuilds the source list
        // for that target.
        if (TargetTypes.Any())
        {
            SelectedTargetProperty = TargetTypes[0].Value;
        }

        // Rebuilds once more for the final SelectedTargetProperty, giving the same list and
        // defaults the setter produced.
        UpdateSourceTypes();
    }

    /// <summary>
    /// Rebuilds the source choices for the current target: the three built-in elevations other than
    /// the target itself, then one item per raster, and picks a default source and relation. For
    /// example, target Sohlhoehe offers Deckelhoehe, Gelaendehoehe, Haltungssohle and the rasters,
    /// and preselects Haltungssohle with Equal.
    /// </summary>
    private void UpdateSourceTypes()
    {
        // Clearing the selection before the list means no item from the old list stays selected
        // after Clear.
        SelectedSourceItem = null;
        SourceTypes.Clear();

        var optionDeckelhoeheItem = new UiHelper<EAssignValueSourceTypes>(EAssignValueSourceTypes.Deckelhoehe,
            GetSourceTypeDisplayName(EAssignValueSourceTypes.Deckelhoehe));
        var optionSohlhoeheItem = new UiHelper<EAssignValueSourceTypes>(EAssignValueSourceTypes.Sohlhoehe,
            GetSourceTypeDisplayName(EAssignValueSourceTypes.Sohlhoehe));
        var optionGelaendeHoeheItem = new UiHelper<EAssignValueSourceTypes>(EAssignValueSourceTypes.Gelaendehoehe,
            GetSourceTypeDisplayName(EAssignValueSourceTypes.Gelaendehoehe));
        var optionHaltungssohleItem = new UiHelper<EAssignValueSourceTypes>(EAssignValueSourceTypes.Haltungssohle,
            GetSourceTypeDisplayName(EAssignValueSourceTypes.Haltungssohle));

        // Any other target, such as None, leaves SourceTypes empty and SelectedRelationType
        // unchanged.
        switch (SelectedTargetProperty)
        {
            case EAssignValueTargetTypes.Deckelhoehe:
                SourceTypes.Add(optionSohlhoeheItem);
                SourceTypes.Add(optionGelaendeHoeheItem);
                SourceTypes.Add(optionHaltungssohleItem);
                AddDgmSourceItems();
                SelectedSourceItem = optionSohlhoeheItem;
                // Deckelhoehe and Gelaendehoehe targets default to DistanceAbove, which enables
                // the Distance input; Sohlhoehe and Haltungssohle default to Equal, which disables
                // it.
                SelectedRelationType = EAssignValueRelationTypes.DistanceAbove;
                break;
            case EAssignValueTargetTypes.Gelaendehoehe:
                SourceTypes.Add(optionSohlhoeheItem);
                SourceTypes.Add(optionDeckelhoeheItem);
                SourceTypes.Add(optionHaltungssohleItem);
                AddDgmSourceItems();
                SelectedSourceItem = optionSohlhoeheItem;
                SelectedRelationType = EAssignValueRelationTypes.DistanceAbove;
                break;
            case EAssignValueTargetTypes.Sohlhoehe:
                SourceTypes.Add(optionDeckelhoeheItem);
                SourceTypes.Add(optionGelaendeHoeheItem);
                SourceTypes.Add(optionHaltungssohleItem);
                AddDgmSourceItems();
                SelectedSourceItem = optionHaltungssohleItem;
                SelectedRelationType = EAssignValueRelationTypes.Equal;
                break;
            case EAssignValueTargetTypes.Haltungssohle:
                SourceTypes.Add(optionDeckelhoeheItem);
                SourceTypes.Add(optionGelaendeHoeheItem);
                SourceTypes.Add(optionSohlhoeheItem);
                AddDgmSourceItems();
                SelectedSourceItem = optionSohlhoeheItem;
                SelectedRelationType = EAssignValueRelationTypes.Equal;
                break;
        }
    }

    /// <summary>
    /// Each raster becomes a Dgm item whose Tag holds the raster object, so several rasters share
    /// the Dgm value and differ only by Tag and display name.
    /// </summary>
    private void AddDgmSourceItems()
    {
        foreach (var dgm in _dgms)
        {
            var displayName = Resources.GelaendemodellRaster + ": " + dgm.Name;
            var item = new UiHelper<EAssignValueSourceTypes>(EAssignValueSourceTypes.Dgm, displayName, dgm);
            SourceTypes.Add(item);
        }
    }

    /// <summary>
    /// Values without a resource text, such as Dgm or None, fall back to the enum name.
    /// </summary>
    private string GetSourceTypeDisplayName(EAssignValueSourceTypes type)
    {
        switch (type)
        {
            case EAssignValueSourceTypes.Deckelhoehe:
                return Resources.Deckelhoehe;
            case EAssignValueSourceTypes.Sohlhoehe:
                return Resources.Sohlhoehe;
            case EAssignValueSourceTypes.Haltungssohle:
                return Resources.Haltungssohle;
            case EAssignValueSourceTypes.Gelaendehoehe:
                return Resources.Gelaendehoehe;
            default:
                return type.ToString();
        }
    }

    private string GetTargetTypeDisplayName(EAssignValueTargetTypes type)
    {
        switch (type)
        {
            case EAssignValueTargetTypes.Deckelhoehe:
                return Resources.Deckelhoehe;
            case EAssignValueTargetTypes.Sohlhoehe:
                return Resources.Sohlhoehe;
            case EAssignValueTargetTypes.Haltungssohle:
                return Resources.Haltungssohle;
            case EAssignValueTargetTypes.Gelaendehoehe:
                return Resources.Gelaendehoehe;
            default:
                return type.ToString();
        }
    }

    public UiHelper<EAssignValueSourceTypes> SelectedSourceItem
    {
        get => _selectedSourceItem;
        set => SetField(ref _selectedSourceItem, value);
    }

    public EAssignValueTargetTypes SelectedTargetProperty
    {
        get => _selectedTargetProperty;
        // Rebuilds the sources even when the value is unchanged, so reassigning the current target
        // still resets source and relation to their defaults.
        set
        {
            SetField(ref _selectedTargetProperty, value);
            UpdateSourceTypes();
        }
    }

    /// <summary>
    /// None when no source item is selected.
    /// </summary>
    public EAssignValueSourceTypes SelectedSourceProperty => SelectedSourceItem?.Value ?? EAssignValueSourceTypes.None;

    /// <summary>
    /// Null unless the selected item's Tag is a raster, which holds only for items added by
    /// AddDgmSourceItems.
    /// </summary>
    public GelaendemodellRasterDO SelectedDgmRaster => SelectedSourceItem?.Tag as GelaendemodellRasterDO;

    public EAssignValueRelationTypes SelectedRelationType
    {
        get => _selectedRelationType;
        set
        {
            SetField(ref _selectedRelationType, value);
            // DistanceEnabled is computed from this property, so its change is raised here
            // explicitly.
            OnPropertyChanged(nameof(DistanceEnabled));
        }
    }

    public double Distance
    {
        get => _distance;
        set => SetField(ref _distance, value);
    }

    /// <summary>
    /// False only for Equal, so the distance input is enabled for any other relation.
    /// </summary>
    public bool DistanceEnabled => SelectedRelationType != EAssignValueRelationTypes.Equal;

    public bool OnlyChangeMissingValues
    {
        get => _onlyChangeMissingValues;
        set => SetField(ref _onlyChangeMissingValues, value);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged only when it differs by the type's default
    /// equality comparer; returns whether it changed.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// A new command is created on each read.
    /// </summary>
    public RelayCommand OkCommand => new RelayCommand(_ => { this.OnOkClick(); });
    public bool OkEnabled => true;

    private void OnOkClick()
    {
        // DialogResult is set before Close so the result is already in place when the dialog
        // closes.
        this.DialogResult = true;
        this.Close();
    }

    public RelayCommand CloseCommand => new RelayCommand(_ => { this.OnClose(); });

    private void OnClose()
    {
        this.DialogResult = false;
        this.Close();
    }

    /// <summary>
    /// Assigned by the view; running either command while it is null throws.
    /// </summary>
    public Action Close { get; set; }

    public bool? DialogResult { get; set; }

    public ICommand HelpCommand => new HelpCommand(FogProHelpIds.HoehenwerteZuweisen);
}
