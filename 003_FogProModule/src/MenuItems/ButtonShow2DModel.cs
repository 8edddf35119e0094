/*
 * Button that, when the project repository allows an action, creates a new 2D model layer loader
 * on each click and awaits its Load2DModel. Errors go to a message box and to the log.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.Visualization2D;

namespace FogProModule.MenuItems
{
  internal class ButtonShow2DModel : Button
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

        LayerLoader2DModel layerLoader = new LayerLoader2DModel();

        await layerLoader.Load2DModel();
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
