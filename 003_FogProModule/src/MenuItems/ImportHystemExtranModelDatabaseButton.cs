using System;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;

namespace FogProModule.MenuItems
{
	/// <summary>
	/// Button zum importieren eines Hystem-Extran Modells
	/// </summary>
	internal class ImportHystemExtranModelDatabaseButton : Button
  {
		#region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        // There is no action check or dialog here. The project runs the import itself, and any
        // failure is shown and logged below.
        await ProjectRepository.Instance.CurrentProject.ImportHystemExtranModelDatabase();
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
