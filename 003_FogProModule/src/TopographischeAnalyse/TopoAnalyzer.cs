/*
 * Runs a terrain analysis over a folder of GeoTIFF elevation tiles. The tiles are merged into one
 * matrix, buildings are optionally raised, and depressions are filled. Then, depending on the
 * parameter flags, it derives sinks, flow paths and catchments. ExecuteAsync runs InternalExecute
 * on the queued task under a progressor and afterwards styles the sink raster and flow path
 * layers. All outputs are written to a file geodatabase in a fresh temporary directory and added
 * to a numbered group layer. ReadRasters has to run before any other step, because it sets _tiles,
 * _cellArea and _totalRasterProperties, which later steps use for area, volume and grid-to-map
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Mapping;
using FogProModule.Common;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.ProgressBars;
using FogProModule.Common.RasterProcessing;
using FogProModule.Exceptions;
using FogProModule.Gdb;
using FogProModule.GALMEVIKTools;
using FogProModule.Project;
using FogProModule.Properties;
using FogProModule.Proxies;
using FogProModule.Tools;
using FogProModule.Visualization2D;
using Evdania.IO.Logger;
using Evdania.RasterAnalysis;
using NetTopologySuite.Geometries;
using SpatialReference = ArcGIS.Core.Geometry.SpatialReference;
using Polygon = ArcGIS.Core.Geometry.Polygon;

namespace FogProModule.TopographischeAnalyse
{
    using Geodatabase = ArcGIS.Core.Data.Geodatabase;

    internal class TopoAnalyzer
    {
        /// <summary>
        /// Names of the attribute fields added to the result feature classes. CatchmentArea is also
        /// the classification field of the flow path renderer.
        /// </summary>
        private const string Volume = "Volume";
        private const string MaxDepth = "MaxDepth";
        private const string Area = "Area";
        private const string CatchmentArea = "Catchment_Area";
        private const string AnalysisAreaId = "AnalysisAreaId";

        private readonly TopoAnalysisParameter _parameters;
        private readonly FogProProject _project;
        private string? _outputDirectory;
        private GroupLayer? _mainGroupLayer;
        /// <summary>
        /// Area of one cell in squared map units, taken from the first tile in ReadRasters. Pixel
        /// counts and accumulated depths are multiplied by it to give areas and volumes.
        /// </summary>
        private double _cellArea;
        private List<RasterTile>? _tiles;
        /// <summary>
        /// Grid of the merged mosaic. Its extent spans all tiles, while cell size, pixel type and
        /// no-data come from the first tile. Every output raster is written on this grid, and grid
        /// positions are converted to map coordinates through it.
        /// </summary>
        private FogProRasterProperties _totalRasterProperties;

        /// <summary>
        /// Collects the layers each stage produced. A stage fills only its own properties, and the
        /// others stay null.
        /// </summary>
        private class TopoAnalysisResults
        {
            public RasterLayer? DepressionRasterLayer { get; set; }
            public RasterLayer? FlowPathRasterLayer { get; set; }
            public FeatureLayer? DepressionPolygonLayer { get; set; }
            public FeatureLayer? FlowPathPolylineLayer { get; set; }
            public FeatureLayer? CatchmentPolygonLayer { get; set; }
        }

        public TopoAnalyzer(TopoAnalysisParameter parameters, FogProProject project)
        {
            _parameters = parameters;
            _project = project;
        }

        public async Task ExecuteAsync()
        {

            // Nothing to compute when no output is requested, so no progressor or temporary data
            // is created.
            if (!_parameters.DoCreateSinks && !_parameters.DoCreateFlowPaths && !_parameters.DoCreateCatchments)
            {
                return;
            }
            using var mainProgressor = new RootProgressor(Resources.TopografischeAnalyse, false);

            mainProgressor.PrepareWeightedTaskSharing(4, 1);
            TopoAnalysisResults? results = null;
            // The work is asynchronous: the outer task only starts it, so the inner task is awaited too.
            await await QueuedTaskProxy.Run(async () =>
                {
                    // The results are captured through the closure. The null-forgiving reads below
                    // rely on this assignment having finished once the double await completes.
                    results = await InternalExecute(mainProgressor);
                },
                mainProgressor);

            if (results!.DepressionRasterLayer != null)
            {
                // Symbology is applied in separate queued tasks, and only after the layers exist.
                await QueuedTaskProxy.Run(() => AdaptSinkRasterSymbology(results!.DepressionRasterLayer), TaskCreationOptions.None);
            }

            if (results!.FlowPathPolylineLayer != null)
            {
                await QueuedTaskProxy.Run(() => AdaptFlowPathSymbology(results!.FlowPathPolylineLayer), TaskCreationOptions.None);
            }
        }

        /// <summary>
        /// Builds the DGM and the filled surface once, then runs each requested analysis into one
        /// geodatabase. Flow direction is computed only when flow paths or catchments need it.
        /// </summary>
        private async Task<TopoAnalysisResults> InternalExecute(IFogProProgressor p)
        {
            var results = new TopoAnalysisResults();
            if (!_parameters.DoCreateSinks && !_parameters.DoCreateFlowPaths && !_parameters.DoCreateCatchments)
            {
                return results;
            }

            // Progress weights per stage. Their order must match the later GetNextChild calls: DGM
            // preparation, then fill, then sinks, flow paths and catchments for whichever are
            // enabled. The values mirror the steps each stage takes, for example 6 = 1 read step
            // plus 5 building steps in PrepareDgm.
            List<int> tasksSizes = new List<int>();
            tasksSizes.Add(_parameters.DoConsiderBuildings ? 6 : 1);
            tasksSizes.Add((_parameters.DoCreateFlowPaths || _parameters.DoCreateCatchments) ? 4 : 2);
            if (_parameters.DoCreateSinks)
            {
                tasksSizes.Add(10);
            }

            if (_parameters.DoCreateFlowPaths)
            {
                tasksSizes.Add(8);
            }

            if (_parameters.DoCreateCatchments)
            {
                // The catchment stage gets 10 weight units per analysis area feature, because it
                // runs one watershed per feature. For example, 3 features give 30.
                int count = GetAnalysisAreaFeatureCount();
                tasksSizes.Add(count * 10);
            }

            p.PrepareWeightedTaskSharing(tasksSizes.ToArray());
            var dgmRaster = PrepareDgm(p.GetNextChild());
            var fillProgressor = p.GetNextChild();
            fillProgressor.PrepareOwnTask(_parameters.DoCreateFlowPaths || _parameters.DoCreateCatchments ? 2 : 1);
            // The filled surface is shared: the depression analysis subtracts the DGM from it, and
            // flow direction is derived from it.
            var filledRaster = FillDepressionTool.FillDepressions(dgmRaster);
            fillProgressor.Step();
            IRasterValueProvider<byte>? flowDirectionRaster = null;
            if (_parameters.DoCreateFlowPaths || _parameters.DoCreateCatchments)
            {
                var directionTool = new FlowDirectionTool();
                // flowDirectionRaster is set under the same flag test that later guards its
                // null-forgiving use in the flow path and catchment stages.
                flowDirectionRaster = directionTool.ComputeFlowDirection(filledRaster);
                fillProgressor.Step();
            }

            // Must be set before the stage methods run, because they add their layers to
            // _mainGroupLayer with a null-forgiving access.
            _mainGroupLayer = CreateGroupLayer();

            // Each run gets its own newly created temporary directory, so the fixed geodatabase
            // name "Topo.gdb" does not clash between runs.
            var outputDir = System.IO.Directory.CreateTempSubdirectory();
            _outputDirectory = outputDir.FullName;
            string gdbName = "Topo.gdb";
            await GdbHelper.CreateNewGeodatabase(_outputDirectory, gdbName, "Current");
            var gdbPath = System.IO.Path.Combine(_outputDirectory, gdbName);
            // The geodatabase stays open for all stages and is disposed after the results are
            // built. Layers refer to the datasets by path.
            using (var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(gdbPath))))
            {
                if (_parameters.DoCreateSinks)
                {
                    var depressionResults = await ExecuteDepressionAnalysis(dgmRaster, filledRaster, gdb, p.GetNextChild());
                    results.DepressionRasterLayer = depressionResults.DepressionRasterLayer;
                    results.DepressionPolygonLayer = depressionResults.DepressionPolygonLayer;
                }

                if (_parameters.DoCreateFlowPaths)
                {
                    var flowPathResults = await ExecuteFlowPathAnalysis(flowDirectionRaster!, gdb, p.GetNextChild());
                    results.FlowPathRasterLayer = flowPathResults.FlowPathRasterLayer;
                    results.FlowPathPolylineLayer = flowPathResults.FlowPathPolylineLayer;
                }

                if (_parameters.DoCreateCatchments)
                {
                    var catchmentResults = await ExecuteCatchmentAnalysis(flowDirectionRaster!, gdb, p.GetNextChild());
                    results.CatchmentPolygonLayer = catchmentResults.CatchmentPolygonLayer;
                }

                return results;
            }
        }

        private int GetAnalysisAreaFeatureCount()
        {
            using (var analysisAreaFeatureClass = _parameters.LayerCatchmentAnalysisArea.GetOriginFeatureClass())
            {
                // GetCount returns a long, which is narrowed to int for the progress weights.
                return (int)analysisAreaFeatureClass.GetCount();
            }
        }

        /// <summary>
        /// Reads and merges the tiles (1 step), then optionally raises buildings into the surface
        /// (5 steps). This matches the 6 or 1 weight set in InternalExecute.
        /// </summary>
        private IRasterValueProvider PrepareDgm(IFogProProgressor p)
        {
            p.PrepareOwnTask(_parameters.DoConsiderBuildings ? 6 : 1);
            var dgmRaster = ReadRasters();
            p.Step();
            IRasterValueProvider raster;
            if (_parameters.DoConsiderBuildings)
            {

                raster = RiseBuildingsInRaster(dgmRaster);
                p.Step(5);
            }
            else
            {
                raster = dgmRaster;
            }

            return raster;
        }

        /// <summary>
        /// Depression depth is the filled surface minus the DGM. Regions found in that depth raster
        /// are filtered by the user thresholds, numbered, polygonised and given volume, depth and
        /// area attributes. The step counts 1+1+2+1+2+3+1 add up to the 11 declared.
        /// </summary>
        private async Task<TopoAnalysisResults> ExecuteDepressionAnalysis(IRasterValueProvider dgmRaster,
            IRasterValueProvider filledRaster, Geodatabase gdb, IFogProProgressor p)
        {
            //11 steps for depression extraction
            p.PrepareOwnTask(11);

            var subtractTool = new SubtractTool();
            var depressionsRaster = subtractTool.Compute(filledRaster, dgmRaster);
            p.Step();
            var allRegions = RasterRegionAnalyzer.ExtractAllRegions(depressionsRaster, 0.01);
            p.Step();
            // The area and volume tests convert pixels through _cellArea. For example, with 2 m ×
            // 2 m cells, a region of 30 pixels with an accumulated depth of 1.5 has area 120 and
            // volume 6. It is kept if MinSinkArea ≤ 120, MinSinkVolume ≤ 6 and its max depth lies
            // between MinSinkDepth and 1000.
            var filteredSinks = allRegions.Where(s =>
                s.Max >= _parameters.MinSinkDepth && s.Max < 1000 &&
                s.TotalPixelCount * _cellArea >= _parameters.MinSinkArea &&
                s.Accumulated * _cellArea >= _parameters.MinSinkVolume
            ).ToList();
            // The depth raster is written unfiltered, so the raster layer shows every depth, while
            // the polygons below cover only the filtered sinks.
            var rasterUri = await WriteSingleRaster(depressionsRaster, gdb, "DepressionsRaster",
                RasterPixelType.DOUBLE);
            p.Step(2);
            // Sink ids are 1-based positions in filteredSinks. WriteAttributesToSinkFeatureClass
            // depends on that mapping.
            var depressionIdMatrix = CreateSinkIdRaster(filteredSinks);
            p.Step();
            var depressionIdRasterUri =
                await WriteSingleRaster(depressionIdMatrix, gdb, "DepressionIdRaster", RasterPixelType.LONG);
            p.Step(2);
            // RasterToPolygon stores each cell's raster value in the field "gridcode", which is
            // the sink id here.
            var depressionPolygonFeatureClass = await this.RasterToPolygons(gdb, "Depressions", depressionIdRasterUri);
            await ManagementFields.AddField(depressionPolygonFeatureClass,
                Volume, FieldType.Double);
            await ManagementFields.AddField(depressionPolygonFeatureClass,
                MaxDepth, FieldType.Double);
            await ManagementFields.AddField(depressionPolygonFeatureClass,
                Area, FieldType.Double);
            p.Step(3);
            // Rows with gridcode 0 carry no sink id, so they are removed before attributes are
            // written.
            depressionPolygonFeatureClass.DeleteRows(new QueryFilter { WhereClause = "gridcode = 0" });
            WriteAttributesToSinkFeatureClass(gdb, depressionPolygonFeatureClass, filteredSinks);
            p.Step();
            // gridcode and Id are dropped only after the attributes have been looked up through
            // gridcode.
            await ManagementFields.DeleteField(depressionPolygonFeatureClass, "gridcode");
            await ManagementFields.DeleteField(depressionPolygonFeatureClass, "Id");

            var rasterLayer = this.LoadRasterLayer(_mainGroupLayer!, rasterUri,
                Resources.SenkenRasterMeter);
            var polygonLayer = this.LoadFeatureLayer(
                depressionPolygonFeatureClass, _mainGroupLayer!,
                Resources.Senken);
            // Only the depth raster stays visible at first. The sink polygons are added hidden.
            polygonLayer.SetVisibility(false);
            return new TopoAnalysisResults
            {
                DepressionRasterLayer = rasterLayer,
                DepressionPolygonLayer = polygonLayer
            };
        }

        /// <summary>
        /// Accumulates flow from the direction raster, extracts stream segments whose catchment
        /// reaches the user minimum, and writes them as simplified polylines. The accumulation
        /// raster is optionally written and loaded as well, hidden. It takes 4 steps, plus 2 for
        /// the optional raster.
        /// </summary>
        private async Task<TopoAnalysisResults> ExecuteFlowPathAnalysis(IRasterValueProvider<byte> flowDirectionRaster,
            Geodatabase gdb, IFogProProgressor p)
        {
            p.PrepareOwnTask(_parameters.DoOutputAccumulationRaster ? 6 : 4);
            var accumulationTool = new FlowAccumulationTool();
            var flowAccumulationRaster = accumulationTool.ComputeFlowAccumulation(flowDirectionRaster);
            p.Step();
            // Converts the minimum catchment area into a pixel count. For example, 1000 with 2 m ×
            // 2 m cells gives 250 pixels. Math.Round with 0 digits rounds halves to even, so 2.5
            // becomes 2.
            int minCatchmentPixels = Convert.ToInt32(Math.Round(_parameters.MinimumFlowPathCatchment / _cellArea, 0));
            var extractor = new StreamSegmentExtractor(flowDirectionRaster, flowAccumulationRaster,
                minCatchmentPixels);
            var streamSegments = extractor.Extract();
            p.Step();
            var flowPathPolylineFeatureClass = await CreateFlowPathFeatureClass(gdb);
            // The try/finally disposes the feature class handle once the layer is created. The
            // layer keeps only the dataset path.
            try
            {
                p.Step();
                WriteFlowPaths(streamSegments, flowPathPolylineFeatureClass);
                p.Step();
                var polylineLayer =
                    this.LoadFeatureLayer(flowPathPolylineFeatureClass,
                        _mainGroupLayer!, Resources.Fliesswege);
                RasterLayer? rasterLayer = null;
                if (_parameters.DoOutputAccumulationRaster)
                {
                    var rasterUri = await WriteSingleRaster(flowAccumulationRaster, gdb,
                        "FlowAccumulationRaster", RasterPixelType.LONG);
                    rasterLayer = LoadRasterLayer(_mainGroupLayer!, rasterUri,
                        Resources.Fliesswege);
                    rasterLayer.SetVisibility(false);
                    p.Step(2);
                }

                return new TopoAnalysisResults
                {
                    FlowPathRasterLayer = rasterLayer,
                    FlowPathPolylineLayer = polylineLayer
                };
            }
            finally
            {
                flowPathPolylineFeatureClass?.Dispose();
            }
        }

        /// <summary>
        /// For each analysis area feature, computes the watershed draining into the cells inside it
        /// and inserts every resulting polygon tagged with that feature's object ID. The feature
        /// class, cursors and buffer remain open across all areas. The layer is added at the bottom
        /// of the group.
        /// </summary>
        private async Task<TopoAnalysisResults> ExecuteCatchmentAnalysis(IRasterValueProvider<byte> flowDirectionRaster,
            Geodatabase gdb, IFogProProgressor p)
        {
            using var resultFeatureClass = await CreateCatchmentPolygonFeatureClass(gdb);
            using var insertCursor = resultFeatureClass.CreateInsertCursor();
            using var buffer = resultFeatureClass.CreateRowBuffer();
            using var resultFeatureClassDefinition = resultFeatureClass.GetDefinition();
            var shapeFieldName = resultFeatureClassDefinition.GetShapeField();
            using var analysisAreaFeatureClass = _parameters.LayerCatchmentAnalysisArea.GetOriginFeatureClass();
            using (var analysisAreaCursor = analysisAreaFeatureClass.Search(null, true))
            {
                // One progress child per analysis area feature. This matches the count × 10 weight
                // set in InternalExecute, where each child has 4 steps.
                p.PrepareSimpleTaskSharing((int)analysisAreaFeatureClass.GetCount());
                while (analysisAreaCursor.MoveNext())
                {
                    long oid = analysisAreaCursor.Current.GetObjectID();
                    var analysisArea = ((Feature)analysisAreaCursor.Current).GetShape() as Polygon;
                    var catchmentPolygons = await GetCatchmentPolygon(flowDirectionRaster, analysisArea!, gdb,
                        Convert.ToInt32(oid), p.GetNextChild());

                    foreach (var catchmentPolygon in catchmentPolygons)
                    {
                        // The single row buffer is reused. Both fields are overwritten before each
                        // insert.
                        buffer[shapeFieldName] = catchmentPolygon;
                        buffer[AnalysisAreaId] = Convert.ToInt32(oid);
                        insertCursor.Insert(buffer);
                    }
                }
            }

            var polygonLayer = LoadFeatureLayer(resultFeatureClass, _mainGroupLayer!,
                Resources.Einzugsgebiete, MapMemberPosition.AddToBottom);
            return new TopoAnalysisResults
            {
                CatchmentPolygonLayer = polygonLayer
            };
        }

        /// <summary>
        /// Picks the cells whose centres lie in the area as pour points, computes their watershed,
        /// writes it as a raster named by the area's OID, and polygonises it. It returns only the
        /// polygons with gridcode 1, or an empty list when no cell centre falls inside the area.
        /// </summary>
        private async Task<List<Polygon>> GetCatchmentPolygon(
            IRasterValueProvider<byte> flowDirectionRaster,
            Polygon analysisArea, Geodatabase gdb, int analysisAreaOid, IFogProProgressor p)
        {
            //1 step for pour points
            //1 step to compute watershed
            //1 step to write watershed
            //1 step to execute raster to polygon
            p.PrepareOwnTask(4);
            var watershedTool = new WatershedTool();
            // All pour points share id 1, so every cell draining into the area carries 1 in the
            // watershed raster. This is why only gridcode 1 is kept below.
            var pourPoints = GetPourPoints(analysisArea, 1);
            p.Step();
            if (!pourPoints.Any())
            {
                return new List<Polygon>();
            }

            var watershedsRaster = watershedTool.ComputeWatersheds(flowDirectionRaster, pourPoints);
            p.Step();
            var watershedsRasterUri =
                await WriteSingleRaster(watershedsRaster, gdb, $"Watershed_{analysisAreaOid}", RasterPixelType.SHORT);
            p.Step();

            var watershedPolygonFeatureClass = await this.RasterToPolygons(gdb, $"Watershed_Polygons_{analysisAreaOid}",
                watershedsRasterUri);
            p.Step();
            var result = new List<Polygon>();

            using (var rowCursor = watershedPolygonFeatureClass.Search(null, true))
            {
                while (rowCursor.MoveNext())
                {
                    using (var row = rowCursor.Current)
                    {
                        if (Convert.ToInt32(row["gridcode"]) != 1)
                        {
                            continue;
                        }

                        var polygon = ((Feature)row).GetShape() as Polygon;
                        if (polygon != null)
                        {
                            result.Add(polygon);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Limits the search to the cell window covering the area's extent, clamped to the mosaic,
        /// and keeps cells whose centre is inside the polygon. Rows count downward from YMax. For
        /// example, with mosaic XMin 1000 and cell size 2, an area extent of 1003–1010 gives
        /// columns floor(1.5)=1 to ceil(5)=5. The centre of column 1 lies at 1000+2+1=1003.
        /// </summary>
        private List<GridPositionWidthId> GetPourPoints(Polygon analysisArea, int id)
        {
            var extent = analysisArea.Extent;
            int xMin = Convert.ToInt32(Math.Floor(
                (extent.XMin - _totalRasterProperties.Extent.XMin) / _totalRasterProperties.CellSizeX));
            int xMax = Convert.ToInt32(Math.Ceiling(
                (extent.XMax - _totalRasterProperties.Extent.XMin) / _totalRasterProperties.CellSizeX));
            int yMin = Convert.ToInt32(Math.Floor(
                (_totalRasterProperties.Extent.YMax - extent.YMax) / _totalRasterProperties.CellSizeY));
            int yMax = Convert.ToInt32(Math.Ceiling(
                (_totalRasterProperties.Extent.YMax - extent.YMin) / _totalRasterProperties.CellSizeY));
            // Clamping keeps the indices inside the raster when the area extends past the mosaic.
            xMin = Math.Max(0, xMin);
            xMax = Math.Min(_totalRasterProperties.Width - 1, xMax);
            yMin = Math.Max(0, yMin);
            yMax = Math.Min(_totalRasterProperties.Height - 1, yMax);
            var result = new List<GridPositionWidthId>();
            for (int x = xMin; x <= xMax; x++)
            {
                for (int y = yMin; y <= yMax; y++)
                {
                    var coordinateX = _totalRasterProperties.Extent.XMin +
                                      (x * _totalRasterProperties.CellSizeX) +
                                      _totalRasterProperties.CellSizeX / 2;
                    var coordinateY = _totalRasterProperties.Extent.YMax -
                                      (y * _totalRasterProperties.CellSizeY) -
                                      _totalRasterProperties.CellSizeY / 2;
                    var cellCenter = MapPointBuilder.CreateMapPoint(coordinateX, coordinateY);
                    if (GeometryEngine.Instance.Contains(analysisArea, cellCenter))
                    {
                        result.Add(new GridPositionWidthId(new GridPosition(x, y), id));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Raises the barrier features from the project geodatabase into the elevation matrix on
        /// the mosaic grid. The table name is the class name with its last two characters removed.
        /// </summary>
        private IRasterValueProvider RiseBuildingsInRaster(RasterMatrix matrix)
        {
            string barrierClassName = "Abflusshindernis2DDO";
            string barrierTableName = barrierClassName.Substring(0, barrierClassName.Length - 2);
            using var barrierFeatureClass = (FogProModule.ProxyInterfaces.IFeatureClass)_project.Geodatabase.OpenDataset(barrierTableName);
            var buildingRiser = new BuildingRiser();
            return buildingRiser.RiseBuildingsInRaster(matrix, _totalRasterProperties, barrierFeatureClass);
        }

        private GroupLayer CreateGroupLayer()
        {
            var loader = new ResultLayerLoader();
            return loader.CreateMainGroupLayer();
        }

        /// <summary>
        /// Runs the RasterToPolygon tool with simplification and the raster Value field, writing
        /// into the given geodatabase under the given name. On failure it logs each error message
        /// and throws. On success it opens the new feature class by name.
        /// </summary>
        private async Task<FeatureClass> RasterToPolygons(Geodatabase gdb, string name, Uri rasterUri)
        {
            var outputPath = System.IO.Path.Combine(gdb.GetPath().LocalPath, name);
            IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(rasterUri.LocalPath, outputPath,
                "SIMPLIFY", "Value", "MULTIPLE_OUTER_PART", "");
            var result = await Geoprocessing.ExecuteToolAsync("conversion.RasterToPolygon", parameters);
            if (result.IsFailed)
            {
                foreach (IGPMessage m in result.ErrorMessages)
                {
                    Log.Message($"Geoprocessing Error: Code = {m.ErrorCode}: {m.Text}");
                }

                throw new Exception($"RasterToPolygons failed");
            }

            return gdb.OpenDataset<FeatureClass>(name);
        }

        /// <summary>
        /// Fills Volume, Area and MaxDepth inside an edit operation. gridcode k maps to
        /// rasterRegions[k - 1], mirroring the i + 1 ids in CreateSinkIdRaster. Ids outside 1 to
        /// Count are skipped.
        /// </summary>
        private void WriteAttributesToSinkFeatureClass(Geodatabase gdb, FeatureClass featureClass,
            List<RasterRegion> rasterRegions)
        {
            gdb.ApplyEdits(() =>
            {
                using (var cursor = featureClass.CreateUpdateCursor(null, true))
                {
                    while (cursor.MoveNext())
                    {
                        using (var row = cursor.Current)
                        {
                            int id = Convert.ToInt32(row["gridcode"]);
                            if (id < 1 || id > rasterRegions.Count) continue;
                            var region = rasterRegions[id - 1];
                            // Volume is accumulated depth times cell area. For example, an
                            // accumulation of 6.5 with 4 m² cells gives 26.
                            row[Volume] = region.Accumulated * _cellArea;
                            row[Area] = region.TotalPixelCount * _cellArea;
                            row[MaxDepth] = region.Max;
                            cursor.Update(row);
                        }
                    }
                }
            });
        }

        private async Task<FeatureClass> CreateFlowPathFeatureClass(Geodatabase gdb)
        {
            var result = await ManagementFeatureClass.CreateFeatureClass(gdb, "FlowPaths", GeometryType.Polyline,
                _parameters.SpatialReference);
            await ManagementFields.AddField(result, CatchmentArea, FieldType.Double);

            return result;
        }

        private async Task<FeatureClass> CreateCatchmentPolygonFeatureClass(Geodatabase gdb)
        {
            var result = await ManagementFeatureClass.CreateFeatureClass(gdb, "Catchments", GeometryType.Polygon,
                _parameters.SpatialReference);
            await ManagementFields.AddField(result, AnalysisAreaId, FieldType.Integer);

            return result;
        }

        /// <summary>
        /// Merges all tiles into one matrix. The mosaic extent is the union of the tile extents,
        /// and its size is that span divided by the first tile's cell size. For example, two 1 m
        /// tiles spanning x 0–1000 and 1000–2000 give width 2000. The second tile gets column
        /// offset 1000.
        /// </summary>
        private RasterMatrix ReadRasters()
        {
            _tiles = GetRasterTiles();
            ValidateTiles(_tiles);
            var rasterProperties = _tiles.First().Properties;
            _cellArea = rasterProperties.CellSizeX * rasterProperties.CellSizeY;
            double xMin = _tiles.Min(t => t.Properties.Extent.XMin);
            double xMax = _tiles.Max(t => t.Properties.Extent.XMax);
            double yMin = _tiles.Min(t => t.Properties.Extent.YMin);
            double yMax = _tiles.Max(t => t.Properties.Extent.YMax);
            SetOffset(_tiles, xMin, yMax);
            int width = (int)Math.Round((xMax - xMin) / rasterProperties.CellSizeX);
            int height = (int)Math.Round((yMax - yMin) / rasterProperties.CellSizeY);
            _totalRasterProperties = new FogProRasterProperties
            {
                CellSizeX = rasterProperties.CellSizeX,
                CellSizeY = rasterProperties.CellSizeY,
                RasterPixelType = rasterProperties.RasterPixelType,
                SpatialReference = rasterProperties.SpatialReference,
                Height = height,
                Width = width,
                NoDataValue = rasterProperties.NoDataValue,
                Extent = EnvelopeBuilder.CreateEnvelope(new Coordinate2D(xMin, yMin), new Coordinate2D(xMax, yMax))
            };
            var result = new RasterMatrix(width, height);
            ReadTilesToRasterMatrix(_tiles, result);
            return result;
        }

        /// <summary>
        /// Writes each kept region's 1-based index into its pixels. Cells that belong to no kept
        /// sink remain null.
        /// </summary>
        private RasterMatrix<int?> CreateSinkIdRaster(List<RasterRegion> rasterRegions)
        {
            var matrix = new RasterMatrix<int?>(_totalRasterProperties.Width,
                _totalRasterProperties.Height);
            for (int i = 0; i < rasterRegions.Count; i++)
            {
                var id = i + 1;
                foreach (var pixel in rasterRegions[i].AllPixels)
                {
                    matrix[pixel.X, pixel.Y] = id;
                }
            }

            return matrix;
        }

        /// <summary>
        /// Creates a template dataset with the mosaic cell size and the output pixel type, then
        /// sizes it to the mosaic width, height and extent. It saves the dataset under the given
        /// name and writes the matrix values into it. The returned path is what the layers load.
        /// </summary>
        private async Task<Uri> WriteSingleRaster<T>(IRasterValueProvider<T> matrix, Geodatabase gdb, string name,
            RasterPixelType pixelType)
        {
            using var newRasterDataset = await ManagementRasterDataset.CreateRasterDataset(gdb, "Template",
                _totalRasterProperties.CellSizeX, pixelType, _parameters.SpatialReference);
            using var raster = newRasterDataset.CreateFullRaster();
            raster.SetHeight(_totalRasterProperties.Height);
            raster.SetWidth(_totalRasterProperties.Width);
            raster.SetExtent(_totalRasterProperties.Extent);
            using var rasterDataset = raster.SaveAs(name, gdb, "GDB");
            var values = this.ExtractValuesFromMatrix(matrix);
            var rasterWriter = new RasterWriter();
            rasterWriter.WriteValues(rasterDataset, values, true);
            return rasterDataset.GetPath();
        }

        /// <summary>
        /// Copies the matrix into an object array indexed [x, y], so any value type can be handed
        /// to the raster writer.
        /// </summary>
        private object?[,] ExtractValuesFromMatrix<T>(IRasterValueProvider<T> matrix)
        {
            int w = matrix.Width;
            int h = matrix.Height;
            var result = new object?[w, h];
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    result[x, y] = matrix[x, y];
                }
            }

            return result;
        }

        /// <summary>
        /// Only files whose extension is ".tif", compared case-insensitively, become tiles. Each is
        /// opened once to read its properties. File names are kept so the tiles can be reopened
        /// when their values are read.
        /// </summary>
        private List<RasterTile> GetRasterTiles()
        {
            var fileNames = System.IO.Directory.GetFiles(_parameters.RasterDirectoryPath).Where(f =>
                System.IO.Path.GetExtension(f).ToLower() == ".tif").Select(f => new System.IO.FileInfo(f).Name).ToList();
            var result = new List<RasterTile>();
            foreach (var fileName in fileNames)
            {
                using var rasterDataset =
                    RasterDatasetHelper.GetRasterDatasetFromTifFile(_parameters.RasterDirectoryPath, fileName);
                using var raster = rasterDataset.CreateFullRaster();
                var rasterProperties = RasterDatasetHelper.GetRasterProperties(raster);
                var tile = new RasterTile
                {
                    Properties = rasterProperties,
                    FileName = fileName
                };
                result.Add(tile);
            }

            return result;
        }

        /// <summary>
        /// Rejects an empty folder, any pixel type other than float or double, and tiles whose cell
        /// size or pixel type differ from the first tile's.
        /// </summary>
        private void ValidateTiles(List<RasterTile> tiles)
        {
            if (!tiles.Any())
            {
                throw new ValidationException(Resources.KeineRasterdatenImEingabeverzeichnisGefunden);
            }

            var template = tiles.First().Properties;
            foreach (RasterTile tile in tiles)
            {
                if (tile.Properties.RasterPixelType != RasterPixelType.FLOAT &&
                    tile.Properties.RasterPixelType != RasterPixelType.DOUBLE)
                {
                    throw new ValidationException(Resources.AlleRasterMuessenVomTypDoubleOderFloatSein);
                }

                if (!CheckProperties(template!, tile.Properties))
                {
                    throw new ValidationException(Resources
                        .DieRasterPassenNichtAlsKachelnZusammenAufgrundIhrerDimensionenOderZellgroesse);
                }
            }
        }

        /// <summary>
        /// Pixel offsets of each tile relative to the mosaic's top-left corner. For example, a tile
        /// at XMin 1500 in a mosaic starting at 1000 with 2 m cells gets column offset 250.
        /// </summary>
        private void SetOffset(List<RasterTile> tiles, double xmin, double ymax)
        {
            foreach (RasterTile tile in tiles)
            {
                double dx = tile.Properties.Extent.XMin - xmin;
                double dy = ymax - tile.Properties.Extent.YMax;
                tile.PixelOffsetX = (int)Math.Round(dx / tile.Properties.CellSizeX);
                tile.PixelOffsetY = (int)Math.Round(dy / tile.Properties.CellSizeY);
            }
        }

        private bool CheckProperties(FogProRasterProperties template, FogProRasterProperties test)
        {
            // Cell sizes are compared with exact equality, so any numeric difference rejects the
            // tile.
            if (test.CellSizeX != template.CellSizeX || test.CellSizeY != template.CellSizeY ||
                test.RasterPixelType != template.RasterPixelType)
            {
                return false;
            }

            return true;
        }

        private void ReadTilesToRasterMatrix(List<RasterTile> tiles, RasterMatrix rasterMatrix)
        {
            foreach (var tile in tiles)
            {
                ReadTileToRasterMatrix(tile, rasterMatrix);
            }
        }

        /// <summary>
        /// Copies one tile into the mosaic at its offsets. No-data cells are skipped so they do not
        /// overwrite values. Where tiles overlap, the tile read later wins for its valid cells.
        /// </summary>
        private void ReadTileToRasterMatrix(RasterTile tile, RasterMatrix rasterMatrix)
        {
            using var rasterDataset =
                RasterDatasetHelper.GetRasterDatasetFromTifFile(_parameters.RasterDirectoryPath,
                    tile.FileName);
            using var raster = rasterDataset.CreateFullRaster();
            var reader = new RasterReader();
            int offsetX = tile.PixelOffsetX;
            int offsetY = tile.PixelOffsetY;
            double noDataValue = GetNoDataValue(tile.Properties);
            double[,] values = reader.ReadRaster<double>(raster, o => Convert.ToDouble(o));
            for (int x = 0; x < tile.Properties.Width; x++)
            {
                for (int y = 0; y < tile.Properties.Height; y++)
                {
                    double value = values[x, y];
                    if (value != noDataValue)
                    {
                        rasterMatrix[offsetX + x, offsetY + y] = value;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the no-data value when it is a number, or the first element when it is an array of
        /// numbers. Otherwise it falls back to double.MaxValue.
        /// </summary>
        private static double GetNoDataValue(FogProRasterProperties rasterProperties)
        {
            double result = double.MaxValue;
            object value = rasterProperties.NoDataValue;
            if (value.IsNumber())
            {
                result = Convert.ToDouble(value);
            }
            else if (value is Array array)
            {
                if (array.Length > 0)
                {
                    var first = array.GetValue(0);
                    if (first.IsNumber())
                    {
                        result = Convert.ToDouble(first);
                    }
                }
            }

            return result;
        }

        #region Layer loading

        /// <summary>
        /// A new loader is created for each call, and the layer goes into the analysis group.
        /// </summary>
        private RasterLayer LoadRasterLayer(GroupLayer groupLayer, Uri rasterDatasetUri, string name)
        {
            var loader = new ResultLayerLoader();
            return loader.LoadRasterLayerForModelIntoGroupLayer(rasterDatasetUri, name, groupLayer);
        }

        private FeatureLayer LoadFeatureLayer(FeatureClass fc, GroupLayer groupLayer, string layerName,
            MapMemberPosition position = MapMemberPosition.AddToTop)
        {
            var loader = new ResultLayerLoader();
            return loader.LoadFeatureLayerGroupLayer(fc.GetPath(), layerName, groupLayer, position);
        }

        #endregion

        #region Symbology

        /// <summary>
        /// Classifies depth into fixed classes in metres. Values up to 0.01 and no-data cells are
        /// drawn transparent, and the five higher classes take five colours sampled from
        /// GetColorRamp. The upper bound of 10000 catches every depth above 1.
        /// </summary>
        private void AdaptSinkRasterSymbology(RasterLayer rasterLayer)
        {
            var colorizer = new CIMRasterClassifyColorizer
            {
                ClassificationMethod = ClassificationMethod.NaturalBreaks,
                Field = "Value"
            };
            var colorRamp = GetColorRamp();
            var colors = ColorFactory.Instance.GenerateColorsFromColorRamp(colorRamp, 5);
            var breaks = new List<CIMRasterClassBreak>
            {
                new CIMRasterClassBreak
                {
                    UpperBound = 0.01,
                    Label = "< 0,01 m",
                    Color = CIMColor.CreateRGBColor(0, 0, 0, 0)
                },
                new CIMRasterClassBreak
                {
                    UpperBound = 0.1,
                    Label = "0,01 - 0,1 m",
                    Color = colors[0]
                },
                new CIMRasterClassBreak
                {
                    UpperBound = 0.3,
                    Label = "0,1 - 0,3 m",
                    Color = colors[1]
                },
                new CIMRasterClassBreak
                {
                    UpperBound = 0.5,
                    Label = "0,3 - 0,5 m",
                    Color = colors[2]
                },
                new CIMRasterClassBreak
                {
                    UpperBound = 1.0,
                    Label = "0,5 - 1 m",
                    Color = colors[3]
                },
                new CIMRasterClassBreak
                {
                    UpperBound = 10000,
                    Label = "> 1,0 m",
                    Color = colors[4]
                }
            };
            colorizer.NoDataColor = CIMColor.CreateRGBColor(0, 0, 0, 0);
            colorizer.ClassBreaks = breaks.ToArray();
            rasterLayer.SetColorizer(colorizer);
        }

        private CIMColorRamp GetColorRamp()
        {
            var fromColor = ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100);
            var toColor = ColorFactory.Instance.CreateRGBColor(0, 0, 139, 100);
            // The ramp interpolates between the two RGB colours in CIE Lab space.
            return ColorFactory.Instance.ConstructColorRamp(ColorRampAlgorithm.CieLabAlgorithm, fromColor, toColor);
        }

        /// <summary>
        /// Draws flow paths in a single colour, with line width graduated from 1 to 6 across 5
        /// quantile classes of the upstream CatchmentArea.
        /// </summary>
        private void AdaptFlowPathSymbology(FeatureLayer polylineLayer)
        {
            var single = CIMColor.CreateRGBColor(92, 0, 161, 100);
            var multiPartRamp = new CIMMultipartColorRamp
            {
                ColorRamps = new CIMColorRamp[]
                {
                    new CIMLinearContinuousColorRamp
                    {
                        FromColor = single,
                        ToColor = single,
                    }
                }
            };
            var graduatedSymbols = new GraduatedSymbolsRendererDefinition
            {
                ClassificationField = CatchmentArea,
                ClassificationMethod = ClassificationMethod.Quantile,
                BreakCount = 5,
                MinimumSymbolSize = 1.0,
                MaximumSymbolSize = 6.0,
                ColorRamp = multiPartRamp
            };

            var renderer = polylineLayer.CreateRenderer(graduatedSymbols);
            polylineLayer.SetRenderer(renderer);
        }

        #endregion

        /// <summary>
        /// Inserts one polyline per stream segment with its upstream area. Segments with fewer than
        /// 2 pixels are skipped because they cannot form a line. The row buffer is reused for every
        /// insert.
        /// </summary>
        private void WriteFlowPaths(List<StreamSegment> streamSegments, FeatureClass featureClass)
        {
            using (var row = featureClass.CreateRowBuffer())
            {
                using (var insertCursor = featureClass.CreateInsertCursor())
                {
                    using (var definition = featureClass.GetDefinition())
                    {
                        var shapeField = definition.GetShapeField();

                        foreach (var stream in streamSegments)
                        {
                            if (stream.PixelCoordinates.Count < 2) continue;
                            var polyline = ConvertPixelsToPolyline(stream.PixelCoordinates);
                            // Upstream area is the segment's final accumulation times cell area.
                            // For example, 250 cells of 4 m² give 1000.
                            double upstreamArea = stream.FinalAccumulation * _cellArea;
                            row[shapeField] = polyline;
                            row[CatchmentArea] = upstreamArea;
                            insertCursor.Insert(row);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Converts grid positions to map coordinates at the cell's top-left corner, not its
        /// centre, then simplifies them with Douglas-Peucker. The tolerance is 1.5 cells, so 3 map
        /// units for 2 m cells.
        /// </summary>
        private Polyline ConvertPixelsToPolyline(List<GridPosition> pixels)
        {
            var mapPoints = new List<MapPoint>();
            double dgmOriginalXMin = _totalRasterProperties.Extent.XMin;
            double dgmOriginalYMax = _totalRasterProperties.Extent.YMax;
            double cellSizeX = _totalRasterProperties.CellSizeX;
            double cellSizeY = _totalRasterProperties.CellSizeY;
            var allCoordinates = new List<Coordinate>();
            foreach (var gridPosition in pixels)
            {
                double xCoordinate = dgmOriginalXMin + (gridPosition.X * cellSizeX);
                double yCoordinate = dgmOriginalYMax - (gridPosition.Y * cellSizeY);
                allCoordinates.Add(new Coordinate(xCoordinate, yCoordinate));
            }

            double tolerance = 1.5 * _totalRasterProperties.CellSizeX;
            var reducedCoordinates = DouglasPeucker.DouglasPeuckerReduction(allCoordinates.ToArray(), tolerance);
            foreach (var c in reducedCoordinates)
            {
                var mapPoint = MapPointBuilder.CreateMapPoint(c.X, c.Y, _parameters.SpatialReference);
                mapPoints.Add(mapPoint);
            }

            return PolylineBuilderEx.CreatePolyline(mapPoints);
        }
    }
}
