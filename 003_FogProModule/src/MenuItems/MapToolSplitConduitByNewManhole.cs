/*
 * Provides a snapping point-sketch tool that splits a conduit of the "RohrDO" layer at the clicked
 * position. On activation the tool caches that layer from the current project's map. When the
 * sketch completes, the snap results are filtered to that layer. Their rows are read on the ArcGIS
 * worker thread to get each feature's "Id", which is resolved to a RohrDO in the ExtranSystem.
 * Exactly one conduit must be found, and the point must lie more than 1 unit from both end
 * manholes. Only then does SplitConduitOperation run, and the entity it produces opens in the
 * non-modal object dialog.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Evdania.Extran.Data.DataObjects;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using FogProModule.Project;
using FogProModule.Project.ObjectDialog;
using FogProModule.DrawingTools;
using System.Linq;
using FogProModule.Common;
using FogProModule.Properties;

namespace FogProModule.MenuItems
{
    internal class MapToolSplitConduitByNewManhole : MapTool
    {
        /// <summary>
        /// Resolved on each activation, so snap results are matched by reference against the layer
        /// of the project current at that moment.
        /// </summary>
        private FeatureLayer _snapLayer;

        public MapToolSplitConduitByNewManhole()
        {
            // A point sketch in map coordinates with snapping enabled is what fills
            // SnappingResults, which the sketch-complete handler depends on.
            IsSketchTool = true;
            SketchType = SketchGeometryType.Point;
            SketchOutputMode = SketchOutputMode.Map;
            UseSnapping = true;
        }

        protected override Task OnToolActivateAsync(bool hasMapViewChanged)
        {
            var project = ProjectRepository.Instance.CurrentProject;
            _snapLayer = project.FogProMap.GetFeatureLayerByClassName("RohrDO");
            return base.OnToolActivateAsync(hasMapViewChanged);
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // No conduit under the snap returns false without a message, so clicking empty space
            // is ignored.
            var snapConduits = await GetSnapConduitsAsync(SnappingResults);
            if (!snapConduits.Any())
            {
                return false;
            }
            // Several conduits under the same snap are rejected with a message instead of picking
            // one.
            if (snapConduits.Count > 1)
            {
                MessageBox.Show(Resources.HaltungNichtEindeutig);
                return false;
            }

            var rohr = snapConduits.First();
            // The cast yields null for any geometry other than a point.
            var splitPoint = geometry as MapPoint;
            if (splitPoint is null || splitPoint.IsEmpty)
            {
                return false;
            }
            if (!ValidateSplitPoint(rohr, splitPoint))
            {
                MessageBox.Show(Resources.SchachtPositionZumTeilenNichtGueltig);
                return false;
            }

            BusinessEntity entity = null;
            var operation = new SplitConduitOperation(ProjectRepository.Instance.CurrentProject, rohr, splitPoint);
            await operation.Execute();
            // A null entity means the operation produced nothing to show, and the dialog is
            // skipped.
            entity = operation.Entity;

            if (entity is not null)
            {
                OperationNonModalObjectDialog.ShowObjectDialog(entity);
            }
            return await base.OnSketchCompleteAsync(geometry);
        }

        /// <summary>
        /// Returns false if either end manhole is missing or lacks an X or Y coordinate. Otherwise
        /// both distances must be strictly greater than 1, so a point at a distance of exactly 1
        /// from either manhole is rejected.
        /// </summary>
        private bool ValidateSplitPoint(RohrDO rohr, MapPoint splitPoint)
        {
            var schachtOben = rohr.SchachtObenRef;
            if (schachtOben is null || !schachtOben.XKoordinate.HasValue || !rohr.SchachtObenRef.YKoordinate.HasValue)
            {
                return false;
            }
            var schachtUnten = rohr.SchachtUntenRef;
            if (schachtUnten is null || !schachtUnten.XKoordinate.HasValue || !rohr.SchachtUntenRef.YKoordinate.HasValue)
            {
                return false;
            }

            var distanceToSchachtOben = SplitConduitOperation.GetDistance(
                rohr.SchachtObenRef.XKoordinate.Value, rohr.SchachtObenRef.YKoordinate.Value,
                splitPoint.X, splitPoint.Y);
            var distanceToSchachtUnten = SplitConduitOperation.GetDistance(
                rohr.SchachtUntenRef.XKoordinate.Value, rohr.SchachtUntenRef.YKoordinate.Value,
                splitPoint.X, splitPoint.Y);
            return distanceToSchachtOben > 1 && distanceToSchachtUnten > 1;
        }

        private async Task<List<RohrDO>> GetSnapConduitsAsync(IReadOnlyList<SnapResult> snapResults)
        {
            var result = new List<RohrDO>();
            // Reading the feature class and its cursor has to happen inside QueuedTask.Run, ArcGIS
            // Pro's worker thread for data access.
            await QueuedTask.Run(() =>
            {
                // Every matching snap result adds an entry, so the list has one item per snap
                // result, not per distinct conduit.
                for (int i = 0; i < snapResults.Count; i++)
                {
                    var snapResult = snapResults[i];
                    // The layer is compared by reference with the one cached at activation, so
                    // snaps on other layers, including other layers for the same data, are
                    // skipped.
                    if (snapResult.Layer is not FeatureLayer featureLayer || !ReferenceEquals(_snapLayer, featureLayer))
                        continue;

                    long objectId = snapResult.ObjectID;

                    using var featureClass = featureLayer.GetOriginFeatureClass();
                    QueryFilter filter = new() { ObjectIDs = [objectId] };
                    // The feature's "Id" field holds the ExtranSystem key used for the lookup
                    // below.
                    using var rowCursor = featureClass.Search(filter, true);
                    if (rowCursor.MoveNext())
                    {
                        var hystemExtranId = Convert.ToInt32(rowCursor.Current["Id"]);
                        var conduit = ProjectRepository.Instance.CurrentProject.ExtranSystem.GetById<RohrDO>(hystemExtranId);

                        // QReglerDO and HReglerDO objects are skipped, so this tool never splits
                        // them.
                        if (conduit is QReglerDO or HReglerDO)
                            continue;

                        if (conduit is not null)
                        {
                            result.Add(conduit);
                        }
                    }
                }
            });

            return result;
        }
    }
}
