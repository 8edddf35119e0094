/*
 * Selects area features within a boundary. A dialog collects whether only unconnected areas count
 * and which kinds to include: buildings, roads, green areas and water bodies. An area selector
 * then runs on the current project's geodatabase and map.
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
  internal class ButtonSelectAreas : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        SelectAreasWithinBoundaryViewModel selectAreasWithinBoundaryViewModel = new SelectAreasWithinBoundaryViewModel();
        SelectAreasWithinBoundaryView view = new SelectAreasWithinBoundaryView(selectAreasWithinBoundaryViewModel);
        view.ShowDialog();

        // Nothing is selected when the dialog closed with false or null.
        if (selectAreasWithinBoundaryViewModel.DialogResult != true)
          return;

        // The flags go to SelectAreaParameters in this order: the unconnected-only flag first,
        // then buildings, roads, green areas and water bodies.
        SelectAreaParameters parameters = new SelectAreaParameters(selectAreasWithinBoundaryViewModel.OnlyAssingAreasThatAreNotConnected,
          selectAreasWithinBoundaryViewModel.AssingBuildings,
          selectAreasWithinBoundaryViewModel.AssingRoads,
          selectAreasWithinBoundaryViewModel.AssingGreenAreas,
          selectAreasWithinBoundaryViewModel.AssingWaterBodies);

        AreaSelector selector = new AreaSelector(ProjectRepository.Instance.CurrentProject.EsriGeodatabase,
          ProjectRepository.Instance.CurrentProject.FogProMap,
          parameters);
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
