/*
 * Selects nodes near a boundary. A dialog asks whether storages count and for a distance from the
 * boundary. A node selector built on the current project's geodatabase and map then performs the
 * selection asynchronously.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.SelectionTools;
using FogProModule.SelectionTools.UI.ViewModels;
using FogProModule.SelectionTools.UI.Views;

namespace FogProModule.MenuItems
{
  internal class ButtonSelectNodesWithinBoundary : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        SelectNodesWithinBoundaryViewModel selectNodesWithinBoundaryViewModel = new SelectNodesWithinBoundaryViewModel();
        SelectNodesWithinBoundaryView view = new SelectNodesWithinBoundaryView(selectNodesWithinBoundaryViewModel);
        view.ShowDialog();

        // Cancelling or closing the dialog leaves DialogResult not true, so no selection runs.
        if (selectNodesWithinBoundaryViewModel.DialogResult != true)
          return;

        // Values are read from the view model only after the dialog was confirmed, so edits made
        // before cancelling are dropped.
        NodeSelector selector = new NodeSelector(ProjectRepository.Instance.CurrentProject.EsriGeodatabase,
          ProjectRepository.Instance.CurrentProject.FogProMap, 
          selectNodesWithinBoundaryViewModel.ConsiderStorages, 
          selectNodesWithinBoundaryViewModel.DistanceFromBoundary);
        await selector.SelectAsync();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        Log.Message(ex);
      }
    }

    #endregion Overrides
  }
}
