/*
 * Lets the user pick an ArcGIS Pro project and opens it only if a FogProSettings.xml file lies in
 * the same folder. Other projects are turned away with a message.
 */
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Properties;

using Project = ArcGIS.Desktop.Core.Project;

namespace FogProModule.MenuItems
{
  internal class ButtonOpenProject : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      OpenItemDialog openItemDialog = new()
      {
        Title = $@"{Resources.FogProProjektOeffnen}",
        MultiSelect = false,
        BrowseFilter = BrowseProjectFilter.GetFilter(ItemFilters.Projects),
      };

      bool? result = openItemDialog.ShowDialog();
      // A null dialog result or an empty selection ends the click without opening anything.
      if (result == null || openItemDialog.Items.Count() == 0)
      {
        return;
      }

      // Nur das erste Item in der Liste wird durchsucht
      Item item = openItemDialog.Items.First();
      string path = item.Path;

      FileInfo fileInfo = new FileInfo(path);
      string directory = fileInfo.Directory.FullName;
      // The marker file is sought directly in the folder that holds the chosen project file.
      if (!File.Exists(Path.Combine(directory, "FogProSettings.xml")))
      {
        MessageBox.Show(Resources.EsHandeltSichUmKeinFogProProjekt);
        return;
      }

      try
      {
        await ArcGIS.Desktop.Core.Project.OpenAsync(path);
      }
      catch (Exception ex)
      {
        // The project folder is used as the message box caption, so the user sees which project
        // failed to open.
        MessageBox.Show(ex.Message, directory);
        Log.Message(ex);
      }
    }

    #endregion Overrides
  }
}
