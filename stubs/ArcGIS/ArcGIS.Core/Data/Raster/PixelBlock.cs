// Stands in for ArcGIS.Core.Data.Raster.PixelBlock and RasterCursor of the ArcGIS Pro SDK: blocks of cells, indexed [column, row], with a bit mask of valid cells.
using System;

namespace ArcGIS.Core.Data.Raster
{
    public sealed class PixelBlock : IDisposable
    {
        private readonly Array[] _planes;
        private readonly byte[][] _masks;
        private readonly bool[] _maskSet;
        private readonly double? _noData;

        internal PixelBlock(RasterData data, int width, int height)
        {
            Width = width;
            Height = height;
            _noData = data.NoData;
            _planes = new Array[data.Bands];
            _masks = new byte[data.Bands][];
            _maskSet = new bool[data.Bands];
            for (int b = 0; b < data.Bands; b++)
            {
                _planes[b] = Array.CreateInstance(data.ClrType, width, height);
                _masks[b] = new byte[MaskRowLength * height];
            }
        }

        private int Width { get; }

        private int Height { get; }

        /// <summary>Bytes per row of the mask: one bit per cell, the first cell in the highest bit.</summary>
        private int MaskRowLength => (Width + 7) / 8;

        public int GetWidth() => Width;

        public int GetHeight() => Height;

        /// <summary>The cells of a band as a [column, row] array of the pixel type.</summary>
        public Array GetPixelData(int plane, bool copy) => copy ? (Array)_planes[plane].Clone() : _planes[plane];

        public void SetPixelData(int plane, Array data)
        {
            Array.Copy(data, _planes[plane], Math.Min(data.Length, _planes[plane].Length));
        }

        /// <summary>The validity bits of a band (1 = a value, 0 = no data), row by row.</summary>
        public Array GetNoDataMask(int plane, bool copy) => copy ? (byte[])_masks[plane].Clone() : _masks[plane];

        /// <summary>Sets the validity bits; a block written with a mask set takes its no data from the mask.</summary>
        public void SetNoDataMask(int plane, Array mask)
        {
            Array.Copy(mask, _masks[plane], Math.Min(mask.Length, _masks[plane].Length));
            _maskSet[plane] = true;
        }

        internal void ReadFrom(RasterData data, int column, int row)
        {
            for (int b = 0; b < _planes.Length; b++)
            {
                Array.Clear(_masks[b], 0, _masks[b].Length);
                _maskSet[b] = false;
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        int cx = column + x;
                        int cy = row + y;
                        bool inside = cx < data.Width && cy < data.Height;
                        int i = inside ? data.Index(b, cx, cy) : -1;
                        bool valid = inside && data.Valid[i];
                        double value = valid ? data.Values[i] : data.NoData ?? 0;
                        _planes[b].SetValue(data.Typed(value), x, y);
                        if (valid)
                        {
                            _masks[b][y * MaskRowLength + x / 8] |= (byte)(1 << (7 - x % 8));
                        }
                    }
                }
            }
        }

        internal void WriteTo(RasterData data, int column, int row)
        {
            for (int b = 0; b < _planes.Length && b < data.Bands; b++)
            {
                for (int y = 0; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        int cx = column + x;
                        int cy = row + y;
                        if (cx >= data.Width || cy >= data.Height)
                        {
                            continue;
                        }
                        double value = Convert.ToDouble(_planes[b].GetValue(x, y), System.Globalization.CultureInfo.InvariantCulture);
                        bool valid = _maskSet[b]
                            ? (_masks[b][y * MaskRowLength + x / 8] & (1 << (7 - x % 8))) != 0
                            : !(data.NoData.HasValue && value == data.NoData.Value);
                        int i = data.Index(b, cx, cy);
                        data.Values[i] = value;
                        data.Valid[i] = valid;
                    }
                }
            }
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the ArcGIS Pro SDK, where disposing a PixelBlock
        /// frees the native pixel data it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>Walks a raster in blocks; the first block is current from the start.</summary>
    public sealed class RasterCursor : IDisposable
    {
        private readonly Raster _raster;
        private readonly int _blockWidth;
        private readonly int _blockHeight;
        private int _column;
        private int _row;

        internal RasterCursor(Raster raster, int blockWidth, int blockHeight)
        {
            _raster = raster;
            _blockWidth = Math.Max(1, blockWidth);
            _blockHeight = Math.Max(1, blockHeight);
            Load();
        }

        public PixelBlock Current { get; private set; }

        /// <summary>Column and row of the current block's first cell.</summary>
        public Tuple<int, int> GetTopLeft() => Tuple.Create(_column, _row);

        public bool MoveNext()
        {
            int column = _column + _blockWidth;
            int row = _row;
            if (column >= _raster.Data.Width)
            {
                column = 0;
                row += _blockHeight;
            }
            if (row >= _raster.Data.Height)
            {
                return false;
            }
            _column = column;
            _row = row;
            Load();
            return true;
        }

        private void Load()
        {
            int width = Math.Max(0, Math.Min(_blockWidth, _raster.Data.Width - _column));
            int height = Math.Max(0, Math.Min(_blockHeight, _raster.Data.Height - _row));
            Current = new PixelBlock(_raster.Data, width, height);
            Current.ReadFrom(_raster.Data, _column, _row);
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the ArcGIS Pro SDK, where disposing a RasterCursor
        /// frees the native cursor it wraps.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
