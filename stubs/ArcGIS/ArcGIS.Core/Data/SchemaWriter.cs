// Stands in for the host's internal schema writer: creates, changes and drops the SQLite tables of a geodatabase and keeps its catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Data.DDL;
    using ArcGIS.Core.Geometry;

    internal sealed class SchemaWriter
    {
        public const string AreaFieldName = "Shape_Area";
        public const string LengthFieldName = "Shape_Length";

        private static readonly Regex ValidName = new Regex("^[A-Za-z][A-Za-z0-9_]{0,159}$");

        private readonly Geodatabase _geodatabase;

        public SchemaWriter(Geodatabase geodatabase)
        {
            _geodatabase = geodatabase;
        }

        private SqliteStore Store => _geodatabase.Store;

        public void CreateTable(TableDescription description)
        {
            CheckName(description.Name, "table");
            if (_geodatabase.LoadSchema(description.Name) != null)
            {
                throw new InvalidOperationException("The table " + description.Name + " already exists.");
            }
            var featureClass = description as FeatureClassDescription;
            var fields = new List<FieldDescription>();
            var oid = description.FieldDescriptions.FirstOrDefault(f => f.FieldType == FieldType.OID);
            fields.Add(oid ?? FieldDescription.CreateObjectIDField());
            if (featureClass != null)
            {
                fields.Add(new FieldDescription(featureClass.ShapeDescription.Name ?? "SHAPE", FieldType.Geometry));
            }
            fields.AddRange(description.FieldDescriptions.Where(f => f.FieldType != FieldType.OID && f.FieldType != FieldType.Geometry
                && !(featureClass != null && IsKeptName(f.Name))));
            if (featureClass != null && (featureClass.ShapeDescription.GeometryType == GeometryType.Polyline || featureClass.ShapeDescription.GeometryType == GeometryType.Polygon))
            {
                fields.Add(new FieldDescription(LengthFieldName, FieldType.Double));
                if (featureClass.ShapeDescription.GeometryType == GeometryType.Polygon)
                {
                    fields.Add(new FieldDescription(AreaFieldName, FieldType.Double));
                }
            }
            CheckFields(fields);

            var columns = fields.Select(f => SqliteStore.Quote(f.Name) + " " + (f.FieldType == FieldType.OID ? "INTEGER PRIMARY KEY AUTOINCREMENT" : TableSchema.SqlType(f.FieldType)));
            Store.Execute("CREATE TABLE " + SqliteStore.Quote(description.Name) + " (" + string.Join(", ", columns) + ")");
            var shape = featureClass?.ShapeDescription;
            Store.Execute("INSERT INTO GDB_Items (Name, Kind, ShapeType, Wkid, Wkt, HasZ, HasM) VALUES (@name, @kind, @shapeType, @wkid, @wkt, @hasZ, @hasM)",
                ("@name", description.Name),
                ("@kind", featureClass != null ? "FeatureClass" : "Table"),
                ("@shapeType", shape != null ? (int)shape.GeometryType : (object)DBNull.Value),
                ("@wkid", shape?.SpatialReference?.Wkid),
                ("@wkt", shape?.SpatialReference?.Wkt),
                ("@hasZ", shape != null && shape.HasZ ? 1 : 0),
                ("@hasM", shape != null && shape.HasM ? 1 : 0));
            WriteFields(description.Name, fields);
        }

        public void ModifyTable(TableDescription description)
        {
            var schema = _geodatabase.LoadSchema(description.Name)
                ?? throw new InvalidOperationException("The table " + description.Name + " does not exist.");
            var wanted = description.FieldDescriptions.ToList();
            CheckFields(wanted);
            var kept = new List<FieldDescription>();
            foreach (var field in schema.Fields)
            {
                bool system = field.FieldType == FieldType.OID || string.Equals(field.Name, schema.ShapeField, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, schema.AreaField, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(field.Name, schema.LengthField, StringComparison.OrdinalIgnoreCase);
                var match = wanted.FirstOrDefault(w => string.Equals(w.Name, field.Name, StringComparison.OrdinalIgnoreCase));
                if (match == null && !system)
                {
                    Store.Execute("ALTER TABLE " + SqliteStore.Quote(schema.PhysicalTable) + " DROP COLUMN " + SqliteStore.Quote(field.Name));
                    continue;
                }
                kept.Add(match != null && !system ? match : new FieldDescription(field.Name, field.FieldType)
                {
                    AliasName = field.AliasName,
                    Length = field.Length,
                    IsNullable = field.IsNullable,
                });
            }
            foreach (var field in wanted)
            {
                if (kept.Any(k => string.Equals(k.Name, field.Name, StringComparison.OrdinalIgnoreCase)) || field.FieldType == FieldType.OID || field.FieldType == FieldType.Geometry)
                {
                    continue;
                }
                Store.Execute("ALTER TABLE " + SqliteStore.Quote(schema.PhysicalTable) + " ADD COLUMN " + SqliteStore.Quote(field.Name) + " " + TableSchema.SqlType(field.FieldType));
                kept.Add(field);
            }
            Store.Execute("DELETE FROM GDB_Fields WHERE TableName = @name", ("@name", schema.Name));
            WriteFields(schema.Name, kept);
        }

        public void DeleteTable(string name)
        {
            var schema = _geodatabase.LoadSchema(name)
                ?? throw new InvalidOperationException("The table " + name + " does not exist.");
            Store.Execute("DROP TABLE " + SqliteStore.Quote(schema.PhysicalTable));
            Store.Execute("DELETE FROM GDB_Fields WHERE TableName = @name", ("@name", schema.Name));
            Store.Execute("DELETE FROM GDB_Items WHERE Name = @name", ("@name", schema.Name));
        }

        public void CreateIndex(AttributeIndexDescription description)
        {
            var schema = _geodatabase.LoadSchema(description.Table.Name)
                ?? throw new InvalidOperationException("The table " + description.Table.Name + " does not exist.");
            foreach (var fieldName in description.FieldNames)
            {
                if (schema.FindField(fieldName) < 0)
                {
                    throw new InvalidOperationException("The field " + fieldName + " does not exist in " + schema.Name + ".");
                }
            }
            Store.Execute("CREATE INDEX " + SqliteStore.Quote(schema.PhysicalTable + "_" + description.Name) + " ON " + SqliteStore.Quote(schema.PhysicalTable)
                + " (" + string.Join(", ", description.FieldNames.Select(SqliteStore.Quote)) + ")");
        }

        private void WriteFields(string tableName, IReadOnlyList<FieldDescription> fields)
        {
            Store.SchemaVersion++;
            for (int i = 0; i < fields.Count; i++)
            {
                var f = fields[i];
                Store.Execute("INSERT INTO GDB_Fields (TableName, Position, Name, AliasName, FieldType, Length, IsNullable) VALUES (@table, @position, @name, @alias, @type, @length, @nullable)",
                    ("@table", tableName), ("@position", i), ("@name", f.Name), ("@alias", f.AliasName), ("@type", (int)f.FieldType),
                    ("@length", f.FieldType == FieldType.String ? f.Length : FieldSize(f.FieldType)), ("@nullable", f.IsNullable && f.FieldType != FieldType.OID ? 1 : 0));
            }
        }

        private static int FieldSize(FieldType type)
        {
            switch (type)
            {
                case FieldType.SmallInteger:
                    return 2;
                case FieldType.Integer:
                case FieldType.Single:
                case FieldType.OID:
                    return 4;
                case FieldType.Double:
                case FieldType.Date:
                case FieldType.BigInteger:
                    return 8;
                default:
                    return 0;
            }
        }

        private static bool IsKeptName(string name)
            => string.Equals(name, AreaFieldName, StringComparison.OrdinalIgnoreCase) || string.Equals(name, LengthFieldName, StringComparison.OrdinalIgnoreCase);

        private static void CheckName(string name, string kind)
        {
            if (name == null || !ValidName.IsMatch(name))
            {
                throw new InvalidOperationException("The " + kind + " name '" + name + "' is not valid.");
            }
        }

        private static void CheckFields(IEnumerable<FieldDescription> fields)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in fields)
            {
                CheckName(field.Name, "field");
                if (!names.Add(field.Name))
                {
                    throw new InvalidOperationException("The field name '" + field.Name + "' is used twice.");
                }
            }
        }
    }
}
