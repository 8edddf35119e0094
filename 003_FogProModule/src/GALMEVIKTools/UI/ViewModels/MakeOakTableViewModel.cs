using System.Windows.Input;
using ArcGIS.Desktop.Catalog;
using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Visualization2D;

namespace FogProModule.GALMEVIKTools.UI.ViewModels;

/// <summary>
/// Dialog state for turning a rain series file of the project's 2D workspace into a table of an
/// existing file geodatabase.
/// </summary>
internal class MakeOakTableViewModel : SelectionViewModel<Item2D>
{
    private string _targetGeodatabasePath;
    private string _tableName;

    public MakeOakTableViewModel()
    {
        DialogTitle = "Tabelle aus Regenreihe erstellen";
        LabelText = "Regenreihendatei";
    }

    public string TargetGeodatabasePath
    {
        get => _targetGeodatabasePath;
        set
        {
            _targetGeodatabasePath = value;
            OnPropertyChanged(nameof(TargetGeodatabasePath));
        }
    }

    public string TableName
    {
        get => _tableName;
        set
        {
            _tableName = value;
            OnPropertyChanged(nameof(TableName));
        }
    }

    /// <summary>
    /// Lists the rain series files (*.2dr) of the 2D workspace, each by its name without ending.
    /// </summary>
    public void InitItemList()
    {
        string workspace2D = ProjectRepository.Instance.CurrentProject.Workspace2D;
        var items = new List<UiHelper<Item2D>>();
        if (Directory.Exists(workspace2D))
        {
            foreach (string file in Directory.GetFiles(workspace2D, "*.2dr").OrderBy(f => f))
            {
                var item2D = new Item2D(Item2DType.RainseriesFile, Path.GetFileNameWithoutExtension(file), file);
                items.Add(new UiHelper<Item2D>(item2D, item2D.Name));
            }
        }

        ItemList = items;
    }

    public ICommand SelectGeodatabaseCommand => new RelayCommand(_ =>
    {
        string geodatabase = FolderDialog.SelectFolder(TargetGeodatabasePath, ItemFilters.Geodatabases);
        if (geodatabase != null)
        {
            TargetGeodatabasePath = geodatabase;
        }
    });
}
