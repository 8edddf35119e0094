/*
 * Drives the dialog that plots one control section's time series for a 2D result chosen from the
 * base class's list. Only results whose Result2D.gdb holds a table named "CS_" plus the section
 * name are listed. The view model listens to its own PropertyChanged event, so a change of
 * SelectedItem or SelectedResultType reloads the series on the queued task and sets Header and
 * Data; Data in turn drives ChartVisibility. Showing the table makes the dialog 300 taller, and
 * the table is hidden again on close.
 */
using ArcGIS.Core.Data;
using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using FogProModule.ProxyInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace FogProModule.Visualization2D.UI.ViewModels;

public class ControlSectionResultsViewModel : Select2DItemViewModel
{
    private readonly string _controlSectionName;
    private List<TimeSeriesValue> _data = [];
    private EControlSectionResultType _selectedResultType;
    private string _header = $"{Resources.Abfluss} {Resources.UnitCubicMetersPerSecond}";
    /// <summary>
    /// Starting dialog height; the table toggle adds 300 to it and later subtracts the table height
    /// again.
    /// </summary>
    private int _dialogHeight = 450;
    private int _tableHeight;
    private bool _tableIsVisible;
    private string _buttonShowTableText = Resources.TabelleAnzeigen;
    private Visibility _gridContentVisible;

    public Visibility TableVisibility
    {
        get
        {
            return TableIsVisible ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public ControlSectionResultsViewModel(string controlSectionName) : base(Item2DType.Result)
    {
        _controlSectionName = controlSectionName;
        DialogTitle = $"{Resources.ErgebnisseKontrollquerschnitt} {_controlSectionName}";
        InitResultTypeList();
        // Subscribing to its own event is what makes selection changes reload the diagram.
        PropertyChanged += OnPropertyChanged;
    }

    public List<TimeSeriesValue> Data
    {
        get => _data;
        private set
        {
            _data = value;
            OnPropertyChanged("Data");
            // ChartVisibility is derived from Data, so it is raised together with it.
            OnPropertyChanged("ChartVisibility");
        }
    }

    public string Header
    {
        get => _header;
        private set
        {
            _header = value;
            OnPropertyChanged("Header");
        }
    }

    public int DialogHeight
    {
        get => _dialogHeight;
        set
        {
            _dialogHeight = value;
            OnPropertyChanged("DialogHeight");
        }
    }

    public int TableHeight
    {
        get => _tableHeight;
        set
        {
            _tableHeight = value;
            OnPropertyChanged("TableHeight");
        }
    }

    public Visibility ChartVisibility
    {
        get
        {
            // Null or empty data gives Hidden rather than Collapsed, so the chart keeps its space
            // in the layout.
            if (Data is not {Count: > 0}) return Visibility.Hidden;

            return Visibility.Visible;
        }
    }

    public Visibility GridContentVisible
    {
        get => _gridContentVisible;
        set
        {
            _gridContentVisible = value;
            OnPropertyChanged("GridContentVisible");
        }
    }

    /// <summary>
    /// Async void event handler: the reload runs fire-and-forget, and the code that raised the
    /// event does not wait for it.
    /// </summary>
    private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is "SelectedItem" or "SelectedResultType") await UpdateDiagram();
    }

    /// <summary>
    /// Adds a leading entry with a null item; choosing it clears Data.
    /// </summary>
    protected override bool AddItemForNone => true;

    public List<UiHelper<EControlSectionResultType>> ResultTypeList { get; protected set; }

    public EControlSectionResultType SelectedResultType
    {
        get => _selectedResultType;
        set
        {
            // The equality check stops an unchanged selection from raising the event and reloading
            // the data.
            if (value == _selectedResultType) return;
            _selectedResultType = value;
            OnPropertyChanged("SelectedResultType");
        }
    }

    public string ButtonShowTableText
    {
        get => _buttonShowTableText;
        set
        {
            _buttonShowTableText = value;
            OnPropertyChanged("ButtonShowTableText");
        }
    }

