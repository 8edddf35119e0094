/*
 * Base for rectangle-sketch selection tools. A drag yields a rectangle and a plain click yields
 * the map point captured on mouse up. Either geometry goes to ProcessGeometryAsync when the
 * project allows actions. Exceptions from subclasses are shown and logged here, and the base
 * completion handler runs in every case.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using FogProModule.Project;
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Evdania.IO.Logger;

namespace FogProModule.MenuItems;

internal abstract class MapToolSelectionBase : MapTool
{
    #region Fields

    /// <summary>
    /// Set by HandleMouseUpAsync and cleared after every sketch completion, so an old click is
    /// never reused.
    /// </summary>
    private MapPoint _mouseUpPoint;

    #endregion

    #region Constructors

    protected MapToolSelectionBase()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Rectangle;
        SketchOutputMode = SketchOutputMode.Map;
        // The sketch completes on release, so a click without a drag still reaches
        // OnSketchCompleteAsync, with an empty geometry.
        CompleteSketchOnMouseUp = true;
    }

    #endregion

    #region Methods

    protected override Task OnToolActivateAsync(bool hasMapViewChanged)
    {
        CompleteSketchOnMouseUp = true;
        return base.OnToolActivateAsync(hasMapViewChanged);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        // An empty sketch means a click, so the stored point replaces it. If no point was stored,
        // the empty geometry is passed on unchanged.
        if (geometry.IsEmpty && (_mouseUpPoint != null))
        {
            geometry = _mouseUpPoint; 
        }
        
        try
        {
            if (ProjectRepository.Instance.ActionAllowed())
            {
                await ProcessGeometryAsync(geometry);
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(exception.Message);
            Log.Message(exception);
        }

        _mouseUpPoint = null;
        return await base.OnSketchCompleteAsync(geometry);
    }

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs args)
    {
        if (args.ChangedButton == MouseButton.Left)
        {
            // Only left-button releases are marked handled, which routes just those to
            // HandleMouseUpAsync.
            args.Handled = true;
        }
    }

    protected override async Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e)
    {
        // apparently, during a mouse up event while not sketching new geometry, the current mouse position is
        // not passed in OnSketchCompleteAsync, so we have to store the position separately and use that
        await QueuedTask.Run(() =>
        {
            // ClientToMap has to run inside QueuedTask.Run, which is why the point is captured
            // there.
            _mouseUpPoint = MapView.Active.ClientToMap(e.ClientPoint);
        });
    }

    #endregion

    /// <summary>
    /// Receives the rectangle sketch, a single MapPoint from a click, or an empty geometry when no
    /// click point was stored.
    /// </summary>
    protected abstract Task ProcessGeometryAsync(Geometry geometry);
}
