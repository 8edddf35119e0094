/*
 * Toolbar button that, when a table view is the active pane, opens a non-modal object dialog for
 * that table's active row in the current project. Any exception is shown to the user in a message
 * box and written to the log.
 */
using FogProModule.Project.ObjectDialog;
using Evdania.IO;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project;

namespace FogProModule.MenuItems;

/// <summary>
/// Button to open the attribute of a feature of a feature class
/// </summary>
internal class AttributeTableObjectDialogButton : Button
{
    /// <inheritdoc />
    protected override async void OnClick()
    {
        try
        {
            // Any other kind of active pane, or no pane at all, makes the click do nothing.
            if (FrameworkApplication.Panes.ActivePane is ITablePane tablePane)
            {
                var mapMember = tablePane.MapMember;
                var oid = tablePane.ActiveObjectID;
                // A null or -1 object ID, or a missing map member, skips the dialog silently.
                if (oid is not null && oid != -1 && mapMember is not null)
                {
                    var nonModalObjectDialog = new OperationNonModalObjectDialog(ProjectRepository.Instance.CurrentProject);
                    await nonModalObjectDialog.ShowObjektdialogForOid(mapMember, oid.Value);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
            Logger.Log.Message(ex);
        }
    }
}
