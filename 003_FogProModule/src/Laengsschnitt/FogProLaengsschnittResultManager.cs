/*
 * Builds a ResultWrapper for each result database open in the result manager dock pane, which it
 * finds by a fixed pane id. Find then selects one of those entries by its ResultName.
 */
using Evdania.Gui.Controls;
using ArcGIS.Desktop.Framework;
using FogProModule.ResultManager.UI.ViewModels;

namespace FogProModule.Laengsschnitt;

internal class FogProLaengsschnittResultManager : ILaengsschnittResultManager
{
    private const string _dockPaneID = "FogProModule_ResultManagerUserControl";

    public List<ResultWrapper> GetResultInfo()
    {
        // Returns null when the pane is not found or is not a ResultManagerViewModel.
        if (FrameworkApplication.DockPaneManager.Find(_dockPaneID) is not ResultManagerViewModel resultManagerViewModel)
        {
            return null;
        }

        List<ResultWrapper> result = [];
        foreach (KeyValuePair<string, List<string>> open in resultManagerViewModel.OpenDatabases)
        {
            // Pairs each open database key and its string list with the user-provided name stored
            // under the same key.
            result.Add(new(resultManagerViewModel.UserProvidedDatabaseNames[open.Key], open.Key, open.Value));
        }

        return result;
    }

    public string GetTreeViewName(string fileName)
    {
        return fileName;
    }

    public ResultWrapper Find(string rechenlauf)
    {
        return Find(this.GetResultInfo(), rechenlauf);
    }

    public ResultWrapper Find(List<ResultWrapper> info, string rechenlauf)
    {
        // A null info triggers a fresh read from the pane. First throws when no entry has this
        // ResultName.
        return (info ?? this.GetResultInfo()).First(ri => ri.ResultName == rechenlauf);
    }
}
