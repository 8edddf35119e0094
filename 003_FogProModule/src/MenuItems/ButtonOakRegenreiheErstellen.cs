/*
 * Ribbon button that runs the GALMEVIK tool for the oak rain series on the current project, but
 * only when the project repository allows an action. Any exception is shown in a message box and
 * written to the log.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.GALMEVIKTools;
using FogProModule.Project;

namespace FogProModule.MenuItems
{
  internal class ButtonOakRegenreiheErstellen : Button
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

        GalmevikGenerateOakRainseriesTool galmevikTool = new GalmevikGenerateOakRainseriesTool(ProjectRepository.Instance.CurrentProject);
        await galmevikTool.ExecuteAsync();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        // The handler name is logged first so the exception entry that follows can be traced to
        // this button.
        Log.Message(GetType().Name + ".OnClick");
        Log.Message(ex);
      }
    }

    #endregion Overrides
  }
}
