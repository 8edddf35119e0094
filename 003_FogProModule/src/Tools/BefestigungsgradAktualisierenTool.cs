/*
 * Computes a paved-area percentage (Befestigungsgrad) for catchment areas and writes it into the
 * Extran data objects. ExecuteInnerAsync copies the catchment polygons into a scratch file
 * geodatabase, either all of them or only the selected ones. It overlays them with the polygonal
 * single areas through GetIntersectionAsync and sums, per catchment, the area of pieces whose
 * runoff parameter set is of type Befestigt. Virtual areas are overlaid as a point feature class
 * in the same way, and their stored size is added. The sums become percentages between
 * BeforeExtranOperation and AfterExtranOperation, and InitScratchWorkspace must complete first
 * because every scratch class and overlay uses _scratchWorkspace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.ScratchWorkspace;
using FogProModule.Properties;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Tools
{
    internal class BefestigungsgradAktualisierenTool
    {
        /// <summary>
        /// Captured once at construction from the current project; WriteBefestigungsgrad looks up
        /// catchments here, while GetBefestigeteFlaechePerEinzugsflaeche reads the project's
        /// ExtranSystem afresh.
        /// </summary>
        private Evdania.Extran.Data.DataObjects.ExtranSystem _extranSystem;
        /// <summary>
        /// Scratch file geodatabase opened by InitScratchWorkspace and null until then, so every
        /// method that creates, exports or overlays feature classes depends on that call having
        /// completed.
        /// </summary>
        protected Geodatabase _scratchWorkspace;
        private string _scratchWorkspacePath;
        /// <summary>
        /// When true, only the catchments selected in the map layer are processed, and an empty
        /// selection aborts with an InvalidOperationException.
        /// </summary>
        public bool NurAusgewaehlteEinzugsflaechen { get; internal set; }
        /// <summary>
        /// When false, catchments that already hold a Befestigungsgrad value keep it and are
        /// skipped in WriteBefestigungsgrad.
        /// </summary>
        public bool BestehendeBefestigungsgradeUeberschreiben { get; internal set; }

        public BefestigungsgradAktualisierenTool()
        {
            _extranSystem = Project.ProjectRepository.Instance.CurrentProject.ExtranSystem;
        }

        /// <summary>
        /// The first await yields the task of the async lambda and the second waits for that lambda
        /// to finish, so exceptions from ExecuteInnerAsync reach the caller of ExecuteAsync.
        /// </summary>
        public async Task ExecuteAsync()
        {
            using var mainProgressor = new RootProgressor(Resources.BefestigungsgradAktualisieren, false);

            await await Proxies.QueuedTaskProxy.Run(async () =>
            {
                await ExecuteInnerAsync(mainProgressor);
            }, mainProgressor);
        }

        private async Task ExecuteInnerAsync(IFogProProgressor p)
        {
            var layerEinzugsflaechen = Project.ProjectRepository.Instance.CurrentProject.FogProMap.GetFeatureLayerByClassName(nameof(GipsEinzugsflaecheDO));
            // Without a catchment layer in the map nothing is computed and no error is raised.
            if (layerEinzugsflaechen is null)
                return;

            await InitScratchWorkspace();
            
            var database = Project.ProjectRepository.Instance.CurrentProject.EsriGeodatabase;
            // The [..^2] range drops the last two characters of the type name, so
            // GipsEinzugsflaecheDO becomes the table name GipsEinzugsflaeche; the scratch copy
            // gets an integer field Id_ plus that name, which is the Id_GipsEinzugsflaeche column
            // read from the overlay result.
            using (var fcEinzugsflaechenOrig = database.OpenDataset<FeatureClass>(nameof(GipsEinzugsflaecheDO)[..^2]))
            using (var fcEinzugsflaechen = CreateFeatureClass(fcEinzugsflaechenOrig))
            {
                // Only rows flagged as catchments are copied; in selection mode the object ids are
                // added to this same filter, so both conditions apply.
                var queryFilterEinzugsgebiete = new QueryFilter { WhereClause = "IsEinzugsflaeche = 1" };
                if (NurAusgewaehlteEinzugsflaechen)
                {
                    var objectIds = layerEinzugsflaechen.GetSelection().GetObjectIDs();
                    // A null id list makes the expression true through ?? and an empty list makes
                    // it true through !Any(), so both cases throw.
                    if (!objectIds?.Any() ?? true)
                        throw new InvalidOperationException(Resources.FlaechenErzeugenAuswahlMindestensEineEinzugsflaeche);
                    queryFilterEinzugsgebiete.ObjectIDs = objectIds;
                }
                // Six child steps match the most GetNextChild calls this method makes: copy,
                // optional filter export, paved-area sum, optional virtual-area sum, writing, and
                // AfterExtranOperation.
                p.PrepareSimpleTaskSharing(6);
                CopyEinzugsflaechen(fcEinzugsflaechenOrig, fcEinzugsflaechen, queryFilterEinzugsgebiete, p.GetNextChild());

                database = Project.ProjectRepository.Instance.CurrentProject.EsriGeodatabase;
                using (var fcEinzelflaechenAll = database.OpenDataset<FeatureClass>(nameof(FlaecheDO)[..^2]))
                {
                    FeatureClass fcEinzelflaechen;
                    // If every single area is polygonal, the full class is overlaid directly;
                    // otherwise only the polygonal ones are first exported to a scratch class,
                    // which takes an extra progress child.
                    if (fcEinzelflaechenAll.GetCount(new QueryFilter
                    { WhereClause = "IstPolygonalflaeche <> 1" }) == 0)
                    {
                        fcEinzelflaechen = fcEinzelflaechenAll;
                    }
                    else
                    {
                        fcEinzelflaechen = await GetFilteredFeatureClassAsync(fcEinzelflaechenAll, p.GetNextChild(), "IstPolygonalflaeche = 1");
                    }

                    using (fcEinzelflaechen)
                    using (var fcResult = await Common.GeoprocessingMethods.AnalysisOverlay.GetIntersectionAsync(fcEinzelflaechen, fcEinzugsflaechen, _scratchWorkspace, "BefestigungsgradAktualisierenTool_Result", true))
                    {
                        // determine befestigte flächen
                        var dictBefFlaechePerEinzugsflaech = GetBefestigeteFlaechePerEinzugsflaeche(fcResult, false, p.GetNextChild());

                        // capture virtual areas
                        if (fcEinzelflaechenAll.GetCount(VirtualAreas.VirtualAreaHelper.GetFilterForVirtualAreasWithCentroid()) > 0)
                        {
                            // Virtual areas are handled only when the single-area table has any;
                            // their points are overlaid with the catchments to tie each one to a
                            // catchment, and their stored Groesse is summed rather than a geometry
                            // area.
                            using (var fcFiktivflaechen = CreatePointFeatureClassForVirtualAreas(fcEinzelflaechenAll))
                            using (var fcResultFiktiv = await Common.GeoprocessingMethods.AnalysisOverlay.GetIntersectionAsync(fcFiktivflaechen, fcEinzugsflaechen, _scratchWorkspace, "BefestigungsgradAktualisierenTool_ResultFiktiv", true))
                            {
                                var dictBefFlaechePerEinzugsflaechFiktiv = GetBefestigeteFlaechePerEinzugsflaeche(fcResultFiktiv, true, p.GetNextChild());
                                // Sums from both passes are added per catchment id, so a catchment
                                // with both polygonal and virtual paved areas gets the total.
                                MergeSecondIntoFirst(dictBefFlaechePerEinzugsflaech, dictBefFlaechePerEinzugsflaechFiktiv);
                            }
                        }

                        // The writes in WriteBefestigungsgrad are enclosed by
                        // BeforeExtranOperation and AfterExtranOperation, and the latter takes the
                        // last progress child.
                        await Project.ProjectRepository.Instance.CurrentProject.BeforeExtranOperation();

                        WriteBefestigungsgrad(dictBefFlaechePerEinzugsflaech, p.GetNextChild());

                        await Project.ProjectRepository.Instance.CurrentProject.AfterExtranOperation(Resources.BefestigungsgradAktualisieren, p.GetNextChild());
                    }
                    
                    
                }
            }
        }

        /// <summary>
        /// Exports the rows matching whereClause into a new scratch feature class with a generated
        /// name and returns it open; the caller disposes it.
        /// </summary>
        private async Task<FeatureClass> GetFilteredFeatureClassAsync(FeatureClass completeSourceFeatureClass, IFogProProgressor p, string whereClause)
        {
            var tableName = NewTableNameProvider.GetNewScratchFeatureClassName(_scratchWorkspace);
            return await Common.GeoprocessingMethods.ConversionToGeodatabase.ExportFeatures(completeSourceFeatureClass, _scratchWorkspace, tableName, whereClause, p);
        }

        private FeatureClass CreatePointFeatureClassForVirtualAreas(FeatureClass areaFeatureClass)
        {
            return VirtualAreas.VirtualAreaHelper.CreatePointFeatureClassForVirtualAreas(areaFeatureClass, _scratchWorkspace);
        }
        
        /// <summary>
        /// Treats each summed paved area as square metres and divides it by the catchment's Groesse
        /// in hectares times 10,000. Example: 3,456 m² paved in a 0.5 ha catchment gives 3456 /
        /// 5000 * 100 = 69.12, rounded to 69.1; sums larger than the catchment are capped at 100.
        /// </summary>
        private void WriteBefestigungsgrad(Dictionary<int, double> dictBefFlaechePerEinzugsflaech, IFogProProgressor p)
        {
            p.PrepareOwnTask(dictBefFlaechePerEinzugsflaech.Count);
            foreach (var kvp in dictBefFlaechePerEinzugsflaech)
            {
                p.Step();

                var einzugsflaeche = _extranSystem.GetById<GipsEinzugsflaecheDO>(kvp.Key);
                if (!BestehendeBefestigungsgradeUeberschreiben && einzugsflaeche.Befestigungsgrad.HasValue)
                    continue;
                einzugsflaeche.Befestigungsgrad = Math.Round(Math.Min((kvp.Value / (einzugsflaeche.Groesse * 10_000 /*qm/ha*/)) * 100, 100 /*%*/), 1);
            }
        }

        /// <summary>
        /// Sums, per Id_GipsEinzugsflaeche, the area of every overlay row whose ParametersatzRef
        /// points to an AbflussParameterDO of type Befestigt. Polygon results use the geometry's
        /// Shape_Area, while virtual areas use Groesse times 10,000, so a Groesse of 0.25 adds
        /// 2,500.
        /// </summary>
        private Dictionary<int, double> GetBefestigeteFlaechePerEinzugsflaeche(FeatureClass fcResult, bool isVirtual, IFogProProgressor p)
        {
            var cursorBefEinzug = fcResult.Search();
            p.PrepareOwnTask(fcResult.GetCount());

            var dictBefFlaechePerEinzugsflaech = new Dictionary<int, double>();

            // geometry calculation for spatial results and direct calculation for virtual areas
            var areaAttrName = isVirtual ? "Groesse" : "Shape_Area";
            var conversionFactor = isVirtual ? 10_000d : 1;
            while (cursorBefEinzug.MoveNext())
            {
                p.Step();

                // find associated einzugsflaeche
                var einzugsflaecheId = (int)cursorBefEinzug.Current["Id_GipsEinzugsflaeche"];
                // Each catchment seen gets an entry even when none of its pieces is paved, so
                // WriteBefestigungsgrad also sets such catchments to 0.
                if (!dictBefFlaechePerEinzugsflaech.ContainsKey(einzugsflaecheId))
                    dictBefFlaechePerEinzugsflaech[einzugsflaecheId] = 0;

                // A missing reference, or one that resolves to no parameter set, adds nothing to
                // the sum.
                var parRef = cursorBefEinzug.Current["ParametersatzRef"] as int?;
                if (parRef.HasValue)
                {
                    var abflussParameter = Project.ProjectRepository.Instance.CurrentProject.ExtranSystem.GetById<AbflussParameterDO>(parRef.Value);
                    if (abflussParameter is not null)
                        if (abflussParameter.Typ == Evdania.Extran.Data.DataObjects.ETypFlaechenArt.Befestigt)
                            dictBefFlaechePerEinzugsflaech[einzugsflaecheId] += conversionFactor * (double)cursorBefEinzug.Current[areaAttrName];
                }
            }

            return dictBefFlaechePerEinzugsflaech;
        }

        /// <summary>
        /// Resolves the scratch path first, then opens the file geodatabase inside QueuedTask.Run,
        /// because ArcGIS Pro core data objects are created on its queued worker thread.
        /// </summary>
        protected async Task InitScratchWorkspace()
        {
            _scratchWorkspacePath = await ScratchWorkspaceManager.GetScratchGDBPathAsync();
            await QueuedTask.Run(() =>
            {
                _scratchWorkspace = new Geodatabase(
                    new FileGeodatabaseConnectionPath(new Uri(_scratchWorkspacePath)));
            });
        }

        #region Hilfsmethoden
        /// <summary>
        /// Kopiert alle Einzugsgebiete aus der Quellfeatureclass in die Zielfeatureclass.
        /// </summary>
        /// <param name="sourceFC"></param>
        /// <param name="targetFC"></param>
        /// <param name="filter"></param>
        /// <param name="p"></param>
        public static void CopyEinzugsflaechen(FeatureClass sourceFC, FeatureClass targetFC, QueryFilter filter, IFogProProgressor p)
        {
            // Only the shape and the source Id are carried over; the Id goes into the field named
            // Id_ plus the source table name, which targetFC must have, as CreateFeatureClass
            // provides.
            p.PrepareOwnTask(sourceFC.GetCount(filter));
            using var cursor = sourceFC.Search(filter);
            using var insertCursor = targetFC.CreateInsertCursor();
            using var fcDef = targetFC.GetDefinition();
            var shapeAttrib = fcDef.GetShapeField();
            while (cursor.MoveNext())
            {
                p.Step();
                using var einzug = (Feature)cursor.Current;
                var rowBuffer = targetFC.CreateRowBuffer();
                rowBuffer[shapeAttrib] = einzug.GetShape();
                // Id_GipsEinzugsflaeche
                var idSource = (int)einzug["Id"];
                rowBuffer["Id_" + sourceFC.GetName()] = idSource;

                insertCursor.Insert(rowBuffer);
            }
        }

        /// <summary>
        /// Creates an empty feature class in the scratch workspace with the source's name, spatial
        /// reference and Z/M flags and a single integer attribute, Id_ plus the source name, and
        /// returns it opened; geometryType defaults to polygon.
        /// </summary>
        private FeatureClass CreateFeatureClass(FeatureClass sourceFeatureClass, ArcGIS.Core.Geometry.GeometryType geometryType = ArcGIS.Core.Geometry.GeometryType.Polygon)
        {
            using var originalDef = sourceFeatureClass.GetDefinition();
            var spatialReference = originalDef.GetSpatialReference();
            var flaechenRefDescription = new FieldDescription("Id_" + sourceFeatureClass.GetName(), FieldType.Integer);
            var shapeDescription = new ShapeDescription(geometryType, spatialReference) { HasZ = originalDef.HasZ(), HasM = originalDef.HasM() };
            var featureClassDescription = new FeatureClassDescription(originalDef.GetName(), new List<FieldDescription>() { flaechenRefDescription }, shapeDescription);
            var schemaBuilder = new SchemaBuilder(_scratchWorkspace);
            schemaBuilder.Create(featureClassDescription);
            schemaBuilder.Build();

            return _scratchWorkspace.OpenDataset<FeatureClass>(originalDef.GetName());
        }

        /// <summary>
        /// Adds each value of dict2 to dict1 under the same key, starting missing keys at 0, and
        /// leaves dict2 unchanged. Example: {5: 100} merged with {5: 40, 8: 10} gives {5: 140, 8:
        /// 10}.
        /// </summary>
        private void MergeSecondIntoFirst(Dictionary<int, double> dict1, Dictionary<int, double> dict2)
        {
            foreach (var kvp in dict2)
            {
                if (!dict1.ContainsKey(kvp.Key))
                    dict1[kvp.Key] = 0;
                dict1[kvp.Key] += kvp.Value; 

            }
        }
        #endregion


    }
}
