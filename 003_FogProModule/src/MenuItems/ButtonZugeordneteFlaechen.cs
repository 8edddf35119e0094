using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.Visualization2D;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Button zum laden des Layers "Zugeordnete Flächen".
  /// Klick schaltet das Layer um.
  /// </summary>
  internal class ButtonZugeordneteFlaechen : Button
  {
    #region Protected Methods

    protected override async void OnClick()
    {
      try
      {
        // The loader is one shared instance, so each click switches the same layer between loaded
        // and removed.
        await LayerLoaderZugeordneteFlaechen.Instance.ToggleLayer();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        Log.Message(ex);
      }
    }

    #endregion Protected Methods
  }
}
