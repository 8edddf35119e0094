// Stands in for ArcGIS.Core.Data.Geodatabase of the ArcGIS Pro SDK over a FileGeodatabaseConnectionPath: a ".gdb" folder holding one SQLite file (tables, feature classes) and GeoTIFF files (raster datasets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Data.Raster;
    using ArcGIS.Core.Geometry;

    public sealed class Geodatabase : Datastore
    {
        internal const string DatabaseFileName = "gdb.sqlite";
        internal const string RasterExtension = ".tif";

        private readonly string _folder;

        public Geodatabase(FileGeodatabaseConnectionPath connectionPath) : base(OpenStore(connectionPath.Path.LocalPath))
        {
            _folder = Path.GetFullPath(connectionPath.Path.LocalPath);
        }

        private static SqliteStore OpenStore(string folder)
        {
            if (!Directory.Exists(folder))
            {
                throw new Exceptions.GeodatabaseException("The geodatabase " + folder + " does not exist.");
            }
            // This stub accepts any existing folder and creates the SQLite file if it is absent.
            // The SDK opens only an existing file geodatabase and throws a GeodatabaseException
            // for a plain folder.
            var store = SqliteStore.Open(Path.Combine(folder, DatabaseFileName), create: true);
            store.EnsureCatalog();
            return store;
        }

        internal string Folder => _folder;

        public override Uri GetPath() => new Uri(_folder);

        /// <summary>Opens a table, feature class or raster dataset by name (case is ignored).</summary>
        public T OpenDataset<T>(string name) where T : Dataset
        {
            Dataset dataset;
            if (typeof(RasterDataset).IsAssignableFrom(typeof(T)))
            {
                // Here each raster is a separate GeoTIFF file, named after the dataset and kept
                // beside the SQLite file. A file geodatabase of the host keeps its raster datasets
                // inside the geodatabase itself.
                string file = RasterFile(name);
                if (!File.Exists(file))
                {
                    throw new Exceptions.GeodatabaseException("The raster dataset " + name + " does not exist in " + _folder + ".");
                }
                dataset = RasterDataset.Open(this, name, file);
            }
            else
            {
                var schema = LoadSchema(name);
                if (schema == null)
                {
                    throw new Exceptions.GeodatabaseException("The dataset " + name + " does not exist in " + _folder + ".");
                }
                dataset = schema.IsFeatureClass ? new FeatureClass(this, schema) : new Table(this, schema);
            }
            if (dataset is T result)
            {
                return result;
            }
            throw new InvalidOperationException("The dataset " + name + " is not a " + typeof(T).Name + ".");
        }

        /// <summary>
        /// The definitions of one kind: TableDefinition gives the plain tables only,
        /// FeatureClassDefinition the feature classes, RasterDatasetDefinition the rasters.
        /// </summary>
        public IReadOnlyList<T> GetDefinitions<T>() where T : Definition
        {
            var result = new List<T>();
            if (typeof(T) == typeof(RasterDatasetDefinition))
            {
                foreach (var file in Directory.GetFiles(_folder, "*" + RasterExtension).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    result.Add((T)(Definition)new RasterDatasetDefinition(Path.GetFileNameWithoutExtension(file)));
                }
                return result;
            }
            bool featureClasses = typeof(T) == typeof(FeatureClassDefinition);
            var names = Store.Query("SELECT Name FROM GDB_Items WHERE Kind = @kind ORDER BY Name", out _, out _,
                ("@kind", featureClasses ? "FeatureClass" : "Table"));
            foreach (var row in names)
            {
                result.Add((T)MakeDefinition(LoadSchema((string)row[0])));
            }
            return result;
        }

        public T GetDefinition<T>(string name) where T : Definition
        {
            if (typeof(T) == typeof(RasterDatasetDefinition))
            {
                if (!File.Exists(RasterFile(name)))
                {
                    throw new Exceptions.GeodatabaseException("The raster dataset " + name + " does not exist in " + _folder + ".");
                }
                return (T)(Definition)new RasterDatasetDefinition(name);
            }
            var schema = LoadSchema(name) ?? throw new Exceptions.GeodatabaseException("The dataset " + name + " does not exist in " + _folder + ".");
            if (MakeDefinition(schema) is T definition)
            {
                return definition;
            }
            throw new InvalidOperationException("The dataset " + name + " is not a " + typeof(T).Name + ".");
        }

        /// <summary>Runs the edits in one transaction; an exception rolls them all back. The host is told of the rows the outermost one wrote, as it saves them.</summary>
        public void ApplyEdits(Action action, bool useSingleTransaction = true)
        {
            if (Table.AppliedEdits != null)
            {
                Store.InTransaction(action);
                return;
            }
            var edits = Table.AppliedEdits = new List<(Table, long, Table.EditKind)>();
            try
            {
                Store.InTransaction(action);
            }
            finally
            {
                Table.AppliedEdits = null;
            }
            EditsApplied?.Invoke(edits);
        }

        /// <summary>Set by the editing part of the host: reports the rows an ApplyEdits wrote (made, changed, deleted).</summary>
        internal static Action<List<(Table Table, long ObjectId, Table.EditKind Kind)>> EditsApplied { get; set; }

        internal string RasterFile(string name) => Path.Combine(_folder, name + RasterExtension);

        private static Definition MakeDefinition(TableSchema schema)
            => schema.IsFeatureClass ? new FeatureClassDefinition(schema) : new TableDefinition(schema);

        /// <summary>Reads a table's schema from the catalog; null if there is no such table.</summary>
        internal TableSchema LoadSchema(string name)
        {
            var items = Store.Query("SELECT Name, Kind, ShapeType, Wkid, Wkt, HasZ, HasM FROM GDB_Items WHERE Name = @name", out _, out _, ("@name", name));
            if (items.Count == 0)
            {
                return null;
            }
            var item = items[0];
            var schema = new TableSchema
            {
                Name = (string)item[0],
                PhysicalTable = (string)item[0],
            };
            bool isFeatureClass = (string)item[1] == "FeatureClass";
            if (isFeatureClass)
            {
                schema.ShapeType = (GeometryType)Convert.ToInt32(item[2], CultureInfo.InvariantCulture);
                int wkid = item[3] is DBNull ? 0 : Convert.ToInt32(item[3], CultureInfo.InvariantCulture);
                string wkt = item[4] as string;
                schema.SpatialReference = wkid > 0 || !string.IsNullOrEmpty(wkt) ? new SpatialReference(wkid, wkt) : null;
                schema.HasZ = Convert.ToInt64(item[5]) != 0;
                schema.HasM = Convert.ToInt64(item[6]) != 0;
            }
            var fields = Store.Query("SELECT Name, AliasName, FieldType, Length, IsNullable FROM GDB_Fields WHERE TableName = @name ORDER BY Position",
                out _, out _, ("@name", schema.Name));
            foreach (var f in fields)
            {
                string fieldName = (string)f[0];
                var type = (FieldType)Convert.ToInt32(f[2], CultureInfo.InvariantCulture);
                if (type == FieldType.OID)
                {
                    schema.OidField = fieldName;
                }
                else if (type == FieldType.Geometry && isFeatureClass)
                {
                    schema.ShapeField = fieldName;
                }
                else if (isFeatureClass && string.Equals(fieldName, SchemaWriter.AreaFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    schema.AreaField = fieldName;
                }
                else if (isFeatureClass && string.Equals(fieldName, SchemaWriter.LengthFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    schema.LengthField = fieldName;
                }
            }
            foreach (var f in fields)
            {
                string fieldName = (string)f[0];
                var type = (FieldType)Convert.ToInt32(f[2], CultureInfo.InvariantCulture);
                bool kept = type == FieldType.OID || fieldName == schema.AreaField || fieldName == schema.LengthField;
                schema.Fields.Add(new Field(fieldName, f[1] as string, type, Convert.ToInt32(f[3], CultureInfo.InvariantCulture),
                    Convert.ToInt64(f[4]) != 0, !kept));
            }
            return schema;
        }
    }
}
