// Stands in for the host's internal raster store: the cells of a raster in memory, typed by pixel type, read from and written to GeoTIFF with LibTiff.NET.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;

namespace ArcGIS.Core.Data.Raster
{
    using ArcGIS.Core.Geometry;

    /// <summary>The cells of a raster (band by band, row by row) with their validity.</summary>
    internal sealed class RasterData
    {
        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Bands { get; set; } = 1;

        public RasterPixelType PixelType { get; set; }

        /// <summary>The no-data value, or null if the raster has none.</summary>
        public double? NoData { get; set; }

        public double XMin { get; set; }

        public double YMin { get; set; }

        public double XMax { get; set; }

        public double YMax { get; set; }

        public SpatialReference SpatialReference { get; set; }

        public double[] Values { get; private set; } = new double[0];

        public bool[] Valid { get; private set; } = new bool[0];

        /// <summary>Sets the size; every cell is then no data.</summary>
        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
            Values = new double[Bands * width * height];
            Valid = new bool[Values.Length];
        }

        public int Index(int band, int x, int y) => (band * Height + y) * Width + x;

        public Type ClrType => ClrTypeOf(PixelType);

        public static Type ClrTypeOf(RasterPixelType type)
        {
            switch (type)
            {
                case RasterPixelType.S8:
                    return typeof(sbyte);
                case RasterPixelType.U16:
                    return typeof(ushort);
                case RasterPixelType.S16:
                    return typeof(short);
                case RasterPixelType.U32:
                    return typeof(uint);
                case RasterPixelType.S32:
                    return typeof(int);
                case RasterPixelType.F32:
                    return typeof(float);
                case RasterPixelType.F64:
                    return typeof(double);
                default:
                    return typeof(byte);
            }
        }

        /// <summary>A value as the pixel type's CLR type.</summary>
        public object Typed(double value) => Convert.ChangeType(value, ClrType, CultureInfo.InvariantCulture);

        /// <summary>The no-data value used when saving: the set one, or the lowest (signed) or highest (unsigned) value of the type.</summary>
        public double NoDataForSaving
        {
            get
            {
                if (NoData.HasValue)
                {
                    return NoData.Value;
                }
                switch (PixelType)
                {
                    case RasterPixelType.S8:
                        return sbyte.MinValue;
                    case RasterPixelType.S16:
                        return short.MinValue;
                    case RasterPixelType.S32:
                        return int.MinValue;
                    case RasterPixelType.U16:
                        return ushort.MaxValue;
                    case RasterPixelType.U32:
                        return uint.MaxValue;
                    case RasterPixelType.F32:
                        return -float.MaxValue;
                    case RasterPixelType.F64:
                        return -double.MaxValue;
                    case RasterPixelType.UBIT:
                    case RasterPixelType.U2BIT:
                    case RasterPixelType.U4BIT:
                        return 0;
                    default:
                        return byte.MaxValue;
                }
            }
        }

        public static RasterData Read(string path) => GeoTiff.Read(path);

