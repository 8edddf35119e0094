/*
 * Map tool that turns a sketched single-part polyline into a series of conduits. On activation it
 * records the node layers whose snap hits count as existing nodes. On sketch completion it checks
 * the line and maps snap results to existing KnotenDO nodes by snap index. It then gathers the
 * terrain raster objects and shows a modal dialog built from the line length and its end points.
 * SeriesOfConduitsOperation runs only if the dialog is confirmed, and it receives the vertices,
 * the snapped nodes and the dialog settings. Subclasses can switch to culvert mode and adjust the
 * view model before the dialog appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using Evdania.IO.Logger;
using FogProModule.Common;
using FogProModule.DrawingTools;
using FogProModule.DrawingTools.UI.ViewModels;
using FogProModule.DrawingTools.UI.Views;
using FogProModule.Project;
using FogProModule.Properties;

namespace FogProModule.MenuItems;

internal class MapToolDrawSeriesOfConduits : MapTool
{
    #region Fields

    /// <summary>
    /// Layers whose snapped features are resolved to existing nodes. The set is rebuilt on each
    /// activation, so it follows the current project, and a layer returned twice is held only once.
    /// </summary>
    private readonly HashSet<FeatureLayer> _snapLayers = new HashSet<FeatureLayer>();

    #endregion

    #region Properties

    /// <summary>
    /// Passed into the view model. It is false here, and subclasses override it to draw culverts.
    /// </summary>
    protected virtual bool IsCulvertTool => false;

    #endregion

    #region Constructors

    public MapToolDrawSeriesOfConduits()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Line;
        SketchOutputMode = SketchOutputMode.Map;
        // Snapping has to be on, because SnappingResults is what GetSnapNodesAsync reads to find
        // existing nodes.
        UseSnapping = true;
    }

    #endregion

    protected override Task OnToolActivateAsync(bool hasMapViewChanged)
    {
        var project = ProjectRepository.Instance.CurrentProject;
        _snapLayers.Clear();
        // Only snaps onto these four node layers of the current project become existing nodes.
        // Snaps onto any other layer are ignored.
        _snapLayers.Add(project.FogProMap.GetFeatureLayerByClassName(nameof(SchachtDO)));
        _snapLayers.Add(project.FogProMap.GetFeatureLayerByClassName(nameof(AuslassDO)));
        _snapLayers.Add(project.FogProMap.GetFeatureLayerByClassName(nameof(SpeicherschachtDO)));
        _snapLayers.Add(project.FogProMap.GetFeatureLayerByClassName(nameof(VersickerungselementDO)));
        return base.OnToolActivateAsync(hasMapViewChanged);
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        if (!ProjectRepository.Instance.ActionAllowed())
        {
            return false;
        }

        // A result that is not a polyline, or is empty, gets the same at-least-two-points message
        // as a line that is too short.
        if (geometry is not Polyline polyline || polyline.IsEmpty)
        {
            MessageBox.Show(Resources.PolylinieMussMindestensZweiPunkteEnthalten);
            return false;
        }

        if (polyline.PartCount > 1)
        {
            MessageBox.Show(Resources.PolylinieDarfNurEinenTeilEnthalten);
            return false;
        }

        // With a single part, Points holds the vertices in drawing order. The first and last
        // vertex are passed to the dialog as the series end points.
        ReadOnlyPointCollection points = polyline.Points;
        if (points.Count < 2)
        {
            MessageBox.Show(Resources.PolylinieMussMindestensZweiPunkteEnthalten);
            return false;
        }

        // Keys are indices into SnappingResults, which holds one entry per sketch vertex, so key i
        // refers to points[i].
        Dictionary<int, KnotenDO> snapNodes = await GetSnapNodesAsync(SnappingResults);
        var geländemodellRasterDos = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetList<GelaendemodellRasterDO>();

        SeriesOfConduitsViewModel viewModel = new SeriesOfConduitsViewModel(polyline.Length,IsCulvertTool, geländemodellRasterDos, points.First(), points.Last());
        // Subclass hook. It runs before the dialog opens, so any changes it makes are visible in
        // the dialog.
        AdaptViewModel(viewModel);
        
        new SeriesOfConduitsView(viewModel).ShowDialog();
        
        // Cancelling or closing the dialog (DialogResult false or null) leaves the project
        // unchanged.
        if (viewModel.DialogResult != true)
        {
            return false;
        }

        try
        {
            SeriesOfConduitsOperation operation =
                new SeriesOfConduitsOperation(ProjectRepository.Instance.CurrentProject, points, snapNodes, viewModel);
            await operation.Execute();
        }
        catch (Exception e)
        {
            // Errors are shown and logged, and the base handler is still called afterwards, just
            // as after success.
            MessageBox.Show(e.Message);
            Log.Message(e);
        }

        return await base.OnSketchCompleteAsync(geometry);
    }

    protected virtual void AdaptViewModel(SeriesOfConduitsViewModel viewModel)
    {
        
    }

    /// <summary>
    /// Returns a dictionary of all snapped nodes, with the index of the snap result as key.
    /// </summary>
    private async Task<Dictionary<int, KnotenDO>> GetSnapNodesAsync(IReadOnlyList<SnapResult> snapResults)
    {
        Dictionary<int, KnotenDO> result = new Dictionary<int, KnotenDO>();
        await QueuedTask.Run(() =>
        {
            for (int i = 0; i < snapResults.Count; i++)
            {
                SnapResult snapResult = snapResults[i];
                // Results on layers that are not feature layers, or not in _snapLayers, are
                // skipped. The dictionary can therefore have gaps, for example only keys 0 and 3
                // for a four-vertex line whose inner vertices snapped to nothing.
                if (snapResult.Layer is FeatureLayer featureLayer)
                {
                    if (_snapLayers.Contains(featureLayer))
                    {
                        long objectId = snapResult.ObjectID;
                        // Looks up the snapped feature by its ObjectID in the origin feature
                        // class, then uses its Id field to find the node in the model. This runs
                        // inside QueuedTask.Run, as the Core data API requires.
                        using var featureClass = featureLayer.GetOriginFeatureClass();
                        QueryFilter queryFilter = new() { ObjectIDs = new List<long> { objectId } };
                        using var cursor = featureClass.Search(queryFilter, true);
                        if (cursor.MoveNext())
                        {
                            int id = Convert.ToInt32(cursor.Current["Id"]);
                            var node = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetById<KnotenDO>(id);
                            // A feature whose Id has no matching KnotenDO is treated as if nothing
                            // was snapped at that vertex.
                            if (node != null)
                            {
                                result[i] = node;
                            }
                        }
                    }
                }
            }
        });
        return result;
    }
}
