/*
 * Map tool that lets the user click one map point and creates a manhole entity there through
 * AddManholeOperation in the current project. On success it opens the non-modal object dialog for
 * the new entity. If any step fails, the tool shows a message and returns false, so the base
 * sketch-completion handler is reached only after a successful creation.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.DrawingTools;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using Evdania.Business.Framework;
using Evdania.IO.Logger;
using System;
using System.Threading.Tasks;
using FogProModule.Properties;

namespace FogProModule.MenuItems;

internal class MapToolDrawNewManhole : MapTool
{
    #region Constructor

    public MapToolDrawNewManhole()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Point;
        SketchOutputMode = SketchOutputMode.Map;
    }

    #endregion

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        // When the repository forbids actions, the tool returns false without showing a message of
        // its own.
        if (!ProjectRepository.Instance.ActionAllowed())
        {
            return false;
        }

        if ((geometry == null) || geometry.IsEmpty)
        {
            Log.Message("Geometry is empty");
            MessageBox.Show(Resources.SchachtAnlegenFehlgeschlagen);
            return false;
        }

        // entity stays null if the operation throws or yields no entity. Both cases end in the
        // same failure message below, so after an exception the user sees the exception text first
        // and then that message.
        BusinessEntity entity = null;
        try
        {
            AddManholeOperation operation = new AddManholeOperation(ProjectRepository.Instance.CurrentProject, geometry);
            await operation.Execute();
            entity = operation.Entity;
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
            Log.Message(e);
        }

        if (entity == null)
        {
            MessageBox.Show(Resources.SchachtAnlegenFehlgeschlagen);
            return false;
        }

        OperationNonModalObjectDialog.ShowObjectDialog(entity);
        return await base.OnSketchCompleteAsync(geometry);
    }
}
