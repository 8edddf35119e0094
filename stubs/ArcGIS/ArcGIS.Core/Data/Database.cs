// Stands in for ArcGIS.Core.Data.Database of the ArcGIS Pro SDK over an SQLiteConnectionPath: tables and queries of a plain SQLite file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    public sealed class Database : Datastore
    {
        private readonly Uri _path;

        public Database(SQLiteConnectionPath connectionPath) : base(SqliteStore.Open(connectionPath.Path.LocalPath, create: false))
        {
            _path = connectionPath.Path;
        }

        public override Uri GetPath() => _path;

        /// <summary>The tables of the database, named "main.&lt;table&gt;".</summary>
        public IReadOnlyList<string> GetTableNames()
        {
            var rows = Store.Query("SELECT name FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite_%' ORDER BY name", out _, out _);
            return rows.Select(r => "main." + (string)r[0]).ToList();
        }

        /// <summary>Describes a whole table, named plain or as "main.&lt;table&gt;".</summary>
        public QueryDescription GetQueryDescription(string tableName)
        {
            string table = tableName.StartsWith("main.", StringComparison.OrdinalIgnoreCase) ? tableName.Substring(5) : tableName;
            var exists = Store.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type IN ('table', 'view') AND name = @name COLLATE NOCASE", ("@name", table));
            if (Convert.ToInt64(exists) == 0)
            {
                throw new Exceptions.GeodatabaseException("The table " + tableName + " does not exist.");
            }
            return new QueryDescription(tableName, table, "SELECT * FROM " + SqliteStore.Quote(table));
        }

        /// <summary>Describes a query; the table it gives is read only.</summary>
        public QueryDescription GetQueryDescription(string queryStatement, string queryLayerName)
            => new QueryDescription(queryLayerName, null, queryStatement);

        /// <summary>A feature class if the table or query has a geometry column, else a table.</summary>
        public Table OpenTable(QueryDescription queryDescription)
        {
            var schema = queryDescription.TableName != null ? TableSchemaOf(queryDescription) : QuerySchemaOf(queryDescription);
            return schema.IsFeatureClass ? new FeatureClass(this, schema) : new Table(this, schema);
        }

        private TableSchema TableSchemaOf(QueryDescription description)
        {
            var schema = new TableSchema { Name = description.Name, PhysicalTable = description.TableName };
            var columns = Store.Query("PRAGMA table_info(" + SqliteStore.Quote(description.TableName) + ")", out _, out _);
            // table_info: cid, name, type, notnull, dflt_value, pk
            bool singleKey = columns.Count(c => Convert.ToInt64(c[5]) > 0) == 1;
            foreach (var column in columns)
            {
                string name = (string)column[1];
                string declared = column[2] as string;
                var type = TableSchema.FieldTypeOf(declared, out int length);
                // An INTEGER PRIMARY KEY is the row id: it names the rows' object ids, and may
                // still be written, so that rows keep the ids they are given.
                if (singleKey && Convert.ToInt64(column[5]) > 0 && string.Equals(declared, "INTEGER", StringComparison.OrdinalIgnoreCase))
                {
                    schema.OidField = name;
                }
                AddField(schema, name, declared, type, length, Convert.ToInt64(column[3]) == 0);
            }
            return schema;
        }

        private TableSchema QuerySchemaOf(QueryDescription description)
        {
            var schema = new TableSchema { Name = description.Name, Query = description.Query };
            Store.Query("SELECT * FROM (" + description.Query + ") LIMIT 1", out var names, out var declaredTypes);
            for (int i = 0; i < names.Length; i++)
            {
                var type = TableSchema.FieldTypeOf(declaredTypes[i], out int length);
                AddField(schema, names[i], declaredTypes[i], type, length, true);
            }
            return schema;
        }

        private static void AddField(TableSchema schema, string name, string declaredType, FieldType type, int length, bool isNullable)
        {
            if (type == FieldType.Geometry)
            {
                if (schema.IsFeatureClass)
                {
                    type = FieldType.Blob;
                }
                else
                {
                    schema.ShapeField = name;
                    schema.ShapeType = TableSchema.ShapeTypeOf(declaredType);
                }
            }
            schema.Fields.Add(new Field(name, name, type, length, isNullable, true));
        }
    }
}
