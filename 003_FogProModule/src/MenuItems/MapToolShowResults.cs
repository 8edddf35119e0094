/*
 * Map tool that shows control section results for a dragged rectangle, using a
 * ControlSectionResultVisualizer for the current project. Unlike the selection tools it stores no
 * mouse-up point. A click without a drag therefore yields an empty geometry, and nothing is shown.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using Evdania.IO.Logger;
using FogProModule.ObjectDialog.Views;
using FogProModule.Project;
using FogProModule.Visualization2D;

namespace FogProModule.MenuItems;

internal class MapToolShowResults : MapTool
{
    #region Constructors

    public MapToolShowResults()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Rectangle;
        SketchOutputMode = SketchOutputMode.Map;
        CompleteSketchOnMouseUp = true;
    }

    #endregion

    #region Methods

    protected override Task OnToolActivateAsync(bool active)
    {
        // Set again on every activation, so it holds even if it was changed while the tool was
        // inactive.
        CompleteSketchOnMouseUp = true;
        return base.OnToolActivateAsync(active);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        
        // Empty geometry from a plain click is skipped, but the base handler is still called.
        if (!geometry.IsEmpty)
        {
            try
            {
               ControlSectionResultVisualizer visualizer = new(ProjectRepository.Instance.CurrentProject);
               await visualizer.ShowControlSectionResults(geometry);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
                Log.Message(exception);
            }
        }

        return await base.OnSketchCompleteAsync(geometry);
    }

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs args)
    {
        if (args.ChangedButton == System.Windows.Input.MouseButton.Left)
        {
            // Only left-button releases are marked handled; other buttons keep their default map
            // behaviour.
            args.Handled = true;
        }
    }
    #endregion
}
