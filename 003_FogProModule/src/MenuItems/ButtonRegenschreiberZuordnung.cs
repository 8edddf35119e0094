/*
 * Button that runs the rain gauge assigner for the current project and awaits it, provided the
 * project repository permits an action. Any exception is shown to the user and written to the log.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.AssignmentTools;
using FogProModule.Project;

namespace FogProModule.MenuItems
{
  internal class ButtonRegenschreiberZuordnung : Button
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

        RaingaugeAssigner raingaugeAssigner = new RaingaugeAssigner(ProjectRepository.Instance.CurrentProject);
        await raingaugeAssigner.ExecuteAsync();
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
