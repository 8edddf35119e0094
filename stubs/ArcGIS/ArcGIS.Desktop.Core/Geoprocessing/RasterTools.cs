// Stands in for the raster tools of ArcGIS Pro that 003 runs (conversion.RasterToPolygon, management.Clip, CreateRasterDataset, MosaicToNewRaster) on the GeoTIFF rasters of the stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using BitMiracle.LibTiff.Classic;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Prepared;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;
using Envelope = ArcGIS.Core.Geometry.Envelope;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    internal static class RasterTools
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>The cells of the first band of a raster, with its grid.</summary>
        private sealed class Grid
        {
            public int Width;
            public int Height;
            public double XMin;
            public double YMax;
            public double CellX;
            public double CellY;
            public SpatialReference SpatialReference;
            public RasterPixelType PixelType;
            public double? NoData;
            public double?[,] Values;

            public double XMax => XMin + Width * CellX;

            public double YMin => YMax - Height * CellY;
        }

        /// <summary>conversion.RasterToPolygon: in_raster, out_polygon_features[, simplify, raster_field, create_multipart_features, max_vertices_per_feature]. One polygon feature per cell value (per connected part for SINGLE_OUTER_PART), with Id and gridcode.</summary>
        public static void RasterToPolygon(GPTool tool)
        {
            var grid = Read(tool.Arg(0));
            if (grid.PixelType == RasterPixelType.F32 || grid.PixelType == RasterPixelType.F64)
            {
                throw new InvalidOperationException("The input raster must be of integer type.");
            }
            // Any value other than SINGLE_OUTER_PART, including an empty one, gives multipart
            // features here, whereas ArcGIS Pro uses SINGLE_OUTER_PART as the default, so an
            // omitted argument gives single-part features there.
            bool multipart = !tool.Arg(4).Equals("SINGLE_OUTER_PART", StringComparison.OrdinalIgnoreCase);
            var cellsByValue = new SortedDictionary<long, List<NtsGeometry>>();
            // The simplify and max_vertices_per_feature arguments are not read: polygons keep the
            // cell edges as stair steps and are never split by vertex count, unlike ArcGIS Pro,
            // whose default SIMPLIFY smooths the edges.
            for (int row = 0; row < grid.Height; row++)
            {
                int column = 0;
                while (column < grid.Width)
                {
                    var value = grid.Values[column, row];
                    int end = column + 1;
                    while (end < grid.Width && grid.Values[end, row] == value)
                    {
                        end++;
                    }
                    if (value.HasValue)
                    {
                        long key = (long)value.Value;
                        if (!cellsByValue.TryGetValue(key, out var runs))
                        {
                            cellsByValue[key] = runs = new List<NtsGeometry>();
                        }
                        double top = grid.YMax - row * grid.CellY;
                        runs.Add(Factory.ToGeometry(new NetTopologySuite.Geometries.Envelope(grid.XMin + column * grid.CellX, grid.XMin + end * grid.CellX, top - grid.CellY, top)));
                    }
                    column = end;
                }
            }
            var fields = new List<FieldDescription> { new FieldDescription("Id", FieldType.Integer), new FieldDescription("gridcode", FieldType.Integer) };
            using var output = tool.CreateOutput(tool.Arg(1), GeometryType.Polygon, grid.SpatialReference, fields);
            var rows = new List<(NtsGeometry, IDictionary<string, object>)>();
            foreach (var entry in cellsByValue)
            {
                var shape = VectorTools.UnionAll(entry.Value);
                var parts = multipart ? new List<NtsGeometry> { shape } : GPTool.Flatten(shape).ToList();
                foreach (var part in parts)
                {
                    rows.Add((part, new Dictionary<string, object> { ["Id"] = rows.Count + 1, ["gridcode"] = entry.Key }));
                }
            }
            GPTool.Insert(output, rows);
        }

        /// <summary>
        /// management.Clip: in_raster, rectangle ("xmin ymin xmax ymax" or "#"), out_raster, in_template_dataset, nodata_value,
        /// clipping_geometry (ClippingGeometry: cells outside the features become no data), maintain_clipping_extent.
        /// The output covers the input's cells inside the template's extent.
        /// </summary>
        public static void Clip(GPTool tool)
        {
            var grid = Read(tool.Arg(0));
            var window = new NetTopologySuite.Geometries.Envelope(grid.XMin, grid.XMax, grid.YMin, grid.YMax);
            var rectangle = tool.Arg(1).Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(t => double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
            NtsGeometry clipShape = null;
            if (tool.Arg(3).Length > 0)
            {
                using var clip = tool.OpenFeatureClass(tool.Arg(3));
                clipShape = VectorTools.UnionAll(GPTool.ReadFeatures(clip).Where(r => r.Shape != null).Select(r => r.Shape));
                window = window.Intersection(clipShape.EnvelopeInternal);
            }
            else if (rectangle.Length == 4 && rectangle.All(v => !double.IsNaN(v)))
            {
                window = window.Intersection(new NetTopologySuite.Geometries.Envelope(rectangle[0], rectangle[2], rectangle[1], rectangle[3]));
            }
            if (window.IsNull || window.Width <= 0 || window.Height <= 0)
            {
                throw new InvalidOperationException("The clip extent does not overlap the raster.");
            }
            // maintain_clipping_extent (argument 6) is not read: the output is always snapped to
            // whole input cells, as with NO_MAINTAIN_EXTENT, unlike ArcGIS Pro, which with
            // MAINTAIN_EXTENT adjusts the cells so the output matches the clip extent exactly.
            int firstColumn = (int)Math.Floor((window.MinX - grid.XMin) / grid.CellX + 1e-9);
            int lastColumn = (int)Math.Ceiling((window.MaxX - grid.XMin) / grid.CellX - 1e-9);
            int firstRow = (int)Math.Floor((grid.YMax - window.MaxY) / grid.CellY + 1e-9);
            int lastRow = (int)Math.Ceiling((grid.YMax - window.MinY) / grid.CellY - 1e-9);
            bool byGeometry = clipShape != null && tool.Arg(5).Equals("ClippingGeometry", StringComparison.OrdinalIgnoreCase);
            var prepared = byGeometry ? PreparedGeometryFactory.Prepare(clipShape) : null;
            double? noData = tool.Arg(4).Length > 0 && double.TryParse(tool.Arg(4), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : grid.NoData;
            var result = new Grid
            {
                Width = lastColumn - firstColumn,
                Height = lastRow - firstRow,
                XMin = grid.XMin + firstColumn * grid.CellX,
                YMax = grid.YMax - firstRow * grid.CellY,
                CellX = grid.CellX,
                CellY = grid.CellY,
                SpatialReference = grid.SpatialReference,
                PixelType = grid.PixelType,
                NoData = noData,
            };
            result.Values = new double?[result.Width, result.Height];
            for (int x = 0; x < result.Width; x++)
            {
                for (int y = 0; y < result.Height; y++)
                {
                    var value = grid.Values[firstColumn + x, firstRow + y];
                    if (value.HasValue && prepared != null)
                    {
                        var center = Factory.CreatePoint(new Coordinate(result.XMin + (x + 0.5) * result.CellX, result.YMax - (y + 0.5) * result.CellY));
                        if (!prepared.Intersects(center))
                        {
                            value = null;
                        }
                    }
                    result.Values[x, y] = value;
                }
            }
            Write(tool, tool.Arg(2), result);
        }

        /// <summary>management.CreateRasterDataset: out_path, out_name, cellsize, pixel_type, raster_spatial_reference, number_of_bands, ... An empty raster of one cell.</summary>
        public static void CreateRasterDataset(GPTool tool)
        {
            double cellSize = tool.ArgDouble(2, 1);
            if (cellSize <= 0)
            {
                throw new InvalidOperationException("The cell size must be greater than zero.");
            }
            // number_of_bands is not read and the raster always has one band, and an empty pixel
            // type throws in ParsePixelType, unlike ArcGIS Pro, which creates the given number of
            // bands and defaults the pixel type to 8_BIT_UNSIGNED.
            var grid = new Grid
            {
                Width = 1,
                Height = 1,
                XMin = 0,
                YMax = cellSize,
                CellX = cellSize,
                CellY = cellSize,
                SpatialReference = ManagementTools.ParseSpatialReference(tool.Arg(4)),
                PixelType = ParsePixelType(tool.Arg(3)),
                Values = new double?[1, 1],
            };
            Write(tool, Path.Combine(GPTool.NormalizePath(tool.Arg(0)), tool.Arg(1)), grid);
        }

        /// <summary>
        /// management.MosaicToNewRaster: input_rasters ("a;b;..."), output_location, raster_dataset_name_with_extension,
        /// coordinate_system_for_the_raster, pixel_type, cellsize, number_of_bands[, mosaic_method]. The cells of all inputs on
        /// one grid over their joint extent (cell size of the first input unless given); where inputs overlap the last one wins
        /// (FIRST: the first one).
        /// </summary>
        public static void MosaicToNewRaster(GPTool tool)
        {
            var inputs = tool.ArgPaths(0).Select(Read).ToList();
            if (inputs.Count == 0)
            {
                throw new InvalidOperationException("MosaicToNewRaster needs input rasters.");
            }
            double cell = tool.ArgDouble(5, inputs[0].CellX);
            double xMin = inputs.Min(g => g.XMin), xMax = inputs.Max(g => g.XMax), yMin = inputs.Min(g => g.YMin), yMax = inputs.Max(g => g.YMax);
            var result = new Grid
            {
                Width = Math.Max(1, (int)Math.Ceiling((xMax - xMin) / cell - 1e-9)),
                Height = Math.Max(1, (int)Math.Ceiling((yMax - yMin) / cell - 1e-9)),
                XMin = xMin,
                YMax = yMax,
                CellX = cell,
                CellY = cell,
                SpatialReference = ManagementTools.ParseSpatialReference(tool.Arg(3)) ?? inputs[0].SpatialReference,
                PixelType = tool.Arg(4).Length > 0 ? ParsePixelType(tool.Arg(4)) : inputs[0].PixelType,
                NoData = inputs[0].NoData,
            };
            result.Values = new double?[result.Width, result.Height];
            // Only FIRST changes the order; other mosaic methods such as BLEND, MEAN, MINIMUM,
            // MAXIMUM or SUM act like LAST here, unlike ArcGIS Pro, which combines the overlapping
            // cells by them; number_of_bands is not read either.
            var order = tool.Arg(7).Equals("FIRST", StringComparison.OrdinalIgnoreCase) ? Enumerable.Reverse(inputs) : inputs;
            foreach (var input in order)
            {
                for (int x = 0; x < input.Width; x++)
                {
                    for (int y = 0; y < input.Height; y++)
                    {
                        var value = input.Values[x, y];
                        if (!value.HasValue)
                        {
                            continue;
                        }
                        int column = (int)Math.Floor((input.XMin + (x + 0.5) * input.CellX - result.XMin) / cell);
                        int row = (int)Math.Floor((result.YMax - (input.YMax - (y + 0.5) * input.CellY)) / cell);
                        if (column >= 0 && row >= 0 && column < result.Width && row < result.Height)
                        {
                            result.Values[column, row] = value;
                        }
                    }
                }
            }
            Write(tool, Path.Combine(GPTool.NormalizePath(tool.Arg(1)), tool.Arg(2)), result);
        }

        private static RasterPixelType ParsePixelType(string text) => text.ToUpperInvariant() switch
        {
            "1_BIT" => RasterPixelType.UBIT,
            "2_BIT" => RasterPixelType.U2BIT,
            "4_BIT" => RasterPixelType.U4BIT,
            "8_BIT_UNSIGNED" => RasterPixelType.U8,
            "8_BIT_SIGNED" => RasterPixelType.S8,
            "16_BIT_UNSIGNED" => RasterPixelType.U16,
            "16_BIT_SIGNED" => RasterPixelType.S16,
            "32_BIT_UNSIGNED" => RasterPixelType.U32,
            "32_BIT_SIGNED" => RasterPixelType.S32,
            "32_BIT_FLOAT" => RasterPixelType.F32,
            "64_BIT" => RasterPixelType.F64,
            _ => throw new InvalidOperationException("The pixel type " + text + " is not valid."),
        };

        /// <summary>
        /// Only band 0 is read, so Clip and MosaicToNewRaster write one-band outputs, unlike ArcGIS
        /// Pro, which keeps the bands of a multiband input.
        /// </summary>
        private static Grid Read(string path)
        {
            var dataset = ItemFactory.OpenDataset(GPTool.NormalizePath(path)) as RasterDataset
                ?? throw new InvalidOperationException("The input " + path + " is no raster.");
            using (dataset)
            {
                var raster = dataset.CreateFullRaster();
                var extent = raster.GetExtent();
                var grid = new Grid
                {
                    Width = raster.GetWidth(),
                    Height = raster.GetHeight(),
                    XMin = extent.XMin,
                    YMax = extent.YMax,
                    CellX = raster.GetMeanCellSize().Item1,
                    CellY = raster.GetMeanCellSize().Item2,
                    SpatialReference = raster.GetSpatialReference(),
                    PixelType = raster.GetPixelType(),
                    NoData = raster.GetNoDataValue() is Array noData && noData.Length > 0 ? Convert.ToDouble(noData.GetValue(0), CultureInfo.InvariantCulture) : (double?)null,
                };
                grid.Values = new double?[grid.Width, grid.Height];
                for (int x = 0; x < grid.Width; x++)
                {
                    for (int y = 0; y < grid.Height; y++)
                    {
                        var value = raster.GetPixelValue(0, x, y);
                        grid.Values[x, y] = value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    }
                }
                return grid;
            }
        }

        /// <summary>
        /// Saves the cells as a raster dataset at the path (in a geodatabase, or as a GeoTIFF file in a folder): a one-cell
        /// TIFF of the pixel type is made in a scratch folder, resized, filled and saved under the output name.
        /// </summary>
        private static void Write(GPTool tool, string outputPath, Grid grid)
        {
            outputPath = GPTool.NormalizePath(outputPath);
            string folder = Path.GetDirectoryName(outputPath);
            string scratch = Path.Combine(Path.GetTempPath(), "gp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scratch);
            try
            {
                WriteOneCellTiff(Path.Combine(scratch, "template.tif"), grid.PixelType);
                using var scratchStore = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(scratch), FileSystemDatastoreType.Raster));
                using var template = scratchStore.OpenDataset<RasterDataset>("template.tif");
                var raster = template.CreateFullRaster();
                raster.SetWidth(grid.Width);
                raster.SetHeight(grid.Height);
                raster.SetExtent(EnvelopeBuilderEx.CreateEnvelope(grid.XMin, grid.YMin, grid.XMax, grid.YMax, grid.SpatialReference));
                raster.SetNoDataValue(grid.NoData);
                var cursor = raster.CreateCursor(grid.Width, grid.Height);
                var block = cursor.Current;
                var values = block.GetPixelData(0, true);
                var elementType = values.GetType().GetElementType();
                int maskRow = (grid.Width + 7) / 8;
                var mask = new byte[maskRow * grid.Height];
                for (int x = 0; x < grid.Width; x++)
                {
                    for (int y = 0; y < grid.Height; y++)
                    {
                        var value = grid.Values[x, y];
                        if (value.HasValue)
                        {
                            values.SetValue(Convert.ChangeType(elementType == typeof(float) || elementType == typeof(double) ? value.Value : Math.Round(value.Value), elementType, CultureInfo.InvariantCulture), x, y);
                            mask[y * maskRow + x / 8] |= (byte)(1 << (7 - x % 8));
                        }
                    }
                }
                block.SetPixelData(0, values);
                block.SetNoDataMask(0, mask);
                raster.Write(0, 0, block);
                string name = Path.GetFileName(outputPath);
                RasterDataset saved;
                if (ItemFactory.IsGeodatabase(folder))
                {
                    using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(folder)));
                    saved = raster.SaveAs(name.EndsWith(".tif", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(name) : name, gdb, "GRID");
                }
                else
                {
                    Directory.CreateDirectory(folder);
                    using var store = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(folder), FileSystemDatastoreType.Raster));
                    saved = raster.SaveAs(name, store, "TIFF");
                }
                tool.Outputs.Add(saved.GetPath().LocalPath);
                saved.Dispose();
                raster.Dispose();
            }
            finally
            {
                Directory.Delete(scratch, recursive: true);
            }
        }

        /// <summary>A TIFF of one cell of the pixel type, for the raster stand-in to read as a template.</summary>
        private static void WriteOneCellTiff(string path, RasterPixelType pixelType)
        {
            var (bits, format) = pixelType switch
            {
                RasterPixelType.UBIT => (1, SampleFormat.UINT),
                RasterPixelType.U2BIT => (2, SampleFormat.UINT),
                RasterPixelType.U4BIT => (4, SampleFormat.UINT),
                RasterPixelType.U8 => (8, SampleFormat.UINT),
                RasterPixelType.S8 => (8, SampleFormat.INT),
                RasterPixelType.U16 => (16, SampleFormat.UINT),
                RasterPixelType.S16 => (16, SampleFormat.INT),
                RasterPixelType.U32 => (32, SampleFormat.UINT),
                RasterPixelType.S32 => (32, SampleFormat.INT),
                RasterPixelType.F32 => (32, SampleFormat.IEEEFP),
                _ => (64, SampleFormat.IEEEFP),
            };
            using var tiff = Tiff.Open(path, "w") ?? throw new IOException("The file " + path + " cannot be written.");
            tiff.SetField(TiffTag.IMAGEWIDTH, 1);
            tiff.SetField(TiffTag.IMAGELENGTH, 1);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            tiff.SetField(TiffTag.BITSPERSAMPLE, bits);
            tiff.SetField(TiffTag.SAMPLEFORMAT, format);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            tiff.SetField(TiffTag.ROWSPERSTRIP, 1);
            tiff.WriteScanline(new byte[Math.Max(1, bits / 8)], 0);
            tiff.WriteDirectory();
        }
    }
}
