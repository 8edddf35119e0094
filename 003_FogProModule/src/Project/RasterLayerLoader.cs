/*
 * Loads raster data into the project's maps as layers and styles them. ShowRegenraster takes a
 * rain raster over a time window, writes its cells into a new double raster inside a fresh
 * temporary file geodatabase, and shows it with defined-interval class breaks derived from the
 * value range. ShowGelaendemodellRaster validates the .tif tiles of a directory, mosaics them into
 * a new dgm_N dataset in the project's Dgm.gdb, builds pyramids and colors the result with a brown
 * natural-breaks ramp. ClearUnusedDgmRasterDatasets deletes Dgm.gdb datasets that no raster layer
 * in any project map still uses. Datasets and layers are created inside one QueuedTask, and
 * symbology is applied in a second one once the layer exists.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using FogProModule.Common.GeoprocessingMethods;
using FogProModule.Common.RasterProcessing;
using FogProModule.Exceptions;
using Evdania.Basestructures;
using Evdania.Extran.Data.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FogProModule.Visualization2D;
using FogProModule.Gdb;
using ArcGIS.Desktop.Internal.Mapping;

namespace FogProModule.Project
{
    using Geodatabase = ArcGIS.Core.Data.Geodatabase;

    /// <summary>
    /// Ein RasterLayer gehört zwar nicht zu den MapProjectItems, ist aber hinsichtlich der Eigenschaft 
    /// "Ist nicht in ArcGIS Pro lade- oder exportierbar" der Sachlage ähnlich.
    /// </summary>
    internal class RasterLayerLoader(FogProProject project) : LayerLoader
    {
        /// <summary>
        /// Name of the single geodatabase under the project directory that holds every
        /// terrain-model mosaic. The create, open and cleanup methods all build its path from this
        /// name.
        /// </summary>
        private const string DgmGeodatabaseName = "Dgm.gdb";

        private readonly FogProProject _project = project;
        /// <summary>
        /// Read once from the project when the loader is built. It is used for the rain template
        /// raster, each mosaic and each extent envelope, so this instance keeps the reference it
        /// had at construction.
        /// </summary>
        private readonly SpatialReference _spatialReference = project.SpatialReference;

        public async Task ShowRegenraster(RegenrasterDO regenraster, DateTime start, DateTime end, string layerName)
        {
            // Fails when the rain raster has no resolved directory, before any temporary directory
            // or geodatabase is created.
            if (regenraster.AbsoluterVerzeichnisPfad == null)
                throw new ArgumentException(Properties.Resources.RegenrasterVerzeichnispfadUnbekannt);

            // Each call gets its own new temporary directory and Raster.gdb, so repeated calls
            // don't compete for the fixed dataset names Template and Regenraster.
            string tmpDirectory = System.IO.Directory.CreateTempSubdirectory().FullName;
            const string gdbName = "Raster.gdb";

            await GdbHelper.CreateNewGeodatabase(tmpDirectory, gdbName);

            RasterLayer? rasterLayer = null;
            // Both values are filled by ExtractValues inside the first queued task and read by the
            // second one to build the class breaks. ExtractValues replaces the sentinel starting
            // values.
            double minValue = double.MaxValue, maxValue = double.MinValue;
            await QueuedTask.Run(async () =>
            {
                RegenrasterRepository repo = regenraster.GetRepo();
                // Read is called with the time window and the extended column and row bounds
                // before GetCumulativeRaster is requested from the same repository.
                repo.Read(
                    start: start,
                    end: end,
                    minCol: regenraster.MinSpalteExt,
                    maxCol: regenraster.MaxSpalteExt,
                    minRow: regenraster.MinReiheExt,
                    maxRow: regenraster.MaxReiheExt);
                RadarRaster hintergrundRaster = repo.GetCumulativeRaster();
                object[,] values = ExtractValues(hintergrundRaster, out minValue, out maxValue);

                string gdbPath = Path.Combine(tmpDirectory, gdbName);
                FileGeodatabaseConnectionPath connectionPath = new(new Uri(gdbPath));
                // The template dataset only supplies cell size, pixel type and spatial reference.
                // Its full raster is reshaped below and saved under a second name, and the values
                // go into that saved copy.
                using (Geodatabase gdb = new(connectionPath))
                {
                    // Create empty RasterDataset
                    RasterDataset templateRasterDataset = await ManagementRasterDataset.CreateRasterDataset(
                        outputGdb: gdb,
                        rasterName: "Template",
                        cellSize: hintergrundRaster.CellSize,
                        rasterPixelType: RasterPixelType.DOUBLE,
                        spatialReference: _spatialReference);

                    // Insert actual Values
                    using (Raster raster = templateRasterDataset.CreateFullRaster())
                    {
                        // Row and column counts are inclusive ranges, e.g. MinRow 10 and MaxRow 59
                        // give 50 rows.
                        int numRows = hintergrundRaster.MaxRow - hintergrundRaster.MinRow + 1;
                        int numCols = hintergrundRaster.MaxCol - hintergrundRaster.MinCol + 1;
                        raster.SetHeight(numRows);
                        raster.SetWidth(numCols);
                        raster.SetNoDataValue(hintergrundRaster.NoData);
                        // Size, NoData and extent are set on the in-memory raster before SaveAs,
                        // so the stored dataset gets this geometry. The extent is shifted by the
                        // rain raster's X and Y offsets.
                        raster.SetExtent(GetEsriEnvelope(hintergrundRaster, regenraster.X_Verschiebung, regenraster.Y_Verschiebung));

                        using RasterDataset rasterDataset = raster.SaveAs("Regenraster", gdb, "GDB");
                        RasterWriter rasterWriter = new();
                        // Values are written only after the dataset exists on disk, and they go
                        // into the saved Regenraster dataset rather than into the template.
                        rasterWriter.WriteValues(rasterDataset, values);

                        GroupLayer groupLayer = GetOrCreateGroupLayer(Properties.Resources.Regenraster, MapMemberPosition.AddToTop);
                        // The rain group layer is requested at the top of the map, and the new
                        // layer is added at the bottom inside that group.
                        rasterLayer = LoadRasterLayerForModelIntoGroupLayer(rasterDataset.GetPath(), layerName, groupLayer);
                    }
                }
            });

            await QueuedTask.Run(() =>
            {
                // Runs in a separate queued task after the first one has finished, when the layer
                // and the min/max values are both set. The layer is drawn half transparent.
                AdaptRasterLayerSymbology(rasterLayer!, minValue, maxValue);
                rasterLayer!.SetTransparency(50);
            });
        }

        public async Task ShowGelaendemodellRaster(GelaendemodellRasterDO model)
        {
            // An unresolvable or missing directory, or one with no top-level .tif files, ends the
            // call silently with no message and no layer.
            string absPath = GetAbsoluteDirectoryPath(model.Path);
            if (absPath == null)
                return;

            // Check directory availability
            List<string> tifFiles = [.. Directory.GetFiles(absPath, "*.tif", SearchOption.TopDirectoryOnly)];
            if (!tifFiles.Any())
                return;
            await QueuedTask.Run(() =>
            {
                // Throws ValidationException on mismatching tiles before Dgm.gdb is created or
                // opened, so a failed validation leaves the project geodatabase unchanged.
                ValidateRasterProperties(absPath);
            });

            RasterLayer? rasterLayer = null;
            await CreateDgmGeodatabaseIfNotExists();
            await QueuedTask.Run(async () =>
            {
                using Geodatabase gdb = GetDgmGeodatabase();
                // The name is chosen and used inside the same queued task, so the next free dgm_N
                // becomes the mosaic's output name.
                string datasetName = GetUniqueDatasetName(gdb);

                // RasterDataset erzeugen über MosaicToNewRaster
                using RasterDataset rasterDataset = await ManagementRasterDataset.MosaicToNewRaster(
                    tifFiles,
                    gdb,
                    datasetName,
                    RasterPixelType.DOUBLE,
                    _spatialReference);

                // The pyramid tool runs twice, first with level count 0 and then with -1. Each run
                // is awaited before the layer is created.
                await BuildPyramids(rasterDataset, 0);
                await BuildPyramids(rasterDataset, -1);

                GroupLayer groupLayer = GetOrCreateGroupLayer(Properties.Resources.DGM, MapMemberPosition.AddToTop);
                // The layer name comes from the model, not from the generated dgm_N dataset name,
                // so several layers can carry the same model name over different datasets.
                rasterLayer = LoadRasterLayerForModelIntoGroupLayer(rasterDataset.GetPath(), model.Name, groupLayer);
            });

            await QueuedTask.Run(() =>
            {
                // Symbology is set in a later queued task, once the layer created above exists.
                AdaptDgmRasterSymbology(rasterLayer!);
            });
        }

        public async Task ClearUnusedDgmRasterDatasets()
        {
            await QueuedTask.Run(async () =>
            {
                // All of the project's maps are scanned; a dataset shown in any map counts as
                // used and is kept.
                List<Map> maps = [.. _project.ArcGISProProject.GetMaps().Select(mpi => mpi.GetMap()).Where(m => m != null)];

                // Every raster layer is collected, nested ones included, not only those that point
                // into Dgm.gdb. Their source paths fill a set that ignores case.
                var dgmRasterLayers = maps.SelectMany(m => m.GetLayersAsFlattenedList().OfType<RasterLayer>()).ToList();
                var usedDatasetPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var layer in dgmRasterLayers)
                {
                    // A layer whose source cannot be resolved yields an empty string and is left
                    // out, so it keeps no dataset from being deleted.
                    string? sourcePath = GetSourcePath(layer);
                    if (!string.IsNullOrEmpty(sourcePath))
                        usedDatasetPaths.Add(sourcePath);
                }

                string dgmGdbPath = Path.Combine(_project.ProjectDirectory, DgmGeodatabaseName);

                // Without Dgm.gdb there is nothing to delete, and the map scan above has no
                // effect.
                if (!Directory.Exists(dgmGdbPath))
                    return;

                using Geodatabase gdb = GetDgmGeodatabase();
                List<string?> datasetNames = [.. gdb.GetDefinitions<RasterDatasetDefinition>().Select(rd => rd.GetName())];
                foreach (var dgmRasterDatasetName in datasetNames)
                {
                    string dgmRasterDatasetPath = Path.Combine(dgmGdbPath, dgmRasterDatasetName);
                    // Both sides are normalized with GetFullPath, so a layer source with different
                    // case or relative segments still matches the dataset path built here.
                    string normalizedDatasetPath = Path.GetFullPath(dgmRasterDatasetPath);

                    bool isUsed = usedDatasetPaths.Any(p =>
                        string.Equals(p, normalizedDatasetPath, StringComparison.OrdinalIgnoreCase));

                    if (!isUsed)
                    {
                        // Deletion goes through the Delete geoprocessing tool, with one awaited
                        // call per unused dataset.
                        await Delete(dgmRasterDatasetPath);
                    }
                }
            });
        }

        /// <summary>
        /// Opens the layer's raster and its dataset only to read the file path, and disposes both.
        /// Any exception on the way is turned into an empty string, which the caller treats as "no
        /// path".
        /// </summary>
        private string? GetSourcePath(RasterLayer rasterLayer)
        {
            try
            {
                using Raster raster = rasterLayer.GetRaster();
                using BasicRasterDataset rasterDataset = raster.GetRasterDataset();
                return Path.GetFullPath(rasterDataset.GetPath().LocalPath);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates Dgm.gdb in the project directory on first use. Later calls leave an existing
        /// folder as it is.
        /// </summary>
        private async Task CreateDgmGeodatabaseIfNotExists()
        {
            string gdbPath = Path.Combine(_project.ProjectDirectory, DgmGeodatabaseName);
            if (Directory.Exists(gdbPath) == false)
                await GdbHelper.CreateNewGeodatabase(_project.ProjectDirectory, DgmGeodatabaseName);
        }

        /// <summary>
        /// Callers must dispose the returned geodatabase. ShowGelaendemodellRaster creates the
        /// folder first and ClearUnusedDgmRasterDatasets checks for it before calling, so this
        /// exception marks a folder that is missing despite those steps.
        /// </summary>
        private Geodatabase GetDgmGeodatabase()
        {
            string dgmGdbPath = Path.Combine(_project.ProjectDirectory, DgmGeodatabaseName);
            if (Directory.Exists(dgmGdbPath) == false)
                throw new DirectoryNotFoundException("Die Geodatabase Dgm.gdb existiert nicht im Projektverzeichnis.");
            return new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(dgmGdbPath)));
        }

        /// <summary>
        /// Counts up from 1 until a name is free. For example, existing dgm_1 and dgm_2 give dgm_3,
        /// and an existing dgm_2 alone gives dgm_1, so gaps left by deletions are reused.
        /// </summary>
        private string GetUniqueDatasetName(Geodatabase gdb)
        {
            HashSet<string?> existingDatasetNames =
                [.. gdb.GetDefinitions<RasterDatasetDefinition>().Select(d => d.GetName())];

            int suffix = 1;
            string newDatasetName;
            do
            {
                newDatasetName = $"dgm_{suffix}";
                suffix++;
            } while (existingDatasetNames.Contains(newDatasetName));

            return newDatasetName;
        }

        public bool CanShowGelaendemodell(GelaendemodellRasterDO model)
        {
            string absPath = GetAbsoluteDirectoryPath(model.Path);
            // Same check as at the start of ShowGelaendemodellRaster: true only for a resolvable
            // directory with at least one .tif directly in it.
            return absPath == null ? false : Directory.GetFiles(absPath, "*.tif", SearchOption.TopDirectoryOnly).Length != 0;
        }

        /// <summary>
        /// Relative paths are resolved against the project's 2D workspace, e.g. dgm\kacheln under
        /// D:\work\2d becomes D:\work\2d\dgm\kacheln. Null or empty input and directories that
        /// don't exist give null.
        /// </summary>
        private string? GetAbsoluteDirectoryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (Path.IsPathRooted(path) == false)
            {
                path = Path.Combine(_project.Workspace2D, path);
                path = Path.GetFullPath(path);
            }
            if (Directory.Exists(path) == false)
                return null;
            return path;
        }

        /// <summary>
        /// Erstellt ein ESRI-Envelope mit Koordinatenverschiebung <paramref name="xShift"/> und <paramref name="yShift"/> nach East und North hin.
        /// </summary>
        private ArcGIS.Core.Geometry.Envelope GetEsriEnvelope(RadarRaster raster, double xShift, double yShift)
        {
            // Width and Height are used as extent lengths in map units, e.g. MinX 1000, Width 500
            // and xShift 10 give X from 1010 to 1510.
            double envMinX = raster.MinX + xShift;
            double envMinY = raster.MinY + yShift;
            double envMaxX = raster.MinX + raster.Width + xShift;
            double envMaxY = raster.MinY + raster.Height + yShift;
            return EnvelopeBuilder.CreateEnvelope(envMinX, envMinY, envMaxX, envMaxY, _spatialReference);
        }

        /// <summary>
        /// Extrahiert die Zellenwerte des <paramref name="raster"/>s mit einer Drehung um 90°.
        /// Setzt weiterhin die Minimal- und Maximalwerte <paramref name="minValue"/> und <paramref name="maxValue"/>.
        /// </summary>
        private object[,] ExtractValues(RadarRaster raster, out double minValue, out double maxValue)
        {
            minValue = double.MaxValue;
            maxValue = double.MinValue;

            bool slicedRaster = raster.Sliced;
            int rasterCols = raster.ColCount;
            int rasterRows = raster.RowCount;

            // For a sliced raster only the slice is copied: the output column count comes from the
            // row range, the output row count comes from the column range, and the slice minima
            // are the offsets. Otherwise the whole raster is copied from index 0.
            int cols = slicedRaster ? (raster.MaxRow - raster.MinRow + 1) : raster.RowCount;
            int rows = slicedRaster ? (raster.MaxCol - raster.MinCol + 1) : raster.ColCount;

            int minCol = slicedRaster ? raster.MinRow : 0;
            int minRow = slicedRaster ? raster.MinCol : 0;

            object[,] values = new object[rasterCols, rasterRows];
            for (int i = 0; i != cols; i++)
            {
                // Columns are filled from the right end, so source index i lands in column cols -
                // i - 1. With 3 columns, index 0 goes to column 2; this reversal produces the 90°
                // turn.
                int col = cols - i - 1;
                for (int j = 0; j != rows; j++)
                {
                    double val = raster[j + minRow, i + minCol];
                    values[j, col] = val;
                    // Every copied cell updates the range, so min and max come from exactly the
                    // copied cells and no value is excluded.
                    maxValue = Math.Max(maxValue, val);
                    minValue = Math.Min(minValue, val);
                }
            }
            return values;
        }

        private RasterLayer? LoadRasterLayerForModelIntoGroupLayer(System.Uri path, string name, ILayerContainerEdit groupLayer)
        {
            RasterLayer? rasterLayer = null;
            RasterLayerCreationParams rasterLayerCreationParams = new(path)
            {
                Name = name,
                MapMemberPosition = MapMemberPosition.AddToBottom
            };
            // The layer is created only if the path is accepted as a layer source; otherwise null
            // is returned.
            var item = ItemFactory.Instance.Create(path.ToString(), ItemFactory.ItemType.PathItem);
            if (LayerFactory.Instance.CanCreateLayerFrom(item))
                rasterLayer = LayerFactory.Instance.CreateLayer<RasterLayer>(rasterLayerCreationParams, groupLayer);
            return rasterLayer;
        }

        private void AdaptRasterLayerSymbology(RasterLayer rasterLayer, double minValue, double maxValue)
        {
            CIMRasterClassifyColorizer rasterColorizer = new()
            {
                ClassificationMethod = ClassificationMethod.DefinedInterval,
                Field = "Value",
            };
            // The ramp's keys become the class upper bounds, in the order the keys are enumerated.
            Dictionary<double, CIMColor> colorRamp = GetColorRamp(minValue, maxValue);

            List<CIMRasterClassBreak> cimRasterClassBreaks = [];
            // The first class runs from 0 to just below the first key, clamped at 0, e.g. key 0.12
            // gives an upper bound of 0.11. With the single-value ramp the key is 0 and the bound
            // stays 0.
            CIMRasterClassBreak classBreakeZero = new()
            {
                UpperBound = Math.Max(0, colorRamp.Keys.ElementAt(0) - 0.01),
                Label = $"0 - {colorRamp.Keys.ElementAt(0)} mm",
                Color = colorRamp.Values.ElementAt(0),
            };
            cimRasterClassBreaks.Add(classBreakeZero);
            for (int i = 1; i < colorRamp.Count; i++)
            {
                double upperBound = colorRamp.Keys.ElementAt(i);
                CIMColor color = colorRamp.Values.ElementAt(i);
                // Each later class is labeled from the previous key to its own, e.g. keys 0.12 and
                // 2.32 give the label "0.12 - 2.32 mm".
                string label = $"{colorRamp.Keys.ElementAt(i - 1)} - {upperBound} mm";
                cimRasterClassBreaks.Add(new()
                {
                    UpperBound = upperBound,
                    Label = label,
                    Color = color
                });
            }

            // NoData cells get a fully transparent color so they don't cover the map below.
            rasterColorizer.NoDataColor = CIMColor.CreateRGBColor(0, 0, 0, 0);
            rasterColorizer.ClassBreaks = [.. cimRasterClassBreaks];
            rasterLayer.SetColorizer(rasterColorizer);
        }

        private Dictionary<double, CIMColor> GetColorRamp(double minValue, double maxValue)
        {
            // The range is widened outward to two decimals, e.g. 0.1234 becomes 0.12 and 4.5123
            // becomes 4.52, which gives a width of 4.40.
            minValue = Math.Floor(minValue * 100) * 0.01;
            maxValue = Math.Ceiling(maxValue * 100) * 0.01;
            double width = maxValue - minValue;
            Dictionary<double, CIMColor> colors = [];

            // Wenn nur ein einziger Wert vorkommt, ist die Wertespanne null; daher ein Spezialfall mit nur einer Farbe.
            if (width == 0)
            {
                var drawingColor = minValue == 0 ? System.Drawing.Color.White : System.Drawing.Color.Blue;
                colors.Add(0, ColorFactory.Instance.CreateRGBColor(drawingColor.R, drawingColor.G, drawingColor.B, drawingColor.A));
                return colors;
            }

            double? lastRoundedValue = null;
            foreach (var colorElement in EvdaniaRegenrasterColorRamp.ColorRamp)
            {
                // Each ramp key scales the width from minValue, e.g. key 0.5 with the range above
                // gives 0.12 + 2.20 = 2.32. An entry whose rounded value equals the previous one
                // is dropped, so a narrow range yields fewer classes.
                double roundedValue = Math.Round(minValue + (colorElement.Key * width), 2);
                if (!lastRoundedValue.HasValue || lastRoundedValue.Value != roundedValue)
                {
                    System.Drawing.Color drawingColor = colorElement.Value;
                    CIMColor color = ColorFactory.Instance.CreateRGBColor(drawingColor.R, drawingColor.G, drawingColor.B, drawingColor.A);
                    colors[roundedValue] = color;
                    lastRoundedValue = roundedValue;
                }
            }
            return colors;
        }

        /// <summary>
        /// Twenty classes by natural breaks on the Value field, colored from light to dark brown.
        /// </summary>
        private void AdaptDgmRasterSymbology(RasterLayer rasterLayer)
        {
            // reclassify raster layer
            ClassifyColorizerDefinition colorDef = new(
                field: "Value",
                numClasses: 20,
                classificationMethod: ClassificationMethod.NaturalBreaks,
                colorRamp: CreateBrownColorRamp());

            rasterLayer.SetColorizer(rasterLayer.CreateColorizer(colorDef));
        }
        
        private CIMColorRamp CreateBrownColorRamp()
        {
            CIMRGBColor colorLight = new()
            {
                R = 245, G = 222, B = 179, // wheat - helles Braun (ansehnlicher)
                Alpha = 100
            };
            CIMRGBColor colorDark = new()
            {
                R = 101, G = 67, B = 33,   
                Alpha = 100
            };

            CIMLinearContinuousColorRamp brownRamp = new()
            {
                FromColor = colorLight,
                ToColor = colorDark
            };

            CIMMultipartColorRamp multiPartColorRamp = new()
            {
                ColorRamps =
                [
                    brownRamp
                ]
            };
            return multiPartColorRamp;
        }

        /// <summary>
        /// Passes the dataset's local path and the level count as text to the BuildPyramids
        /// geoprocessing tool, and awaits it.
        /// </summary>
        private async Task BuildPyramids(RasterDataset rasterDataset, int pyramidLevels)
        {
            var path = rasterDataset.GetPath().LocalPath;
            var parameters = Geoprocessing.MakeValueArray(path, pyramidLevels.ToString());

            await Geoprocessing.ExecuteToolAsync("management.BuildPyramids", parameters);
        }

        private async Task Delete(string datasetPath)
        {
            var parameters = Geoprocessing.MakeValueArray(datasetPath);
            await Geoprocessing.ExecuteToolAsync("management.Delete", parameters);
        }

        private void ValidateRasterProperties(string directoryPath)
        {
            // Every top-level .tif is opened and its properties are read. The first one serves as
            // the template that the others must match.
            var rasterFileNames = Directory.GetFiles(directoryPath, "*.tif", SearchOption.TopDirectoryOnly).Select(p => Path.GetFileName(p)).ToList();
            List<FogProRasterProperties> allRasterProperties = [];
            foreach (var rasterFileName in rasterFileNames)
            {
                using (RasterDataset rasterDataset = RasterDatasetHelper.GetRasterDatasetFromTifFile(directoryPath, rasterFileName))
                using (Raster raster = rasterDataset.CreateFullRaster())
                {
                    var rasterProperties = RasterDatasetHelper.GetRasterProperties(raster);
                    allRasterProperties.Add(rasterProperties);
                }
            }
            if (allRasterProperties.Count == 0)
                return;
            var rasterPropertiesTemplate = allRasterProperties.First();
            foreach (var rasterProperties in allRasterProperties)
            {
                if (rasterProperties == rasterPropertiesTemplate)
                    continue;   // Das "Template" muss nicht gegen sich selbst getestet werden.
                // The checks run in this order, so a pixel-type error is reported before
                // non-square cells, and non-square cells before a mismatch with the template.
                if (rasterProperties.RasterPixelType != RasterPixelType.DOUBLE && rasterProperties.RasterPixelType != RasterPixelType.FLOAT)
                    throw new ValidationException(Properties.Resources.AlleRasterMuessenVomTypDoubleOderFloatSein);
                else if (rasterProperties.CellSizeX != rasterProperties.CellSizeY)
                    throw new ValidationException(Properties.Resources.DieRasterMuessenDieselbeZellgroesseInXundYRichtungHaben);
                else if (CheckProperties(rasterPropertiesTemplate, rasterProperties) == false)
                    throw new ValidationException(Properties.Resources.DieRasterPassenNichtAlsKachelnZusammenAufgrundIhrerDimensionenOderZellgroesse);
            }
        }

        private bool CheckProperties(FogProRasterProperties template, FogProRasterProperties test)
        {
            // A tile matches when its cell size in X and Y and its pixel type equal the
            // template's.
            return test.CellSizeX == template.CellSizeX
                && test.CellSizeY == template.CellSizeY
                && test.RasterPixelType == template.RasterPixelType;
        }
    }
}
