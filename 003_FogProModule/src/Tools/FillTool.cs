/*
 * Fills the gaps that polygonal areas leave inside catchment or model-boundary polygons by
 * creating new area entities for them. ExecuteAsync first opens a scratch file geodatabase. It
 * then runs InternalExecute on the queued task, which copies the boundary features (all of them or
 * only the selected ones) and the polygonal areas into scratch, unions the two, and keeps the
 * pieces that no area covers. Those pieces are merged per boundary feature, split into parts,
 * filtered by the minimum area and inserted as FlaecheDO entities between the project's
 * BeforeExtranOperation and AfterExtranOperation calls.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common;
using GeoprocessingMethods = FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.GeometryUtils;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Conversion;
using FogProModule.Project;
using FogProModule.Proxies;
using FogProModule.Tools.UI.ViewModels;
using Evdania.Basestructures;
using Evdania.Extran.Data.DataObjects;
using Evdania.Gis.Base;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Polygon = ArcGIS.Core.Geometry.Polygon;

namespace FogProModule.Tools
{
    class FillTool
    {
        private readonly ExtranSystem _extranSystem;
        private readonly FogProProject _project;
        private readonly FillBoundariesParameters _parameters;
        /// <summary>
        /// Set by InitScratchWorkspace; every scratch export and the union write into this
        /// geodatabase, so it must be opened before any of them runs.
        /// </summary>
        private string _scratchWorkspacePath;
        private Geodatabase _scratchWorkspace;
        /// <summary>
        /// Dataset name of the boundary class: the class name minus its last two characters, so
        /// "GipsEinzugsflaecheDO" opens "GipsEinzugsflaeche".
        /// </summary>
        private readonly string _boundaryFeatureClassName;
        private readonly string _boundaryClassName;
        /// <summary>
        /// Dataset of existing areas; only its polygonal ones take part in the union as covering
        /// geometry.
        /// </summary>
        private const string _areaFeatureClassName = "Flaeche";
        private readonly Geodatabase _geodatabase;

        public FillTool(FogProProject project, FillBoundariesParameters parameters)
        {
            _extranSystem = project.ExtranSystem;
            _project = project;
            _parameters = parameters;
            _geodatabase = project.EsriGeodatabase;
            // Only the two supported area types map to a boundary class; any other value fails
            // here, before any work starts.
            switch (parameters.AreaTypeToFill)
            {
                case EAreaTypeToFill.Einzugsflaeche:
                    _boundaryClassName = "GipsEinzugsflaecheDO";
                    break;
                case EAreaTypeToFill.Modellgrenze:
                    _boundaryClassName = "Modellgrenze2DDO";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _boundaryFeatureClassName = _boundaryClassName[..^2];
        }

        public async Task ExecuteAsync()
        {
            using var mainProgressor = new RootProgressor(Properties.Resources.FlaechenAuffuellen);

            // The scratch geodatabase has to exist before the queued work starts, since every step
            // inside writes its intermediate feature classes there.
            await InitScratchWorkspace();

            // Run yields the lambda's task and the second await waits on it, so ExecuteAsync ends
            // only after InternalExecute has finished.
            await await QueuedTaskProxy.Run(async () =>
            {
                await InternalExecute(mainProgressor);
            }, mainProgressor);
        }

        private async Task InternalExecute(IFogProProgressor p)
        {
            // Six children, one for each GetNextChild call below: boundary export, area export,
            // union, gap collection, insert and AfterExtranOperation.
            const int childCount = 6;
            p.PrepareSimpleTaskSharing(childCount);

            using var completeBoundaryFeatureClass = _geodatabase.OpenDataset<FeatureClass>(_boundaryFeatureClassName);
            using var boundaryFeatureClass = await GetBoundaryFeatureClassAsync(completeBoundaryFeatureClass, p.GetNextChild());

            using var completeAreaFeatureClass = _geodatabase.OpenDataset<FeatureClass>(_areaFeatureClassName);
            // Non-polygonal areas stay out of the union, so the space they sit in still counts as
            // a gap to fill.
            using var areaFeatureClass = await GetFilteredFeatureClassAsync(completeAreaFeatureClass, p.GetNextChild(), "IstPolygonalflaeche = 1");

            var unionFeatureClassName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            // Each union piece carries FID_<input name> fields holding the source ObjectID, or -1
            // where that input does not cover it; GetAreasToFill reads those fields, which is why
            // it receives the names of the two scratch inputs.
            using var unionFeatureClass = await GeoprocessingMethods.AnalysisOverlay.GetUnionAsync(
                boundaryFeatureClass, areaFeatureClass, _scratchWorkspace,
                unionFeatureClassName, p.GetNextChild());

            var areasToFill = GetAreasToFill(unionFeatureClass, boundaryFeatureClass.GetName(), areaFeatureClass.GetName(), p.GetNextChild());

            // Held until the method returns, so it spans both the inserts and
            // AfterExtranOperation.
            using var suspender = new Project.ObjectDialog.FogProCustomActionSuspend();

            // The inserts must come after BeforeExtranOperation and before AfterExtranOperation,
            // which receives the last progress child.
            await _project.BeforeExtranOperation();

            InsertAreas(areasToFill, p.GetNextChild());

            await _project.AfterExtranOperation(Properties.Resources.FlaechenAuffuellen, p.GetNextChild());
        }

        private async Task<FeatureClass> GetFilteredFeatureClassAsync(FeatureClass completeSourceFeatureClass,
            IFogProProgressor p, string whereClause)
        {
            var newName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(
                completeSourceFeatureClass, _scratchWorkspace, newName, whereClause, p);
        }

        /// <summary>
        /// Reads the union pieces no area covers, merges them per boundary ObjectID and returns one
        /// single-part multipolygon per part that reaches MinimumArea. Example: boundary 7 leaves
        /// separate gaps of 40 and 300 with MinimumArea 100; they merge into one two-part polygon,
        /// which is split, and only the 300 part is returned.
        /// </summary>
        private List<MultiPolygon> GetAreasToFill(FeatureClass unionFeatureClass, string boundaryClassName, string areaClassName, IFogProProgressor p)
        {
            var areaClassIdField = $"FID_{areaClassName}";
            var boundaryClassIdField = $"FID_{boundaryClassName}";

            var qf = new QueryFilter
            {
                WhereClause = $"{areaClassIdField} = -1"
            };

            // Two halves: scanning the union cursor, then converting the merged polygons.
            p.PrepareSimpleTaskSharing(2);
            var pUnion = p.GetNextChild();
            pUnion.PrepareOwnTask(unionFeatureClass.GetCount(qf));

            var areasToFill = new Dictionary<long, Polygon>();
            using var cursor = unionFeatureClass.Search(qf, true);
            while (cursor.MoveNext())
            {
                pUnion.Step();

                var feature = (Feature)cursor.Current;
                // Shapes that are not polygons, null included, are skipped.
                if (feature.GetShape() is not Polygon polygon)
                {
                    continue;
                }

                // Pieces with the same boundary ObjectID are merged so that each boundary yields
                // one geometry before splitting.
                var boundaryClassId = Convert.ToInt64(feature[boundaryClassIdField]);

                if (!areasToFill.ContainsKey(boundaryClassId))
                {
                    areasToFill.Add(boundaryClassId, polygon);
                }
                else
                {
                    var newUnion = (Polygon)GeometryEngine.Instance.Union(areasToFill[boundaryClassId], polygon);
                    areasToFill[boundaryClassId] = newUnion;
                }
            }

            var pPolyToMultiPoly = p.GetNextChild();
            pPolyToMultiPoly.PrepareOwnTask(areasToFill.Count);

            var multipolygons = new List<MultiPolygon>();
            var converter = new NetTopoGeometryConverter2();
            foreach (var geom in areasToFill.Values)
            {
                pPolyToMultiPoly.Step();

                var multipoly = converter.GetNetTopoMultiPolygonFromEsriPolygon(geom);

                // A single part is kept whole if large enough; multi-part results are split so
                // that each gap becomes its own area and is measured on its own.
                if (multipoly.Count == 1)
                {
                    if (multipoly.Area >= _parameters.MinimumArea)
                    {
                        multipolygons.Add(multipoly);
                    }
                }
                else
                {
                    foreach (NetTopologySuite.Geometries.Geometry geometry in multipoly)
                    {
                        // Parts that are not polygons are ignored; each kept part is wrapped in
                        // its own one-part multipolygon.
                        if (geometry is not NetTopologySuite.Geometries.Polygon netPolygon)
                        {
                            continue;
                        }

                        if (netPolygon.Area >= _parameters.MinimumArea)
                        {
                            multipolygons.Add(GeometryUtils.CreateMultiPolygon(netPolygon));
                        }
                    }
                }
            }

            return multipolygons;
        }

        /// <summary>
        /// Turns each geometry into one FlaecheDO from CreateEntity, with type and comment taken
        /// from the parameters.
        /// </summary>
        private void InsertAreas(List<MultiPolygon> geometries, IFogProProgressor p)
        {
            p.PrepareOwnTask(geometries.Count);

            foreach (var geometry in geometries)
            {
                p.Step();

                var flaeche = _extranSystem.CreateEntity<FlaecheDO>();
                flaeche.Flaechentyp = _parameters.Flaechentyp;
                flaeche.NewName();
                flaeche.IstPolygonalflaeche = true;
                flaeche.Geometry = geometry;
                // Groesse is stored in hectares, converting the area as square meters: 25,000
                // gives 2.5.
                flaeche.Groesse = UnitConversions.SquareMetersToHectares(geometry.Area);
                flaeche.Kommentar = _parameters.Comment;
            }
        }

        /// <summary>
        /// Selects the boundary features for the union. Without the selection-only option a model
        /// boundary uses the whole dataset as is, while catchments are exported to scratch keeping
        /// only IsEinzugsflaeche = 1 rows; with it, the selected features come from the map, with
        /// that filter added for catchments.
        /// </summary>
        private async Task<FeatureClass> GetBoundaryFeatureClassAsync(FeatureClass completeSourceFeatureClass,
            IFogProProgressor p)
        {
            if (!_parameters.ApplyOnSelectionOnly )
	        {
                if (_parameters.AreaTypeToFill == EAreaTypeToFill.Modellgrenze)
                {
                    return completeSourceFeatureClass;
                }

                var newName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
                return await GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass,
                    _scratchWorkspace, newName, "IsEinzugsflaeche = 1", p);
            }

            string? additionalWhere = null;
            if (_parameters.AreaTypeToFill == EAreaTypeToFill.Einzugsflaeche)
            {
                additionalWhere = "IsEinzugsflaeche = 1";
            }

            var selectedFeatureClassProvider = new SelectedFeatureClassProvider(_project.FogProMap, _boundaryClassName, _scratchWorkspace);
            return await selectedFeatureClassProvider.GetSelectedFeatureClassAsync(completeSourceFeatureClass, p, additionalWhere);
        }

        /// <summary>
        /// Gets the scratch file geodatabase path and opens it on the queued task, where ArcGIS Pro
        /// requires geodatabase access to run.
        /// </summary>
        private async Task InitScratchWorkspace()
        {
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
            await QueuedTask.Run(() =>
            {
                _scratchWorkspace = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
            });
        }
    }
}
