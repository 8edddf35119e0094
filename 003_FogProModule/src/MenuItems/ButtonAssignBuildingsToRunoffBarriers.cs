/*
 * Button that opens an assignment dialog for FlaecheDO features and, on confirmation, runs
 * BuildingToRunoffBarriersAssigner on the current project. The user's choices to use the selection
 * and to overwrite are passed to the assigner. Exceptions are shown and logged.
 */
using FogProModule.AssignmentTools;
using FogProModule.AssignmentTools.UI.ViewModels;
using FogProModule.Common.UI;
using FogProModule.Project.UI.Views;
using Evdania.IO;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Properties;
using Application = System.Windows.Application;

namespace FogProModule.MenuItems;

/// <summary>
/// Weist selektierten Gebäudeflächen führenden 2D-Flächen als Abflusshindernisse zu
/// </summary>
internal class ButtonAssignBuildingsToRunoffBarriers : Button
{
    /// <inheritdoc />
    protected override async void OnClick()
    {
        try
        {
            // When ActionAllowed returns false, nothing is shown or changed.
            if (!ProjectRepository.Instance.ActionAllowed())
            {
                return;
            }

            var viewModel = new AssignmentViewModel(nameof(FlaecheDO), Resources.GebaeudeflaechenAnAbflusshindernisseZuordnen)
            {
                HelpCommand = new HelpCommand(FogProHelpIds.GebaeudeflaechenZuordnen),
            };

            // Setting the main window as owner keeps the modal dialog above ArcGIS Pro's window.
            new AssignmentView(viewModel) { Owner = Application.Current.MainWindow }.ShowDialog();

            if (!viewModel.DialogResult.GetValueOrDefault())
            {
                return;
            }

            // UseSelection and Overwrite are read only after a confirmed dialog.
            var createTool = new BuildingToRunoffBarriersAssigner(ProjectRepository.Instance.CurrentProject, viewModel.UseSelection, viewModel.Overwrite);
            await createTool.ExecuteAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            Logger.Log.Message(ex);
        }
    }
}