        public void Write(string path) => GeoTiff.Write(path, this);
    }

    /// <summary>GeoTIFF reading and writing (strips or tiles, contiguous samples).</summary>
    internal static class GeoTiff
    {
        private const int ModelTypeKey = 1024;
        private const int RasterTypeKey = 1025;
        private const int CitationKey = 1026;
        private const int GeographicTypeKey = 2048;
        private const int ProjectedTypeKey = 3072;

        private static readonly Tiff.TiffExtendProc ParentExtender;

        /// <summary>Makes the GeoTIFF and GDAL tags known to LibTiff.NET.</summary>
        static GeoTiff()
        {
            ParentExtender = Tiff.SetTagExtender(ExtendTags);
        }

        private static void ExtendTags(Tiff tiff)
        {
            var info = new[]
            {
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELPIXELSCALETAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelPixelScale"),
                new TiffFieldInfo(TiffTag.GEOTIFF_MODELTIEPOINTTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "ModelTiepoint"),
                new TiffFieldInfo(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, -1, -1, TiffType.SHORT, FieldBit.Custom, true, true, "GeoKeyDirectory"),
                new TiffFieldInfo(TiffTag.GEOTIFF_GEODOUBLEPARAMSTAG, -1, -1, TiffType.DOUBLE, FieldBit.Custom, true, true, "GeoDoubleParams"),
                new TiffFieldInfo(TiffTag.GEOTIFF_GEOASCIIPARAMSTAG, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "GeoAsciiParams"),
                new TiffFieldInfo(TiffTag.GDAL_NODATA, -1, -1, TiffType.ASCII, FieldBit.Custom, true, false, "GDALNoData"),
            };
            tiff.MergeFieldInfo(info, info.Length);
            ParentExtender?.Invoke(tiff);
        }

        public static RasterData Read(string path)
        {
            using var tiff = Tiff.Open(path, "r") ?? throw new IOException("The file " + path + " is not a TIFF file.");
            int width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int samples = tiff.GetField(TiffTag.SAMPLESPERPIXEL)?[0].ToInt() ?? 1;
            int bits = tiff.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 8;
            var format = (SampleFormat)(tiff.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? (int)SampleFormat.UINT);
            var data = new RasterData { Bands = samples, PixelType = PixelTypeOf(bits, format) };
            data.Resize(width, height);

            var noData = tiff.GetField(TiffTag.GDAL_NODATA);
            if (noData != null && double.TryParse(NoDataText(noData), NumberStyles.Float, CultureInfo.InvariantCulture, out double nd))
            {
                data.NoData = nd;
            }
            ReadGeoreference(tiff, data);

            int bytesPerSample = Math.Max(bits / 8, 1);
            if (tiff.IsTiled())
            {
                int tileWidth = tiff.GetField(TiffTag.TILEWIDTH)[0].ToInt();
                int tileHeight = tiff.GetField(TiffTag.TILELENGTH)[0].ToInt();
                var buffer = new byte[tiff.TileSize()];
                for (int ty = 0; ty < height; ty += tileHeight)
                {
                    for (int tx = 0; tx < width; tx += tileWidth)
                    {
                        tiff.ReadTile(buffer, 0, tx, ty, 0, 0);
                        for (int y = 0; y < tileHeight && ty + y < height; y++)
                        {
                            for (int x = 0; x < tileWidth && tx + x < width; x++)
                            {
                                for (int b = 0; b < samples; b++)
                                {
                                    int offset = ((y * tileWidth + x) * samples + b) * bytesPerSample;
                                    Store(data, b, tx + x, ty + y, Decode(buffer, offset, bits, format));
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                var line = new byte[tiff.ScanlineSize()];
                for (int y = 0; y < height; y++)
                {
                    tiff.ReadScanline(line, y);
                    for (int x = 0; x < width; x++)
                    {
                        for (int b = 0; b < samples; b++)
                        {
                            double value = bits < 8 ? SubByte(line, x * samples + b, bits) : Decode(line, (x * samples + b) * bytesPerSample, bits, format);
                            Store(data, b, x, y, value);
                        }
                    }
                }
            }
            return data;
        }

        private static void Store(RasterData data, int band, int x, int y, double value)
        {
            int i = data.Index(band, x, y);
            data.Values[i] = value;
            data.Valid[i] = !(data.NoData.HasValue && (value == data.NoData.Value || (double.IsNaN(value) && double.IsNaN(data.NoData.Value))));
        }

        private static string NoDataText(FieldValue[] field)
        {
            string text = field.Length > 1 ? field[1].ToString() : field[0].ToString();
            return text.Trim('\0', ' ');
        }

        public static void Write(string path, RasterData data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            int bits = BitsOf(data.PixelType);
            var format = FormatOf(data.PixelType);
            double noData = data.NoDataForSaving;
            using var tiff = Tiff.Open(path, "w") ?? throw new IOException("The file " + path + " cannot be written.");
            tiff.SetField(TiffTag.IMAGEWIDTH, data.Width);
            tiff.SetField(TiffTag.IMAGELENGTH, data.Height);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, data.Bands);
            tiff.SetField(TiffTag.BITSPERSAMPLE, bits);
            tiff.SetField(TiffTag.SAMPLEFORMAT, format);
            tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            tiff.SetField(TiffTag.COMPRESSION, Compression.NONE);
            tiff.SetField(TiffTag.ROWSPERSTRIP, 1);
            tiff.SetField(TiffTag.GDAL_NODATA, noData.ToString("R", CultureInfo.InvariantCulture));
            WriteGeoreference(tiff, data);

            int bytesPerSample = Math.Max(bits / 8, 1);
            var line = new byte[bits < 8 ? (data.Width * data.Bands * bits + 7) / 8 : data.Width * data.Bands * bytesPerSample];
            for (int y = 0; y < data.Height; y++)
            {
                Array.Clear(line, 0, line.Length);
                for (int x = 0; x < data.Width; x++)
                {
                    for (int b = 0; b < data.Bands; b++)
                    {
                        int i = data.Index(b, x, y);
                        double value = data.Valid[i] ? data.Values[i] : noData;
                        if (bits < 8)
                        {
                            int bit = (x * data.Bands + b) * bits;
                            line[bit / 8] |= (byte)(((int)value & ((1 << bits) - 1)) << (8 - bits - bit % 8));
                        }
                        else
                        {
                            Encode(line, (x * data.Bands + b) * bytesPerSample, data.PixelType, value);
                        }
                    }
                }
                tiff.WriteScanline(line, y);
            }
            tiff.WriteDirectory();
        }

        private static void ReadGeoreference(Tiff tiff, RasterData data)
        {
            // Only ModelPixelScale and the first tie point set the extent here. A
            // ModelTransformation tag is not read, while the host also places rasters by that tag.
            var scale = tiff.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG);
            var tiepoint = tiff.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG);
            double sx = 1, sy = 1, originX = 0, originY = data.Height;
            if (scale != null && tiepoint != null)
            {
                double[] s = scale[1].ToDoubleArray();
                double[] t = tiepoint[1].ToDoubleArray();
                sx = s[0];
                sy = s[1];
                originX = t[3] - t[0] * sx;
                originY = t[4] + t[1] * sy;
            }
            data.XMin = originX;
            data.XMax = originX + data.Width * sx;
            data.YMax = originY;
            data.YMin = originY - data.Height * sy;

            var keys = tiff.GetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG);
            if (keys == null)
            {
                return;
            }
            short[] directory = keys[1].ToShortArray();
            string ascii = tiff.GetField(TiffTag.GEOTIFF_GEOASCIIPARAMSTAG)?[1].ToString();
            int wkid = 0;
            string wkt = null;
            for (int k = 4; k + 3 < directory.Length; k += 4)
            {
                int key = directory[k];
                int location = (ushort)directory[k + 1];
                int count = directory[k + 2];
                int value = (ushort)directory[k + 3];
                if ((key == ProjectedTypeKey || key == GeographicTypeKey) && location == 0 && value > 0 && value < 32767)
                {
                    wkid = value;
                }
                else if (key == CitationKey && location == (int)TiffTag.GEOTIFF_GEOASCIIPARAMSTAG && ascii != null && value + count <= ascii.Length)
                {
                    wkt = ascii.Substring(value, count).TrimEnd('|', '\0');
                }
            }
            if (wkid > 0 || !string.IsNullOrEmpty(wkt))
            {
                data.SpatialReference = wkid > 0 ? SpatialReferenceBuilder.CreateSpatialReference(wkid) : SpatialReferenceBuilder.CreateSpatialReference(wkt);
            }
        }

        private static void WriteGeoreference(Tiff tiff, RasterData data)
        {
            double sx = data.Width > 0 ? (data.XMax - data.XMin) / data.Width : 1;
            double sy = data.Height > 0 ? (data.YMax - data.YMin) / data.Height : 1;
            tiff.SetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG, 3, new[] { sx, sy, 0d });
            tiff.SetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG, 6, new[] { 0d, 0d, 0d, data.XMin, data.YMax, 0d });
            var sr = data.SpatialReference;
            var keys = new List<short>();
            string ascii = null;
            if (sr != null && sr.Wkid > 0 && sr.Wkid < 32767)
            {
                keys.AddRange(new short[] { ModelTypeKey, 0, 1, (short)(sr.IsGeographic ? 2 : 1) });
                keys.AddRange(new short[] { RasterTypeKey, 0, 1, 1 });
                keys.AddRange(new short[] { (short)(sr.IsGeographic ? GeographicTypeKey : ProjectedTypeKey), 0, 1, (short)sr.Wkid });
            }
            else if (sr != null && !string.IsNullOrEmpty(sr.Wkt))
            {
                ascii = sr.Wkt + "|";
                keys.AddRange(new short[] { ModelTypeKey, 0, 1, (short)(sr.IsGeographic ? 2 : 1) });
                keys.AddRange(new short[] { RasterTypeKey, 0, 1, 1 });
                keys.AddRange(new short[] { CitationKey, unchecked((short)TiffTag.GEOTIFF_GEOASCIIPARAMSTAG), (short)ascii.Length, 0 });
            }
            else
            {
                keys.AddRange(new short[] { RasterTypeKey, 0, 1, 1 });
            }
            var directory = new List<short> { 1, 1, 0, (short)(keys.Count / 4) };
            directory.AddRange(keys);
            tiff.SetField(TiffTag.GEOTIFF_GEOKEYDIRECTORYTAG, directory.Count, directory.ToArray());
            if (ascii != null)
            {
                tiff.SetField(TiffTag.GEOTIFF_GEOASCIIPARAMSTAG, ascii);
            }
        }

        private static RasterPixelType PixelTypeOf(int bits, SampleFormat format)
        {
            if (format == SampleFormat.IEEEFP)
            {
                return bits == 64 ? RasterPixelType.F64 : RasterPixelType.F32;
            }
            bool signed = format == SampleFormat.INT;
            switch (bits)
            {
                case 1:
                    return RasterPixelType.UBIT;
                case 2:
                    return RasterPixelType.U2BIT;
                case 4:
                    return RasterPixelType.U4BIT;
                case 16:
                    return signed ? RasterPixelType.S16 : RasterPixelType.U16;
                case 32:
                    return signed ? RasterPixelType.S32 : RasterPixelType.U32;
                default:
                    return signed ? RasterPixelType.S8 : RasterPixelType.U8;
            }
        }

        private static int BitsOf(RasterPixelType type)
        {
            switch (type)
            {
                case RasterPixelType.UBIT:
                    return 1;
                case RasterPixelType.U2BIT:
                    return 2;
                case RasterPixelType.U4BIT:
                    return 4;
                case RasterPixelType.U16:
                case RasterPixelType.S16:
                    return 16;
                case RasterPixelType.U32:
                case RasterPixelType.S32:
                case RasterPixelType.F32:
                    return 32;
                case RasterPixelType.F64:
                    return 64;
                default:
                    return 8;
            }
        }

        private static SampleFormat FormatOf(RasterPixelType type)
        {
            switch (type)
            {
                case RasterPixelType.S8:
                case RasterPixelType.S16:
                case RasterPixelType.S32:
                    return SampleFormat.INT;
                case RasterPixelType.F32:
                case RasterPixelType.F64:
                    return SampleFormat.IEEEFP;
                default:
                    return SampleFormat.UINT;
            }
        }

        private static double SubByte(byte[] line, int sampleIndex, int bits)
        {
            int bit = sampleIndex * bits;
            return (line[bit / 8] >> (8 - bits - bit % 8)) & ((1 << bits) - 1);
        }

        private static double Decode(byte[] buffer, int offset, int bits, SampleFormat format)
        {
            switch (format)
            {
                case SampleFormat.IEEEFP:
                    return bits == 64 ? BitConverter.ToDouble(buffer, offset) : BitConverter.ToSingle(buffer, offset);
                case SampleFormat.INT:
                    return bits == 32 ? BitConverter.ToInt32(buffer, offset) : bits == 16 ? BitConverter.ToInt16(buffer, offset) : (sbyte)buffer[offset];
                default:
                    return bits == 32 ? BitConverter.ToUInt32(buffer, offset) : bits == 16 ? BitConverter.ToUInt16(buffer, offset) : buffer[offset];
            }
        }

        private static void Encode(byte[] buffer, int offset, RasterPixelType type, double value)
        {
            var target = new Span<byte>(buffer, offset, buffer.Length - offset);
            switch (type)
            {
                case RasterPixelType.F64:
                    BitConverter.TryWriteBytes(target, value);
                    break;
                case RasterPixelType.F32:
                    BitConverter.TryWriteBytes(target, (float)value);
                    break;
                case RasterPixelType.S32:
                    BitConverter.TryWriteBytes(target, (int)value);
                    break;
                case RasterPixelType.U32:
                    BitConverter.TryWriteBytes(target, (uint)value);
                    break;
                case RasterPixelType.S16:
                    BitConverter.TryWriteBytes(target, (short)value);
                    break;
                case RasterPixelType.U16:
                    BitConverter.TryWriteBytes(target, (ushort)value);
                    break;
                case RasterPixelType.S8:
                    buffer[offset] = unchecked((byte)(sbyte)value);
                    break;
                default:
                    buffer[offset] = (byte)value;
                    break;
            }
        }
    }
}
