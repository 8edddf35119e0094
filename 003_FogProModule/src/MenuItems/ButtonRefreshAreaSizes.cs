/*
 * Recomputes the sizes of FlaecheDO and GipsEinzugsflaecheDO features. A dialog first lets the
 * user choose between the current map selection and one group of the Extran system. The refresh
 * operation then runs with that choice, and any non-empty log text it returns is shown.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.Extran.Data.DataObjects;
using Evdania.IO.Logger;

using FogProModule.Common;
using FogProModule.Project;
using FogProModule.Project.ExtranOperations;
using FogProModule.SelectionTools.UI.ViewModels;
using FogProModule.SelectionTools.UI.Views;

namespace FogProModule.MenuItems
{
  internal class ButtonRefreshAreaSizes : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        if (ProjectRepository.Instance.ActionAllowed() == false)
          return;

        // The dialog is filled with every group of the current Extran system so the user can
        // restrict the refresh to one group.
        SelectAreasViewModel selectAreasViewModel = new SelectAreasViewModel
        {
          Gruppen = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetList<GruppeDO>()
        };

        // Selection mode is preselected only when the map already holds selected features of
        // either area type; otherwise the view model's default mode stays.
        if (ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForTypes([nameof(FlaecheDO), nameof(GipsEinzugsflaecheDO)]))
          selectAreasViewModel.SelectionType = FogProSelectionType.Selection;

        selectAreasViewModel.SetTypes([nameof(FlaecheDO), nameof(GipsEinzugsflaecheDO)]);

        SelectAreasView view = new SelectAreasView(selectAreasViewModel);
        view.ShowDialog();

        if (selectAreasViewModel.DialogResult != true)
          return;

        OperationRefreshAreaSizes operation = new OperationRefreshAreaSizes(ProjectRepository.Instance.CurrentProject);
        string log = await operation.ExecuteAsync(selectAreasViewModel.SelectionType, selectAreasViewModel.Gruppe);
        // A null or empty log means there is nothing to report, so no message appears.
        if (string.IsNullOrEmpty(log) == false)
          MessageBox.Show(log);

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
