/*
 * Runs OperationMeldungen on the current project without an ActionAllowed check. Any exception
 * from the awaited operation is shown in a message box and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using Evdania.IO;
using System;

namespace FogProModule.MenuItems
{
    internal class ButtonMeldungen : Button
    {
        protected override async void OnClick()
        {
            try
            {
                OperationMeldungen operationModel =
                    new OperationMeldungen(ProjectRepository.Instance.CurrentProject);

                await operationModel.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
