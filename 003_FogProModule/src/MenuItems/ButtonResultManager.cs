/*
 * Button that opens the shared result manager through its static Manager instance, once the
 * project repository allows an action. Failures are shown to the user and logged.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.ResultManager;

namespace FogProModule.MenuItems
{
  internal class ButtonResultManager : Button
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

        // Awaited so that exceptions thrown while showing the manager reach the catch block below.
        await ResultManager.ResultManager.Manager.Show();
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
