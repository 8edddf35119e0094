using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;

using Evdania.Gui.Controls;
using Evdania.HE_Editor.Core;
using Evdania.IO.Logger;

using FogProModule.Project;

namespace FogProModule.MenuItems
{
  /// <summary>
  /// Button zum Aktivieren der Suche in der Netzansicht
  /// </summary>
  internal class ButtonSuche : Button
  {
    #region Protected Methods

    protected override void OnClick()
    {
      try
      {
        if (ProjectRepository.Instance.ActionAllowed() == false)
          return;

        // This handler is synchronous. The form goes through the editor's window list instead of
        // being shown here directly.
        FrmInNetzansichtSuchen suche = new FrmInNetzansichtSuchen(ProjectRepository.Instance.CurrentProject.FogProMap);
        // The forwarder is not kept in a variable. Its thread-wide event subscription keeps it
        // alive until the form closes.
        _ = new PerDialogEnterForwarder(suche); //Sonst wirkt der ENTER-Drücken Effekt auch auf das Programmfenster mit der Mapview
        EditorManager.Manager.fensterListe.ShowFensterlistenDialog(suche);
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
