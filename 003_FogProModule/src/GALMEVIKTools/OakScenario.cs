using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FogProModule.GALMEVIKTools;

/// <summary>
/// One OAK scenario as a row of the GALMEVIK dialogs: whether it is processed and, for the rain
/// series tool, the name of the series to write.
/// </summary>
internal class OakScenario : INotifyPropertyChanged
{
    private bool _isEnabled;
    private string _rainseriesName;

    public OakScenario(EOakScenario scenarioType)
    {
        ScenarioType = scenarioType;
        // The file prefix names the scenario in the dialog and is the default series name.
        Name = OakRasterDirectory.GetPrefix(scenarioType);
        _rainseriesName = Name;
        _isEnabled = true;
    }

    public EOakScenario ScenarioType { get; }

    public string Name { get; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            OnPropertyChanged();
        }
    }

    public string RainseriesName
    {
        get => _rainseriesName;
        set
        {
            _rainseriesName = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
