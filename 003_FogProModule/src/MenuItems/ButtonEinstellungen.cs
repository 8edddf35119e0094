/*
 * Builds OperationEinstellungen for the current project, passing EinstellungsPage.Emails as its
 * page argument, and awaits it when the button is clicked. It does not call ActionAllowed first.
 * Any exception is shown in a message box and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using System;
using Evdania.Gis.Base;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using FogProModule.Project;
using FogProModule.Laengsschnitt;
using FogProModule.Tools;
using FogProModule.BulkRename;
using Evdania.IO;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.BulkRename.UI.Views;
using FogProModule.BulkRename.UI.ViewModels;
using Evdania.HE_Editor.Core.Windows.Views;
using Evdania.HE_Editor.Core.Windows.ViewModels;
using Evdania.HE_Editor.Core;
using FogProModule.Properties;
using FogProModule.Project.ExtranOperations;


namespace FogProModule.MenuItems
{
    internal class ButtonEinstellungen : Button
    {
        protected override async void OnClick()
        {
            try
            {
                OperationEinstellungen operation =
                    new OperationEinstellungen(ProjectRepository.Instance.CurrentProject, EinstellungenViewModel.EinstellungsPage.Emails);

                // Awaited so that failures of the operation reach the catch block.
                await operation.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
