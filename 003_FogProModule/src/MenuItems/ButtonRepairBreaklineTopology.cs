/*
 * Repairs the topology of breaklines. A generalization dialog is preset to selected-only when
 * BruchkanteDO features are selected on the map, and it collects a distance and the selected-only
 * flag. The repair tool then runs with those values on the current project.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;

namespace FogProModule.MenuItems
{
  internal class ButtonRepairBreaklineTopology : Button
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

        // Nur gewählte Bruchkanten?
        GeneralizationModel viewModel = new GeneralizationModel(
          ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType("BruchkanteDO"),
          EGeneralizationType.RepairBreaklineTopology);

        // Wires the dialog's help button to the BruchkantenTopologieBereinigen help id.
        viewModel.HelpCommand = new HelpCommand(FogProHelpIds.BruchkantenTopologieBereinigen);
        GeneralizationView view = new GeneralizationView(viewModel);
        view.ShowDialog();

        if (viewModel.DialogResult != true)
          return;

        // Abstand and NurGewaehlteFeature are read only after the dialog closed with true, so
        // cancelling never starts the repair.
        RepairBreaklineTopologyTool repairBreaklineTopologyTool = new RepairBreaklineTopologyTool(ProjectRepository.Instance.CurrentProject, viewModel.Abstand, viewModel.NurGewaehlteFeature);
        await repairBreaklineTopologyTool.ExecuteAsync();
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
