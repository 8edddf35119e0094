// Stands in for ArcGIS.Core.Data.Raster.Raster of the ArcGIS Pro SDK: the cells of a raster dataset in memory, saved back as GeoTIFF.
using System;
using System.IO;

namespace ArcGIS.Core.Data.Raster
{
    using ArcGIS.Core.Geometry;

    public sealed class Raster : IDisposable
    {
        private bool _dirty;

        internal Raster(RasterData data, RasterDataset dataset)
        {
            Data = data;
            Dataset = dataset;
        }

        internal RasterData Data { get; }

        internal RasterDataset Dataset { get; }

        public int GetWidth() => Data.Width;

        public int GetHeight() => Data.Height;

        public RasterPixelType GetPixelType() => Data.PixelType;

        public SpatialReference GetSpatialReference() => Data.SpatialReference;

        public Envelope GetExtent() => EnvelopeBuilderEx.CreateEnvelope(Data.XMin, Data.YMin, Data.XMax, Data.YMax, Data.SpatialReference);

        /// <summary>Cell width and height in map units.</summary>
        public Tuple<double, double> GetMeanCellSize()
            => Tuple.Create(Data.Width > 0 ? (Data.XMax - Data.XMin) / Data.Width : 0, Data.Height > 0 ? (Data.YMax - Data.YMin) / Data.Height : 0);

        /// <summary>The no-data value of each band, as the pixel type; null if the raster has none.</summary>
        public object GetNoDataValue()
        {
            if (!Data.NoData.HasValue)
            {
                return null;
            }
            var values = Array.CreateInstance(Data.ClrType, Data.Bands);
            for (int b = 0; b < Data.Bands; b++)
            {
                values.SetValue(Data.Typed(Data.NoData.Value), b);
            }
            return values;
        }

        /// <summary>Takes a number or an array of numbers (the first is used for all bands).</summary>
        public void SetNoDataValue(object noDataValue)
        {
            if (noDataValue is Array array)
            {
                noDataValue = array.Length > 0 ? array.GetValue(0) : null;
            }
            Data.NoData = noDataValue == null ? (double?)null : Convert.ToDouble(noDataValue, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Changes the number of columns; all cells become no data.</summary>
        public void SetWidth(int width) => Data.Resize(width, Data.Height);

        /// <summary>Changes the number of rows; all cells become no data.</summary>
        public void SetHeight(int height) => Data.Resize(Data.Width, height);

        public void SetExtent(Envelope extent)
        {
            Data.XMin = extent.XMin;
            Data.YMin = extent.YMin;
            Data.XMax = extent.XMax;
            Data.YMax = extent.YMax;
            if (extent.SpatialReference != null)
            {
                Data.SpatialReference = extent.SpatialReference;
            }
        }

        /// <summary>The dataset the raster was made from.</summary>
        public BasicRasterDataset GetRasterDataset() => Dataset;

        /// <summary>The column and row of the cell that holds the map point.</summary>
        public Tuple<int, int> MapToPixel(double x, double y)
        {
            var (cellX, cellY) = GetMeanCellSize();
            int column = (int)Math.Floor((x - Data.XMin) / cellX);
            int row = (int)Math.Floor((Data.YMax - y) / cellY);
            return Tuple.Create(column, row);
        }

        /// <summary>The cell value as the pixel type; null where the cell has no data.</summary>
        public object GetPixelValue(int band, int column, int row)
        {
            if (column < 0 || row < 0 || column >= Data.Width || row >= Data.Height)
            {
                throw new ArgumentOutOfRangeException(nameof(column), "The cell lies outside the raster.");
            }
            int i = Data.Index(band, column, row);
            return Data.Valid[i] ? Data.Typed(Data.Values[i]) : null;
        }

        /// <summary>A cursor over blocks of the given size, row of blocks after row of blocks.</summary>
        public RasterCursor CreateCursor(int pixelBlockWidth, int pixelBlockHeight) => new RasterCursor(this, pixelBlockWidth, pixelBlockHeight);

        /// <summary>Writes the block's cells into the raster from the given column and row on.</summary>
        public void Write(int column, int row, PixelBlock pixelBlock)
        {
            pixelBlock.WriteTo(Data, column, row);
            _dirty = true;
        }

        /// <summary>Saves written cells to the raster's dataset.</summary>
        public void Refresh()
        {
            if (_dirty && Dataset != null)
            {
                Data.Write(Dataset.FilePath);
                _dirty = false;
            }
        }

        /// <summary>
        /// Saves the raster as a new dataset of the datastore (a geodatabase or a folder) and
        /// returns it; the format name is not used, every raster is kept as GeoTIFF.
        /// </summary>
        public RasterDataset SaveAs(string name, Datastore datastore, string format)
        {
            string file;
            if (datastore is Geodatabase geodatabase)
            {
                file = geodatabase.RasterFile(name);
            }
            else
            {
                file = Path.Combine(datastore.GetPath().LocalPath, Path.HasExtension(name) ? name : name + Geodatabase.RasterExtension);
            }
            Data.Write(file);
            return RasterDataset.Open(datastore, name, file);
        }

        public void Dispose()
        {
            Refresh();
        }
    }
}
