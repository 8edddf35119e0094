/*
 * Lets the user pick a mapping file and an object type in the bulk-rename dialog, then runs
 * BulkRenameTool on the current project with them. The click ends early if the repository
 * disallows the action or the dialog is not confirmed. Exceptions are shown and logged.
 */
using System;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.BulkRename;
using FogProModule.BulkRename.UI.ViewModels;
using FogProModule.BulkRename.UI.Views;
using FogProModule.Project;
using FogProModule.Properties;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonBulkRename : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                BulkRenameViewModel viewModel = new BulkRenameViewModel();
                new BulkRenameView(viewModel).ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                // Only the file path and the selected type from the dialog reach the tool.
                BulkRenameTool tool = new BulkRenameTool(ProjectRepository.Instance.CurrentProject)
                { 
                    MappingFilePath = viewModel.MappingFilePath,
                    ObjectType = viewModel.SelectedType,
                };

                await tool.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
