/*
 * Runs OperationMehrfachzuweisung on the current project when the button is clicked and the
 * repository allows the action. Exceptions from the awaited operation are shown in a message box
 * and logged.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project.ExtranOperations;
using FogProModule.Project;
using Evdania.IO;
using System;

namespace FogProModule.MenuItems
{
    internal class ButtonMehrfachzuweisung : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                OperationMehrfachzuweisung operation =
                    new OperationMehrfachzuweisung(ProjectRepository.Instance.CurrentProject);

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
