/*
 * Selection tool that extends a route selection step by step, using a RouteSelector that exists
 * only while the tool is active.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using FogProModule;
using FogProModule.Project;
using FogProModule.SelectionTools;

namespace FogProModule.MenuItems;

internal class MapToolRouteSelection : MapToolSelectionBase
{
    private RouteSelector? _routeSelector;

    protected override async Task ProcessGeometryAsync(Geometry? geometry)
    {
        if (_routeSelector == null)
        {
            return;
        }

        // Without a last selected node the route starts over, and an existing selection that fails
        // validation is cleared as well.
        if (_routeSelector.LastSelectedNode == null)
        {
            await _routeSelector.ClearSelection();
        }

        bool valid = await _routeSelector.VadiateSelection();
        if (!valid)
        {
            await _routeSelector.ClearSelection();
        }

        int result = 0;
        int stepCount = 0;
        int previousStepType = (int)StepType.None;

        // Repeats steps with the same geometry, passing in the previous step type each time. The
        // loop stops when a step returns None, or returns the negative of the previous step type,
        // because the two then sum to zero.
        while ((result = await _routeSelector.PerformStepAsync(geometry, previousStepType)) != (int)StepType.None)
        {
            stepCount++;
            if (result + previousStepType == 0)
            {
                break;
            }
            previousStepType = result;
        }
    }

    protected override Task OnToolActivateAsync(bool hasMapViewChanged)
    {
        _routeSelector = new RouteSelector(ProjectRepository.Instance.CurrentProject);
        return base.OnToolActivateAsync(hasMapViewChanged);
    }

    protected override Task OnToolDeactivateAsync(bool active)
    {
        // Dropping the selector on deactivation makes ProcessGeometryAsync do nothing until the
        // next activation creates a new one.
        _routeSelector = null;
        return base.OnToolDeactivateAsync(active);
    }
}
