/*
 * Button that regenerates all assignment lines of the current project through its assignment lines
 * generator, without an ActionAllowed check first. Any exception is shown to the user and logged.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using Evdania.IO.Logger;

using FogProModule.DrawingTools;
using FogProModule.Project;

namespace FogProModule.MenuItems
{
  internal class ButtonUpdateAssignmentLines : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        await ProjectRepository.Instance.CurrentProject.AssignmentLinesGenerator.GenerateAllAsync();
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
