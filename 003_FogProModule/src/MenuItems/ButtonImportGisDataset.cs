/*
 * Runs OperationImportGisDataset on the current project when clicked, without calling
 * ActionAllowed first. Exceptions from the awaited operation are shown in a message box and
 * logged.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonImportGisDataset : Button
    {
        protected override async void OnClick()
        {
            try
            {
                OperationImportGisDataset operationGis =
                    new OperationImportGisDataset(ProjectRepository.Instance.CurrentProject);

                await operationGis.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
