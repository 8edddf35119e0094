/*
 * Selection tool that opens the non-modal object dialog for whatever the sketched rectangle or
 * clicked point hits in the current project.
 */
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;

namespace FogProModule.MenuItems;

internal class MapToolObjektdialog : MapToolSelectionBase
{
    protected override async Task ProcessGeometryAsync(Geometry? geometry)
    {
        var objectDialog = new OperationNonModalObjectDialog(ProjectRepository.Instance.CurrentProject);
        await objectDialog.ShowObjektdialogForGeometry(geometry);
    }
}
