/*
 * Button whose click builds an OperationNonModalObjectDialog for the current project and runs
 * TestObjektdialog. Any exception is caught and its message shown in a message box, so it does not
 * escape the async void handler.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.Properties;
using System;
using static ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace FogProModule.MenuItems
{
    internal class TestObjektdialogButton : Button
    {
        protected override async void OnClick()
        {
            try
            {
                OperationNonModalObjectDialog operation = new (ProjectRepository.Instance.CurrentProject);
                operation.TestObjektdialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
