// Stands in for ArcGIS.Desktop.Core.Item and ItemFactory of the ArcGIS Pro SDK: catalog items for paths, and opening their datasets.
using System;
using System.IO;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;

namespace ArcGIS.Desktop.Core
{
    /// <summary>A thing the catalog shows: a project item (such as a map) or a path on disk.</summary>
    public class Item
    {
        protected internal Item(string name, string path, string typeId)
        {
            Name = name;
            Path = path;
            TypeID = typeId;
        }

        public string Name { get; protected internal set; }

        public string Path { get; }

        public string TypeID { get; }

        /// <summary>The kind name the project file keeps for a project item, and how to write its state; null for items not kept.</summary>
        internal string Kind { get; set; }

        internal Func<System.Text.Json.Nodes.JsonObject> SaveState { get; set; }

        public override string ToString() => Name;
    }

    public sealed class ItemFactory
    {
        public enum ItemType
        {
            PathItem,
            ReferenceItem,
        }

        private ItemFactory()
        {
        }

        public static ItemFactory Instance { get; } = new ItemFactory();

        /// <summary>An item for a file or folder path (a "file:" URI is taken as its local path).</summary>
        public Item Create(string itemPath, ItemType itemType = ItemType.PathItem)
        {
            string path = Uri.TryCreate(itemPath, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : itemPath;
            path = System.IO.Path.GetFullPath(path);
            return new Item(System.IO.Path.GetFileName(path.TrimEnd(System.IO.Path.DirectorySeparatorChar)), path, TypeOf(path));
        }

        /// <summary>True for a table, feature class or raster in a file geodatabase, and for a raster file.</summary>
        public bool CanGetDataset(Item item)
        {
            if (item?.Path == null)
            {
                return false;
            }
            string folder = System.IO.Path.GetDirectoryName(item.Path);
            if (IsGeodatabase(folder))
            {
                using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(folder)));
                string name = System.IO.Path.GetFileName(item.Path);
                return File.Exists(System.IO.Path.Combine(folder, name + ".tif")) || HasTable(gdb, name);
            }
            return IsRasterFile(item.Path) && File.Exists(item.Path);
        }

        /// <summary>Opens the item's dataset: a FeatureClass, Table or RasterDataset.</summary>
        public Dataset GetDataset(Item item)
        {
            if (!CanGetDataset(item))
            {
                throw new InvalidOperationException("The item " + item?.Path + " is no dataset.");
            }
            return OpenDataset(item.Path);
        }

        /// <summary>Opens the dataset at a path: "...\x.gdb\name" or a raster file.</summary>
        internal static Dataset OpenDataset(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileName(path);
            if (IsGeodatabase(folder))
            {
                var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(folder)));
                if (File.Exists(System.IO.Path.Combine(folder, name + ".tif")))
                {
                    return gdb.OpenDataset<RasterDataset>(name);
                }
                return gdb.OpenDataset<Table>(name);
            }
            var store = new FileSystemDatastore(new FileSystemConnectionPath(new Uri(folder), FileSystemDatastoreType.Raster));
            return store.OpenDataset<RasterDataset>(name);
        }

        internal static bool IsGeodatabase(string folder)
            => !string.IsNullOrEmpty(folder) && folder.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) && Directory.Exists(folder);

        private static bool IsRasterFile(string path)
            => path.EndsWith(".tif", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".tiff", StringComparison.OrdinalIgnoreCase);

        private static bool HasTable(Geodatabase gdb, string name)
        {
            try
            {
                gdb.GetDefinition<TableDefinition>(name).Dispose();
                return true;
            }
            catch (Exception e) when (e is ArcGIS.Core.Data.Exceptions.GeodatabaseException || e is InvalidOperationException)
            {
                return false;
            }
        }

        private static string TypeOf(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);
            if (path.EndsWith(".aprx", StringComparison.OrdinalIgnoreCase))
            {
                return "project";
            }
            if (path.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase))
            {
                return "database_fgdb";
            }
            if (IsRasterFile(path))
            {
                return "raster_tiff";
            }
            if (IsGeodatabase(folder))
            {
                return File.Exists(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(path) + ".tif")) ? "fgdb_raster" : "fgdb_table";
            }
            return Directory.Exists(path) ? "folder" : "file";
        }
    }
}
