/*
 * Button that lets the user pick a polygon feature class and a Bodenklassen attribute with its
 * assignments in a modal dialog, then runs Bodenklassen2DVererbenTool on the current project. Once
 * the tool finishes, the numbers of assigned and created Bodenklassen are reported in a message
 * box.
 */
using FogProModule.ImportExport.GIS;
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using FogProModule.Project;
using FogProModule.Properties;

namespace FogProModule.MenuItems;

internal class Button2DBodenklassenVererben : Button
{
    protected override async void OnClick()
    {
        // ActionAllowed is checked before any dialog opens; when it returns false the click ends
        // here.
        if (!ProjectRepository.Instance.ActionAllowed())
        {
            return;
        }

        // The feature class provider offers only polygon classes, because linear and point classes
        // are switched off.
        var viewModel = new Bodenklassen2DVererbenViewModel(ProjectRepository.Instance.CurrentProject,
                                                            new ArcGISProFeatureClassProvider(null) { AllowPolygonal = true, AllowLinear = false, AllowPuntual = false });

        new Bodenklassen2DVererbenView(viewModel).ShowDialog();

        // Cancelling, or leaving the feature class, the attribute or the assignment list empty,
        // ends here without running the tool.
        if (!viewModel.DialogResult.GetValueOrDefault()
            || viewModel.FeatureClass is null
            || string.IsNullOrEmpty(viewModel.SelectedBodenklassenAttribut)
            || viewModel.AttributBodenklassenAssignments is not { Count: > 0 })
        {
            return;
        }

        try
        {
            // The tool is disposed when the try block ends, also when ExecuteAsync throws.
            using var tool = new Bodenklassen2DVererbenTool(ProjectRepository.Instance.CurrentProject,
                                                            viewModel.FeatureClass,
                                                            viewModel.SelectedBodenklassenAttribut,
                                                            viewModel.AttributBodenklassenAssignments);
            await tool.ExecuteAsync();

            // The resource string gets the assigned count as its first format argument and the
            // created count as its second.
            MessageBox.Show(string.Format(Resources.Werkzeug2DBodenklassen_ToolAppliedMessage, tool.NumBodenklassenZugewiesen, tool.NumBodenklassenErzeugt));
        }
        catch (Exception ex)
        {
            // Errors from the tool are shown to the user but not logged here.
            MessageBox.Show(ex.Message);
        }
    }
}
