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
