// Stands in for ArcGIS.Core.Data.FileSystemDatastore of the ArcGIS Pro SDK: a folder of raster files.
using System;
using System.IO;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Data.Raster;

    public sealed class FileSystemDatastore : Datastore
    {
        private readonly FileSystemConnectionPath _connectionPath;

        public FileSystemDatastore(FileSystemConnectionPath connectionPath) : base(null)
        {
            _connectionPath = connectionPath;
            if (!Directory.Exists(connectionPath.Path.LocalPath))
            {
                throw new Exceptions.GeodatabaseException("The folder " + connectionPath.Path.LocalPath + " does not exist.");
            }
        }

        public override Uri GetPath() => _connectionPath.Path;

        /// <summary>Opens a raster file of the folder by its file name.</summary>
        public T OpenDataset<T>(string name) where T : Dataset
        {
            // Only raster datasets open from a folder here. The SDK's FileSystemDatastore also
            // opens shapefiles as feature classes, but this stub refuses them with a
            // NotSupportedException.
            if (!typeof(T).IsAssignableFrom(typeof(RasterDataset)))
            {
                throw new NotSupportedException("Only raster datasets are kept in a folder here.");
            }
            string file = Path.Combine(_connectionPath.Path.LocalPath, name);
            if (!File.Exists(file))
            {
                throw new Exceptions.GeodatabaseException("The raster " + file + " does not exist.");
            }
            return (T)(Dataset)RasterDataset.Open(this, name, file);
        }
    }
}