    public RelayCommand ToggleTableCommand
    {
        // A new command object is created on every read of the property.
        get { return new RelayCommand(_ => { OnToggleTable(); }); }
    }

    public bool TableIsVisible
    {
        get => _tableIsVisible;
        set
        {
            _tableIsVisible = value;
            OnPropertyChanged("TableIsVisible");
            OnPropertyChanged("TableVisibility");
        }
    }

    /// <summary>
    /// Example: at height 450, showing the table gives a dialog height of 750 and a table height of
    /// 300; hiding it gives 750 - 300 = 450 and a table height of 0. The grid content is hidden
    /// while these sizes change.
    /// </summary>
    private void OnToggleTable()
    {
        TableIsVisible = !TableIsVisible;
        GridContentVisible = Visibility.Hidden;
        if (TableIsVisible)
        {
            ButtonShowTableText = Resources.TabelleAusblenden;
            DialogHeight += 300;
            TableHeight = 300;
        }
        else
        {
            ButtonShowTableText = Resources.TabelleAnzeigen;
            DialogHeight -= TableHeight;
            TableHeight = 0;
        }

        GridContentVisible = Visibility.Visible;
    }

    private void InitResultTypeList()
    {
        var list = new List<UiHelper<EControlSectionResultType>>();
        list.Add(new UiHelper<EControlSectionResultType>(EControlSectionResultType.Runoff, Resources.Abfluss));
        list.Add(new UiHelper<EControlSectionResultType>(EControlSectionResultType.RunoffVolume,
            Resources.Abflussvolumen));
        ResultTypeList = list;
    }

    protected override bool IsToBeConsidered(Item2D item)
    {
        // A result folder with no Result2D.gdb is left out without opening a geodatabase.
        var resultGdbPath = Path.Combine(item.FullPath, "Result2D.gdb");
        if (!Directory.Exists(resultGdbPath)) return false;

        using var geodatabase = new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new System.Uri(resultGdbPath)));
        var tableName = "CS_" + _controlSectionName;
        return geodatabase.ContainsTable(tableName);
    }

    protected override void OnClose()
    {
        // Hiding the table before closing puts DialogHeight back to its value without the table.
        if(TableIsVisible)
            OnToggleTable();
        base.OnClose();
    }

    private async Task UpdateDiagram()
    {
        if (SelectedItem == null)
        {
            // Empty data also hides the chart through ChartVisibility.
            Data = [];

            return;
        }

        // The header matches the result type that GetValuesAsync reads next.
        Header = SelectedResultType == EControlSectionResultType.Runoff
            ? $"{Resources.Abfluss} {Resources.UnitCubicMetersPerSecond}"
            : $"{Resources.Abflussvolumen} {Resources.UnitCubicMeters}";
        Data = await GetValuesAsync();
    }

    private async Task<List<TimeSeriesValue>> GetValuesAsync()
    {
        var timeSeriesValues = new List<TimeSeriesValue>();
        await QueuedTaskProxy.Run(() =>
        {
            using var geodatabase =
                new GeodatabaseProxy(new FileGeodatabaseConnectionPath(new System.Uri(Path.Combine(SelectedItem.FullPath,
                    "Result2D.gdb"))));

            var tableName = "CS_" + _controlSectionName;
            using var controlSectionTable = geodatabase.OpenDataset(tableName);
            // Runoff reads the "Runoff" column; any other type reads "Vol".
            var fieldName = SelectedResultType == EControlSectionResultType.Runoff ? "Runoff" : "Vol";
            // Rows are read in the order the unfiltered cursor returns them; no sorting is
            // applied.
            using var rowCursor = controlSectionTable.Search();
            while (rowCursor.MoveNext())
            {
                var time = System.Convert.ToDateTime(rowCursor.Current["Time"]);
                var value = System.Convert.ToDouble(rowCursor.Current[fieldName]);
                timeSeriesValues.Add(new TimeSeriesValue(time, value));
            }
        });

        return timeSeriesValues;
    }
}
