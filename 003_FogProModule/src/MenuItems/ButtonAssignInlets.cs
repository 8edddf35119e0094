/*
 * Opens the assignment dialog for StrassenablaufDO objects and, once it is confirmed, runs
 * InletAssigner on the current project with the dialog's selection and overwrite choices.
 */
using ArcGIS.Desktop.Framework.Contracts;
using System;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.AssignmentTools;
using FogProModule.AssignmentTools.UI.ViewModels;
using FogProModule.Common.UI;
using FogProModule.Project;
using FogProModule.Project.UI.Views;
using FogProModule.Properties;
using Evdania.IO;

namespace FogProModule.MenuItems
{
    internal class ButtonAssignInlets : Button
    {
        protected override async void OnClick()
        {
            try
            {
                if (!ProjectRepository.Instance.ActionAllowed())
                {
                    return;
                }

                // The class name string and title tell the generic assignment dialog what it works
                // on. Its help command points at the StraßenablaeufeZuordnen help topic.
                AssignmentViewModel viewModel = new AssignmentViewModel("StrassenablaufDO", Resources.StrassenablaeufeZuordnen)
                {
                    HelpCommand = new HelpCommand(FogProHelpIds.StraßenablaeufeZuordnen)
                };
                new AssignmentView(viewModel)
                {
                    // Setting the main window as owner keeps the modal dialog above the ArcGIS Pro
                    // main window.
                    Owner = System.Windows.Application.Current.MainWindow
                }.ShowDialog();

                if (viewModel.DialogResult != true)
                {
                    return;
                }

                InletAssigner assigner = new InletAssigner(ProjectRepository.Instance.CurrentProject, viewModel.UseSelection, viewModel.Overwrite);

                await assigner.ExecuteAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Logger.Log.Message(ex);
            }
        }
    }
}
