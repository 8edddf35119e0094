/*
 * Point tool that passes a clicked map coordinate back to an object dialog that started it.
 * Callers set the static SetCoordinatesAction, ObjectDescription and ToolBefore before switching
 * to this tool. A click runs the action between the project's before and after Extran operation
 * calls, and the tool then switches back to ToolBefore.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common.ProgressBars;
using FogProModule.Project;
using FogProModule.Properties;

namespace FogProModule.MenuItems;

internal class MapToolPickCoordinatesFromObjectDialog : MapTool
{
    #region Properties

    /// <summary>
    /// These properties are static, so their values outlive tool instances until they are
    /// overwritten. ToolBefore is the tool ID that SetCurrentToolAsync switches back to.
    /// </summary>
    public static String? ToolBefore { get; set; }
    public static Action<double, double>? SetCoordinatesAction { get; set; }
    public static String? ObjectDescription { get; set; }

    #endregion

    #region Constructors

    public MapToolPickCoordinatesFromObjectDialog()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Point;
        SketchOutputMode = SketchOutputMode.Map;
    }

    #endregion

    protected override Task OnToolActivateAsync(bool active)
    {
        return base.OnToolActivateAsync(active);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        if (geometry is null || geometry.IsEmpty)
        {
            return false;
        }
        
        if (geometry is not MapPoint mapGeometry)
        {
            return false;
        }

        var project = ProjectRepository.Instance.CurrentProject;
        try
        {
            if (ProjectRepository.Instance.ActionAllowed() && SetCoordinatesAction != null)
            {
                // The coordinates change between these two calls. The label passed afterwards is
                // the coordinate-setting resource text, a space, and ObjectDescription. The
                // DummyProgressor reports no progress.
                await project.BeforeExtranOperation();
                SetCoordinatesAction(mapGeometry.X, mapGeometry.Y);
                await project.AfterExtranOperation(Resources.KoordinatenSetzen+" "+ObjectDescription, new DummyProgressor());
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message);
        }

        // The tool switches back even when the action was not allowed or threw. Empty or non-point
        // geometry returns earlier, so in that case the tool stays active.
        bool res = await base.OnSketchCompleteAsync(geometry);
        if (ToolBefore != null)
        {
            FrameworkApplication.SetCurrentToolAsync(ToolBefore);
        }
        return res;
    }
}
