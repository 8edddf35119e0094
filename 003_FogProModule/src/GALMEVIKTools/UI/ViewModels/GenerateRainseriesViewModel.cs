using System.Collections.ObjectModel;
using System.Windows.Input;
using FogProModule.Common.UI;
using FogProModule.Visualization2D;
using FogProModule.Visualization2D.UI.ViewModels;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Dialog state for creating OAK rain series: the 2D model they are made for, the directory of the
/// OAK rasters and, per complete scenario in it, whether and under which name a series is written.
/// </summary>
internal class GenerateRainseriesViewModel : Select2DItemViewModel
{
    private string _oakRasterDirectory;

    public GenerateRainseriesViewModel() : base(Item2DType.Model)
    {
        DialogTitle = "OAK-Regenreihen erstellen";
    }

    public ObservableCollection<OakScenario> Scenarios { get; } = new();

    /// <summary>
    /// Setting the directory lists the scenarios whose twelve time-step rasters it holds.
    /// </summary>
    public string OakRasterDirectory
    {
        get => _oakRasterDirectory;
        set
        {
            _oakRasterDirectory = value;
            OnPropertyChanged(nameof(OakRasterDirectory));
            Scenarios.Clear();
            foreach (EOakScenario scenario in new OakRasterDirectory(_oakRasterDirectory).GetScenarios())
            {
                Scenarios.Add(new OakScenario(scenario));
            }
        }
    }

    public ICommand SelectDirectoryCommand => new RelayCommand(_ =>
    {
        string directory = FolderDialog.SelectFolder(OakRasterDirectory);
        if (directory != null)
        {
            OakRasterDirectory = directory;
        }
    });
}
