/*
 * Asks the user to confirm reloading the current project's Extran object model and reloads it on
 * Yes. The question gains an extra warning line when the ArcGIS Pro project has unsaved edits.
 */
using System.Windows;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

using Evdania.IO.Logger;

using FogProModule.Project;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
  internal class ButtonReloadExtranSystem : Button
  {
    #region Overrides

    /// <summary>
    /// Called when the button is clicked
    /// </summary>
    protected override async void OnClick()
    {
      try
      {
        string message = Resources.ObjektmodellWirdNeuGeladen;
        // Only unsaved edits add the hint, so a project without edits gets a shorter prompt.
        if (ProjectRepository.Instance.CurrentProject.ArcGISProProject.HasEdits)
        {
          message += Environment.NewLine + Resources.InfoObjektmodellNeuLadenAenderungenSpeichern;
        }

        message += Environment.NewLine;
        message += Resources.FrageAktionDurchführen;

        // Any answer other than Yes, including closing the box, leaves the model untouched.
        if (MessageBox.Show(message, Resources.Frage, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
          return;

        await ProjectRepository.Instance.CurrentProject.ReloadExtranSystem();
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
