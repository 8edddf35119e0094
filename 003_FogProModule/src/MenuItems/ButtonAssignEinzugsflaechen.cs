/*
 * Button that prepares and shows a dialog for assigning GipsEinzugsflaecheDO areas, then runs
 * either a distance-based or a Thiessen-based assignment. Before the dialog opens, the view model
 * gets group names from the project. If GipsEinzugsflaecheDO features are selected in the map, it
 * also gets their IDs, which switch on the selected-only option. GetSelectionForTypeAsync reads
 * that selection inside QueuedTask.Run.
 */
using FogProModule.Tools;
using FogProModule.Tools.UI.ViewModels;
using FogProModule.Tools.UI.Views;
using Evdania.IO;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Project;
using Application = System.Windows.Application;

namespace FogProModule.MenuItems;

/// <summary>
/// Button zum Zuordnen von Gebäuden zu Straßenabläufen
/// </summary>
internal class ButtonAssignEinzugsflaechen : Button
{
    /// <summary>
    /// Aktion beim Druck auf den Button
    /// </summary>
    protected override async void OnClick()
    {
        try
        {
            if (!ProjectRepository.Instance.ActionAllowed())
            {
                return;
            }

            // Defaults are the distance method with a distance of 100, splitting of intersected
            // areas, and no restriction to a selection.
            var viewModel = new AssignEinzugsflaechenViewModel { MethodDistance = true, Distance = 100d };
            // One name is added per GruppeDO in the project's ExtranSystem.
            viewModel.Gruppen = ProjectRepository.Instance.CurrentProject?.ExtranSystem.GetList<GruppeDO>()?.Select(ent => ent.Name).ToList();
            viewModel.GeschnitteneFlaechenTeilen = true;
            viewModel.NurAusgewaehlteEinzugsflaechen = false;
            // The selection is read only when the map reports one for this type, so the QueuedTask
            // call is skipped otherwise.
            if (ProjectRepository.Instance.CurrentProject.FogProMap.SelectionExistsForType(nameof(GipsEinzugsflaecheDO)))
            {
                var selection = await GetSelectionForTypeAsync();
                // An empty result leaves AusgewaehlteEinzugsflaechen unset.
                if (selection.Count > 0)
                {
                    viewModel.AusgewaehlteEinzugsflaechen = selection;
                }
            }

            // A null list compares as false, so with no usable selection the option is both off
            // and disabled.
            viewModel.NurAusgewaehlteEinzugsflaechen = viewModel.AusgewaehlteEinzugsflaechen?.Count > 0;
            viewModel.NurAusgewaehlteEinzugsflaechenEnabled = viewModel.AusgewaehlteEinzugsflaechen?.Count > 0;

            new AssignEinzugsflaechenView(viewModel) { Owner = Application.Current.MainWindow }.ShowDialog();
            // A cancelled dialog or a null result ends here.
            if (viewModel.DialogResult.GetValueOrDefault() != true)
            {
                return;
            }

            // Only the distance-based tool also receives the project; both tools take their
            // settings from the view model.
            if (viewModel.MethodDistance)
            {
                await new AssignCatchmentAreasByDistance(ProjectRepository.Instance.CurrentProject, viewModel).Execute();
            }
            else
            {
                await new AssignCatchmentAreasByThiessen(viewModel).ExecuteAsync();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            Logger.Log.Message(ex);
        }
    }

    /// <summary>
    /// Ermittelt die Selektion für die betroffene Klasse (GipsEinzugsflaechen)
    /// </summary>
    /// <returns>Liste der OIDs der selektierten Features</returns>
    private async Task<List<int>> GetSelectionForTypeAsync()
    {
        // The layer is looked up by the class name, GipsEinzugsflaecheDO.
        var className = typeof(GipsEinzugsflaecheDO).Name;
        var result = new List<int>();
        var mapMember = ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName(className);
        // Selection and cursor access run inside QueuedTask.Run; the list is filled there and
        // returned after the await.
        await QueuedTask.Run(() =>
        {
            // Selection and cursor are disposed when the lambda ends.
            using var selection = mapMember.GetSelection();
            using var rowCursor = selection.Search();
            while (rowCursor.MoveNext())
            {
                // The value stored is the row's Id field, not its object ID.
                var id = Convert.ToInt32(rowCursor.Current["Id"]);
                // Only rows whose IsEinzugsflaeche converts to 1 are kept, so a selection made up
                // only of other rows yields an empty list.
                if (Convert.ToInt16(rowCursor.Current["IsEinzugsflaeche"]) == 1)
                {
                    result.Add(id);
                }
            }
        });

        return result;
    }
}
