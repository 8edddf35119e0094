/*
 * Loads rain radar rasters from ESRI ASCII grid files and combines them into one accumulated
 * raster. RegenrasterRepository.Read selects the files of a period by the time in their names and
 * parses each one with ReadAsciiGrid. It can mask everything outside a cell window through Slice,
 * and it keeps the results in time order. GetCumulativeRaster then adds the loaded rasters cell by
 * cell into a new RadarRaster that takes its size, origin and window from the first one. The
 * colour ramp maps a fraction of the value range to a blue shade.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Evdania.Extran.Data.DataObjects
{
    /// <summary>
    /// One rain radar raster: rain depths (mm) per cell, indexed by column and row, row 0 in the south. Sliced: only the
    /// window MinRow..MaxRow / MinCol..MaxCol holds values (the rest is NoData).
    /// </summary>
    public class RadarRaster
    {
        /// <summary>
        /// Stored as [row, col]; the indexer takes the column first and swaps the order.
        /// </summary>
        private readonly double[,] _values;

        public RadarRaster(int rowCount, int colCount, double minX, double minY, double cellSize, double noData)
        {
            RowCount = rowCount;
            ColCount = colCount;
            MinX = minX;
            MinY = minY;
            CellSize = cellSize;
            NoData = noData;
            _values = new double[rowCount, colCount];
            // A new raster's window covers every cell, and Sliced stays false until Slice narrows
            // it.
            MinRow = 0;
            MaxRow = rowCount - 1;
            MinCol = 0;
            MaxCol = colCount - 1;
        }

        public int RowCount { get; }
        public int ColCount { get; }
        public double MinX { get; }
        public double MinY { get; }
        public double CellSize { get; }
        public double NoData { get; }
        /// <summary>
        /// Extent in map units; for example, 900 columns with a cell size of 1000 give a width of
        /// 900000.
        /// </summary>
        public double Width => ColCount * CellSize;
        public double Height => RowCount * CellSize;
        public int MinRow { get; internal set; }
        public int MaxRow { get; internal set; }
        public int MinCol { get; internal set; }
        public int MaxCol { get; internal set; }
        public bool Sliced { get; internal set; }

        /// <summary>The value of a cell, by column (x) and row (y).</summary>
        public double this[int col, int row]
        {
            get => _values[row, col];
            set => _values[row, col] = value;
        }
    }

    /// <summary>
    /// The rasters of a rain radar data set: one ESRI ASCII grid per interval in the directory,
    /// named by the start of the interval (yyyyMMddHHmm.asc). Read loads the rasters of a period,
    /// GetCumulativeRaster sums them.
    /// </summary>
    public class RegenrasterRepository
    {
        private const string FileTimeFormat = "yyyyMMddHHmm";
        private readonly string _directory;
        private readonly List<RadarRaster> _rasters = new List<RadarRaster>();

        public RegenrasterRepository(string directory)
        {
            _directory = directory;
        }

        public IReadOnlyList<RadarRaster> Rasters => _rasters;

        /// <summary>
        /// Loads the rasters with start time in [start, end); with a window (all four limits
        /// >= 0) only the window is kept, the rest becomes NoData.
        /// </summary>
        public void Read(DateTime start, DateTime end, int minCol, int maxCol, int minRow, int maxRow)
        {
            // The list is emptied before the directory check, so a failed call leaves no rasters
            // from an earlier one.
            _rasters.Clear();
            if (string.IsNullOrEmpty(_directory) || !Directory.Exists(_directory))
            {
                throw new DirectoryNotFoundException($"Regenraster-Verzeichnis nicht gefunden: {_directory}");
            }
            // Files whose name does not parse exactly as yyyyMMddHHmm are skipped without error.
            // The rest are kept when their time lies in the half-open range [start, end), and they
            // are ordered by that time.
            IEnumerable<(DateTime time, string file)> files = Directory.GetFiles(_directory, "*.asc")
                .Select(f => (ok: DateTime.TryParseExact(Path.GetFileNameWithoutExtension(f), FileTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t), time: t, file: f))
                .Where(x => x.ok && x.time >= start && x.time < end)
                .OrderBy(x => x.time)
                .Select(x => (x.time, x.file));
            // Any negative limit, or a maximum below its minimum, turns windowing off and keeps
            // the whole raster.
            bool window = minCol >= 0 && maxCol >= minCol && minRow >= 0 && maxRow >= minRow;
            foreach ((DateTime _, string file) in files)
            {
                RadarRaster raster = ReadAsciiGrid(file);
                if (window)
                {
                    // The maxima are clamped to the size of each file; if a minimum lies past the
                    // last row or column, every cell becomes NoData.
                    Slice(raster, minRow, Math.Min(maxRow, raster.RowCount - 1), minCol, Math.Min(maxCol, raster.ColCount - 1));
                }
                _rasters.Add(raster);
            }
        }

        /// <summary>The sum of all loaded rasters (NoData where any raster has NoData).</summary>
        public RadarRaster GetCumulativeRaster()
        {
            if (_rasters.Count == 0)
            {
                throw new InvalidOperationException("Keine Regenraster im gewählten Zeitraum.");
            }
            RadarRaster first = _rasters[0];
            RadarRaster sum = new RadarRaster(first.RowCount, first.ColCount, first.MinX, first.MinY, first.CellSize, first.NoData)
            {
                MinRow = first.MinRow, MaxRow = first.MaxRow, MinCol = first.MinCol, MaxCol = first.MaxCol, Sliced = first.Sliced
            };
            for (int row = 0; row < sum.RowCount; row++)
            {
                for (int col = 0; col < sum.ColCount; col++)
                {
                    // A cell becomes NoData as soon as one raster has NoData there; otherwise the
                    // values add up, e.g. 1.2 + 0.5 + 2.0 = 3.7 mm. Each raster is compared with
                    // its own NoData value, while the result uses the NoData value copied from the
                    // first raster.
                    double total = 0;
                    foreach (RadarRaster raster in _rasters)
                    {
                        double value = raster[col, row];
                        if (value == raster.NoData)
                        {
                            total = sum.NoData;
                            break;
                        }
                        total += value;
                    }
                    sum[col, row] = total;
                }
            }
            return sum;
        }

        /// <summary>
        /// Overwrites every cell outside the window with NoData in place and records the window, so
        /// later sums keep the masked cells as NoData.
        /// </summary>
        private static void Slice(RadarRaster raster, int minRow, int maxRow, int minCol, int maxCol)
        {
            for (int row = 0; row < raster.RowCount; row++)
            {
                for (int col = 0; col < raster.ColCount; col++)
                {
                    if (row < minRow || row > maxRow || col < minCol || col > maxCol)
                    {
                        raster[col, row] = raster.NoData;
                    }
                }
            }
            raster.MinRow = minRow;
            raster.MaxRow = maxRow;
            raster.MinCol = minCol;
            raster.MaxCol = maxCol;
            raster.Sliced = true;
        }

        /// <summary>Reads an ESRI ASCII grid (header ncols, nrows, xllcorner, yllcorner, cellsize, NODATA_value).</summary>
        public static RadarRaster ReadAsciiGrid(string path)
        {
            // Splitting with a null separator array breaks the text at any whitespace, so line
            // breaks and spacing in the file do not matter.
            string[] tokens = File.ReadAllText(path).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, double> header = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            int index = 0;
            // Header entries are read as name/value pairs while the token starts with a letter;
            // the first data value, which starts with a digit or a minus sign, ends the header.
            while (index + 1 < tokens.Length && char.IsLetter(tokens[index][0]))
            {
                header[tokens[index]] = double.Parse(tokens[index + 1], CultureInfo.InvariantCulture);
                index += 2;
            }
            // A missing ncols, nrows or cellsize entry makes the dictionary lookup throw
            // KeyNotFoundException.
            int cols = (int)header["ncols"];
            int rows = (int)header["nrows"];
            // A cell-centre origin is moved half a cell down and to the left; e.g. xllcenter 500
            // with cellsize 1000 gives MinX 0.
            double minX = header.TryGetValue("xllcorner", out double x) ? x : header["xllcenter"] - header["cellsize"] / 2;
            double minY = header.TryGetValue("yllcorner", out double y) ? y : header["yllcenter"] - header["cellsize"] / 2;
            // Without a NODATA_value entry, -9999 is used.
            double noData = header.TryGetValue("NODATA_value", out double nd) ? nd : -9999;
            RadarRaster raster = new RadarRaster(rows, cols, minX, minY, header["cellsize"], noData);
            // The file lists the northern row first.
            for (int fileRow = 0; fileRow < rows; fileRow++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // With 3 rows, the first line of the file goes to row 2 and the last to row 0,
                    // so row 0 ends up in the south.
                    raster[col, rows - 1 - fileRow] = double.Parse(tokens[index++], CultureInfo.InvariantCulture);
                }
            }
            return raster;
        }
    }

    /// <summary>The colours of rain depths: fraction of the value range (0..1) to colour, light to dark blue.</summary>
    public static class EvdaniaRegenrasterColorRamp
    {
        /// <summary>
        /// Eight stops in ascending order of fraction, from white at 0 to dark blue at 1.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<double, Color>> ColorRamp { get; } = new List<KeyValuePair<double, Color>>
        {
            new KeyValuePair<double, Color>(0.0, Color.FromArgb(255, 255, 255)),
            new KeyValuePair<double, Color>(0.1, Color.FromArgb(198, 219, 239)),
            new KeyValuePair<double, Color>(0.25, Color.FromArgb(158, 202, 225)),
            new KeyValuePair<double, Color>(0.4, Color.FromArgb(107, 174, 214)),
            new KeyValuePair<double, Color>(0.55, Color.FromArgb(66, 146, 198)),
            new KeyValuePair<double, Color>(0.7, Color.FromArgb(33, 113, 181)),
            new KeyValuePair<double, Color>(0.85, Color.FromArgb(8, 81, 156)),
            new KeyValuePair<double, Color>(1.0, Color.FromArgb(8, 48, 107))
        };
    }
}
