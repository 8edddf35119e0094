/*
 * Button that shows a generalization dialog for aggregating Abflusshindernis2DDO features and then
 * runs AggregateBuildingsTool on the current project with the chosen distance and selection
 * setting. Exceptions are shown and logged.
 */
using FogProModule.Common.UI;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using Evdania.IO;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;

namespace FogProModule.MenuItems;

/// <summary>
/// Aggregiert einzelne Abflusshindernisse zu einem größerem zusammen.
/// </summary>
internal class ButtonAbflusshindAggregieren : Button
{
    /// <inheritdoc/>
    protected override async void OnClick()
    {
        try
        {
            // When ActionAllowed returns false, no dialog is shown.
            if (!ProjectRepository.Instance.ActionAllowed())
            {
                return;
            }

            // Whether the map holds a selection for Abflusshindernis2DDO is passed to the dialog
            // together with the aggregation mode.
            var viewModel = new GeneralizationModel(ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType(nameof(Abflusshindernis2DDO)), EGeneralizationType.AggregateBuildings)
            {
                HelpCommand = new HelpCommand(FogProHelpIds.AbflusshindernisseAggregieren),
            };
            new GeneralizationView(viewModel).ShowDialog();

            // A cancelled or null dialog result ends the click without running the tool.
            if (!viewModel.DialogResult.GetValueOrDefault())
            {
                return;
            }

            // Abstand and NurGewaehlteFeature are read from the view model only after the user
            // confirmed.
            var aggregateBuildings = new AggregateBuildingsTool(ProjectRepository.Instance.CurrentProject, viewModel.Abstand, viewModel.NurGewaehlteFeature);

            await aggregateBuildings.ExecuteAsync();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            Logger.Log.Message(ex);
        }
    }
}
