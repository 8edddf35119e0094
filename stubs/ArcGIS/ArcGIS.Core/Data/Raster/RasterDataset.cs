// Stands in for ArcGIS.Core.Data.Raster.BasicRasterDataset, RasterDataset and RasterDatasetDefinition of the ArcGIS Pro SDK: a GeoTIFF file in a geodatabase folder or a plain folder.
using System;
using System.IO;

namespace ArcGIS.Core.Data.Raster
{
    public abstract class BasicRasterDataset : Dataset
    {
        internal BasicRasterDataset(Datastore datastore, string name, string filePath) : base(datastore, name)
        {
            FilePath = filePath;
        }

        /// <summary>The GeoTIFF file holding the cells.</summary>
        internal string FilePath { get; }
    }

    public sealed class RasterDataset : BasicRasterDataset
    {
        private RasterDataset(Datastore datastore, string name, string filePath) : base(datastore, name, filePath)
        {
        }

        internal static RasterDataset Open(Datastore datastore, string name, string filePath)
            => new RasterDataset(datastore, name, Path.GetFullPath(filePath));

        /// <summary>
        /// Makes a new raster dataset of one cell (no data) at the origin, for the host's
        /// geoprocessing tools that create empty rasters; size and extent are set later.
        /// </summary>
        internal static RasterDataset CreateEmpty(Datastore datastore, string name, double cellSize, RasterPixelType pixelType, ArcGIS.Core.Geometry.SpatialReference spatialReference, int bands)
        {
            var data = new RasterData
            {
                Bands = bands,
                PixelType = pixelType,
                SpatialReference = spatialReference,
                XMin = 0,
                YMin = 0,
                XMax = cellSize,
                YMax = cellSize,
            };
            data.Resize(1, 1);
            return new Raster(data, null).SaveAs(name, datastore, "GDB");
        }

        /// <summary>The raster of all cells at full resolution; writes to it go back to the file.</summary>
        public Raster CreateFullRaster() => new Raster(RasterData.Read(FilePath), this);

        /// <summary>Same as <see cref="CreateFullRaster"/> here (the stand-in keeps no pyramids).</summary>
        public Raster CreateDefaultRaster() => CreateFullRaster();

        /// <summary>The extent of the dataset's file.</summary>
        public ArcGIS.Core.Geometry.Envelope GetExtent() => CreateFullRaster().GetExtent();

        public RasterDatasetDefinition GetDefinition() => new RasterDatasetDefinition(Name);
    }

    public sealed class RasterDatasetDefinition : Definition
    {
        private readonly string _name;

        internal RasterDatasetDefinition(string name)
        {
            _name = name;
        }

        public override string GetName() => _name;
    }
}
