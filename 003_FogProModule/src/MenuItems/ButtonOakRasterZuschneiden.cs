/*
 * Runs GalmevikClipOakRasterTool on the current project as soon as the button is clicked and the
 * repository allows the action, with no dialog in between. Failures are shown in a message box.
 * The log records the class name with .OnClick before the exception.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.GALMEVIKTools;
using FogProModule.Project;
using Evdania.IO;
using System;

namespace FogProModule.MenuItems
{
    internal class ButtonOakRasterZuschneiden : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                GalmevikClipOakRasterTool tool = new GalmevikClipOakRasterTool(ProjectRepository.Instance.CurrentProject);

                await tool.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(GetType().Name + ".OnClick");
                Logger.Log.Message(ex);
            }
        }
    }
}
