/*
 * Splits area features along a boundary. The current map selections of Modellgrenze2DDO and
 * GipsEinzugsflaecheDO preset a dialog. The dialog returns whether to split with the model
 * boundary, whether to use the selection, a minimal area and the area kinds, and the splitter then
 * runs on the current project with those values.
 */
using System.Diagnostics;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.SelectionTools;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;

namespace FogProModule.MenuItems
{
  internal class ButtonSplitAreasAlongBoundary : Button
  {
    /// <summary>
    /// Defaults to true and is handed to the dialog's view model as its third argument; it is
    /// protected so a derived button can change it.
    /// </summary>
    protected bool UseModellgrenze { get; set; } = true;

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

        // Here a false value only writes a debug trace; its effect on the dialog lies in the view
        // model.
        if (UseModellgrenze == false)
        {
          Debug.WriteLine("UseModellgrenze==false");
        }

        // Es soll eine Modellgrenze2D verwendet werden, Flächendaten sind ausgewählt?
        bool selectionExistsModellgrenze = ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType("Modellgrenze2DDO");
        bool selectionExistsEinzugsflaeche = ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType("GipsEinzugsflaecheDO");
        SplitAreasAlongBoundaryViewModel viewModel = new SplitAreasAlongBoundaryViewModel(selectionExistsModellgrenze, selectionExistsEinzugsflaeche, UseModellgrenze);
        // The dialog is owned by the ArcGIS Pro main window so it stays above it while modal.
        SplitAreasAlongBoundaryView view = new SplitAreasAlongBoundaryView(viewModel) { Owner = System.Windows.Application.Current.MainWindow };
        view.ShowDialog();

        if (viewModel.DialogResult != true)
          return;

        // The first flag, which is the unconnected-only choice in the area selection dialog, is
        // fixed to false here. Only the four kind flags come from this dialog.
        SelectAreaParameters selectAreaParameters =new SelectAreaParameters(false, 
          viewModel.AssingBuildings, viewModel.AssingRoads, viewModel.AssingGreenAreas, viewModel.AssingWaterBodies);

        AreasAlongBoundarySplitter areasAlongBoundarySplitter = new AreasAlongBoundarySplitter(ProjectRepository.Instance.CurrentProject, viewModel.SplitWithModellgrenze, 
          viewModel.UseSelection, viewModel.MinimalArea, selectAreaParameters);
        await areasAlongBoundarySplitter.ExecuteAsync();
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
