/*
 * Validates topology. A dialog owned by the ArcGIS Pro main window lets the user pick topology
 * rules, and the chosen rules are passed as a list to the current project's topology workflow.
 */
using System.Linq;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.Topology.UI.ViewModels;
using FogProModule.Topology.UI.Views;

namespace FogProModule.MenuItems
{
  internal class ButtonTopologyValidation : Button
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

        SelectTopologyRulesViewModel viewModel = new SelectTopologyRulesViewModel();
        // Setting Owner keeps the modal dialog above the main window.
        SelectTopologyRulesView selectTopologyRulesView = new SelectTopologyRulesView(viewModel) { Owner = System.Windows.Application.Current.MainWindow };
        selectTopologyRulesView.ShowDialog();

        if (viewModel.DialogResult != true)
          return;

        var validationRules = viewModel.SelectedItems;
        // ToList takes a copy of the selected items before the awaited workflow starts.
        await ProjectRepository.Instance.CurrentProject.ExecuteTopologyWorkflowAsync(validationRules.ToList());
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
