// Stands in for the data management tools of ArcGIS Pro that 003 runs on geodatabases: create, change and delete workspaces, feature classes and fields.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    internal static class ManagementTools
    {
        /// <summary>management.CreateFileGDB: out_folder_path, out_name[, out_version].</summary>
        public static void CreateFileGDB(GPTool tool)
        {
            string name = tool.Arg(1);
            if (name.Length == 0)
            {
                throw new InvalidOperationException("The geodatabase needs a name.");
            }
            if (!name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase))
            {
                name += ".gdb";
            }
            string path = Path.Combine(GPTool.NormalizePath(tool.Arg(0)), name);
            SchemaBuilder.CreateGeodatabase(new FileGeodatabaseConnectionPath(new Uri(path))).Dispose();
            tool.Outputs.Add(path);
        }

        /// <summary>management.CreateFeatureclass: out_path, out_name, geometry_type, template, has_m, has_z, spatial_reference.</summary>
        public static void CreateFeatureclass(GPTool tool)
        {
            var shapeType = tool.Arg(2).ToUpperInvariant() switch
            {
                "POINT" => GeometryType.Point,
                "MULTIPOINT" => GeometryType.Multipoint,
                "POLYLINE" => GeometryType.Polyline,
                "" => GeometryType.Polygon,
                "POLYGON" => GeometryType.Polygon,
                "MULTIPATCH" => GeometryType.Multipatch,
                _ => throw new InvalidOperationException("The geometry type " + tool.Arg(2) + " is not valid."),
            };
            var fields = new List<FieldDescription>();
            foreach (var template in tool.ArgPaths(3))
            {
                using var table = tool.OpenTable(template);
                GPTool.AddFields(fields, GPTool.AttributeFields(table).Where(f => !fields.Any(e => string.Equals(e.Name, f.Name, StringComparison.OrdinalIgnoreCase))));
            }
            // has_m and has_z (arguments 4 and 5) are not read here, unlike ArcGIS Pro, which
            // makes the feature class Z- or M-aware when they are ENABLED.
            var spatialReference = ParseSpatialReference(tool.Arg(6));
            string path = Path.Combine(GPTool.NormalizePath(tool.Arg(0)), tool.Arg(1));
            tool.CreateOutput(path, shapeType, spatialReference, fields).Dispose();
        }

        /// <summary>management.AddField: in_table, field_name, field_type, precision, scale, length, alias.</summary>
        public static void AddField(GPTool tool)
        {
            using var table = tool.OpenTable(tool.Arg(0));
            // Field types such as GUID, which ArcGIS Pro accepts, throw here, and the arguments
            // after the alias (nullable, required, domain) are not read, unlike ArcGIS Pro, which
            // applies them to the new field.
            var type = tool.Arg(2).ToUpperInvariant() switch
            {
                "TEXT" => FieldType.String,
                "FLOAT" => FieldType.Single,
                "DOUBLE" => FieldType.Double,
                "SHORT" => FieldType.SmallInteger,
                "LONG" => FieldType.Integer,
                "BIGINTEGER" => FieldType.BigInteger,
                "DATE" => FieldType.Date,
                "BLOB" => FieldType.Blob,
                _ => throw new InvalidOperationException("The field type " + tool.Arg(2) + " is not valid."),
            };
            var field = new FieldDescription(tool.Arg(1), type);
            int length = tool.ArgInt(5, 0);
            if (type == FieldType.String && length > 0)
            {
                field.Length = length;
            }
            if (tool.Arg(6).Length > 0)
            {
                field.AliasName = tool.Arg(6);
            }
            ChangeFields(table, fields =>
            {
                if (fields.Any(f => string.Equals(f.Name, field.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new InvalidOperationException("The field " + field.Name + " already exists in " + table.GetName() + ".");
                }
                fields.Add(field);
            });
            tool.Outputs.Add(table.GetPath().LocalPath);
        }

        /// <summary>management.DeleteField: in_table, drop_field ("a;b;...").</summary>
        public static void DeleteField(GPTool tool)
        {
            using var table = tool.OpenTable(tool.Arg(0));
            var names = tool.Arg(1).Split(';').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            ChangeFields(table, fields =>
            {
                foreach (var name in names)
                {
                    if (fields.RemoveAll(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        throw new InvalidOperationException("The field " + name + " does not exist in " + table.GetName() + ".");
                    }
                }
            });
            tool.Outputs.Add(table.GetPath().LocalPath);
        }

        /// <summary>management.Delete: in_data ("a;b;..."): tables, feature classes and rasters of a geodatabase, geodatabases, files and folders.</summary>
        public static void Delete(GPTool tool)
        {
            foreach (var path in tool.ArgPaths(0))
            {
                string folder = Path.GetDirectoryName(path);
                string name = Path.GetFileName(path);
                if (path.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) && Directory.Exists(path))
                {
                    SchemaBuilder.DeleteGeodatabase(new FileGeodatabaseConnectionPath(new Uri(path)));
                }
                else if (ItemFactory.IsGeodatabase(folder) && File.Exists(Path.Combine(folder, name + ".tif")))
                {
                    File.Delete(Path.Combine(folder, name + ".tif"));
                }
                else if (ItemFactory.IsGeodatabase(folder))
                {
                    using var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(folder)));
                    if (!GPTool.Exists(gdb, name))
                    {
                        throw new InvalidOperationException("The dataset " + path + " does not exist.");
                    }
                    var builder = new SchemaBuilder(gdb);
                    builder.Delete(new TableDescription(gdb.GetDefinition<TableDefinition>(name)));
                    if (!builder.Build())
                    {
                        throw new InvalidOperationException(string.Join(" ", builder.ErrorMessages));
                    }
                }
                else if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, recursive: true);
                }
                else
                {
                    throw new InvalidOperationException("The dataset " + path + " does not exist.");
                }
                tool.Outputs.Add(path);
            }
        }

        /// <summary>A number is a well-known id; other text is taken as the WKT; empty means none.</summary>
        internal static SpatialReference ParseSpatialReference(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int wkid)
                ? SpatialReferenceBuilder.CreateSpatialReference(wkid)
                : SpatialReferenceBuilder.CreateSpatialReference(text);
        }

        /// <summary>Rewrites the table's field list through the schema builder of its geodatabase.</summary>
        private static void ChangeFields(Table table, Action<List<FieldDescription>> change)
        {
            var gdb = table.GetDatastore() as Geodatabase ?? throw new InvalidOperationException("The table " + table.GetName() + " does not lie in a geodatabase.");
            using var definition = table.GetDefinition();
            var description = definition is FeatureClassDefinition featureDefinition ? new FeatureClassDescription(featureDefinition) : new TableDescription(definition);
            var fields = description.FieldDescriptions.ToList();
            change(fields);
            description.FieldDescriptions = fields;
            var builder = new SchemaBuilder(gdb);
            builder.Modify(description);
            if (!builder.Build())
            {
                throw new InvalidOperationException(string.Join(" ", builder.ErrorMessages));
            }
        }
    }
}
