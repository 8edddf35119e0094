/*
 * Creates raster datasets in a geodatabase with two geoprocessing tools: Create Raster Dataset
 * produces an empty raster, and Mosaic To New Raster merges input raster files into one. Each
 * public method builds a private tool object derived from FogProGeoprocessingTool<RasterDataset>.
 * It passes the output geodatabase and name to the base constructor and supplies only the tool
 * name and parameter list. Both tools then run through the base Execute with
 * GPExecuteToolFlags.None. GetPixelTypeString maps the SDK pixel enum to the keyword both
 * parameter lists need.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using FogProModule.Common.ProgressBars;

namespace FogProModule.Common.GeoprocessingMethods
{
    internal static class ManagementRasterDataset
    {

        /* Prepared GPTool-Methods */

        /// <summary>
        /// Geoprocessing tool: Create Raster Dataset
        /// </summary>
        public static async Task<RasterDataset> CreateRasterDataset(Geodatabase outputGdb, string rasterName, double cellSize, RasterPixelType rasterPixelType, SpatialReference spatialReference)
        {
            var t = new CreateRasterDatasetTool(outputGdb, rasterName, cellSize, rasterPixelType, spatialReference);
            // No progressor is passed, so the tool gets its default of null.
            return await t.Execute(GPExecuteToolFlags.None);
        }


        /// <summary>
        /// Geoprocessing tool: Mosaic to new Raster
        /// </summary>
        public static async Task<RasterDataset> MosaicToNewRaster(List<string> inputRasterFilePaths, Geodatabase outputGdb, string rasterName, RasterPixelType rasterPixelType, SpatialReference spatialReference)
        {
            var t = new MosaicToNewRasterTool(inputRasterFilePaths, outputGdb, rasterName, rasterPixelType, spatialReference);
            return await t.Execute(GPExecuteToolFlags.None);
        }


        /// <summary>
        /// Auxiliary method for obtaining the pixel type string
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static string GetPixelTypeString(RasterPixelType pixelType)
        {
            // Any pixel type not listed here throws before the tool is run.
            return pixelType switch
            {
                RasterPixelType.UBIT => "1_BIT",
                RasterPixelType.U2BIT => "2_BIT",
                RasterPixelType.U4BIT => "4_BIT",
                RasterPixelType.U8BIT => "8_BIT_UNSIGNED",
                RasterPixelType.S8BIT => "8_BIT_SIGNED",
                RasterPixelType.U16BIT => "16_BIT_UNSIGNED",
                RasterPixelType.S16BIT => "16_BIT_SIGNED",
                RasterPixelType.U32BIT => "32_BIT_UNSIGNED",
                RasterPixelType.S32BIT => "32_BIT_SIGNED",
                RasterPixelType.F32BIT => "32_BIT_FLOAT",
                RasterPixelType.F64BIT => "64_BIT",
                _ => throw new ArgumentOutOfRangeException(nameof(pixelType), pixelType, null)
            };
        }

        /// <summary>
        /// Wraps management.CreateRasterDataset, producing an empty raster with a single band.
        /// </summary>
        private class CreateRasterDatasetTool : FogProGeoprocessingTool<RasterDataset>
        {
            private readonly Geodatabase _outputGdb;
            private readonly string _rasterName;
            private readonly double _cellSize;
            private readonly RasterPixelType _pixelType;
            private readonly SpatialReference _spatialReference;

            /// <summary>
            /// The output geodatabase and raster name go to the base constructor as well as into
            /// fields here, because GetParameters needs them too.
            /// </summary>
            public CreateRasterDatasetTool(Geodatabase outputGdb, string rasterName, double cellSize, RasterPixelType pixelType, SpatialReference spatialReference, IFogProProgressor? progressor = null) : base(outputGdb, rasterName, progressor)
            {
                _outputGdb = outputGdb;
                _rasterName = rasterName;
                _cellSize = cellSize;
                _pixelType = pixelType;
                _spatialReference = spatialReference;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                // LocalPath turns the geodatabase URI into the file system path string the tool
                // expects.
                var outputPath = _outputGdb.GetPath().LocalPath;
                var pixelTypeString = GetPixelTypeString(_pixelType);

                // Arguments are positional: output path, name, cell size, pixel type, and the
                // spatial reference as WKT. They are followed by one band, an empty configuration
                // keyword, bilinear pyramids, 128 by 128 tiles, no compression and an empty
                // pyramid origin.
                return Geoprocessing.MakeValueArray(outputPath,
                                                _rasterName,
                                                _cellSize,
                                                pixelTypeString,
                                                _spatialReference.Wkt,
                                                1,
                                                "",
                                                "PYRAMIDS -1 BILINEAR STANDARD",
                                                "128 128",
                                                "NONE",
                                                "");
            }

            protected override string ToolName => "management.CreateRasterDataset";
        }

        /// <summary>
        /// Wraps management.MosaicToNewRaster, which merges the listed raster files into one new
        /// single-band raster in the geodatabase.
        /// </summary>
        private class MosaicToNewRasterTool : FogProGeoprocessingTool<RasterDataset>
        {
            private readonly List<string> _inputRasterFilePaths;
            private readonly Geodatabase _outputGeodatabase;
            private readonly string _outputName;
            private readonly RasterPixelType _rasterPixelType;
            private readonly SpatialReference _spatialReference;

            public MosaicToNewRasterTool(List<string> inputRasterFilePaths,
                Geodatabase outputGeodatabase,
                string outputName,
                RasterPixelType rasterPixelType,
                SpatialReference spatialReference,
                IFogProProgressor? progressor = null
            ) : base(outputGeodatabase, outputName, progressor)
            {
                _inputRasterFilePaths = inputRasterFilePaths;
                _outputGeodatabase = outputGeodatabase;
                _outputName = outputName;
                _rasterPixelType = rasterPixelType;
                _spatialReference = spatialReference;
            }

            protected override IReadOnlyList<string> GetParameters()
            {
                var outputGdbPath = _outputGeodatabase.GetPath().LocalPath;
                // For example, ["a.tif", "b.tif"] becomes "a.tif;b.tif"; an empty list gives an
                // empty string.
                var fileNames = string.Join(";", _inputRasterFilePaths);
                var pixelType = GetPixelTypeString(_rasterPixelType);
                // A positive Wkid is passed as its code, e.g. 25832 becomes "25832". A reference
                // with Wkid 0, such as a custom one, falls back to its full WKT.
                var sr = _spatialReference.Wkid > 0 ? _spatialReference.Wkid.ToString() : _spatialReference.Wkt;

                // The null in the cell size position leaves the cell size to the tool's own
                // default; the final 1 is the band count.
                return Geoprocessing.MakeValueArray(
                                             fileNames,
                                             outputGdbPath,
                                             _outputName,
                                             sr,
                                             pixelType,
                                             null,
                                             1);
            }

            /// <summary>
            /// This name, together with the parameters above, is what the base class hands to the
            /// geoprocessing engine.
            /// </summary>
            protected override string ToolName => "management.MosaicToNewRaster";
        }
    }
}
