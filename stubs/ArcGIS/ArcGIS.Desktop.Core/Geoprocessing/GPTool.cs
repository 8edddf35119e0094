// Stands in for the host's geoprocessing runtime: one run of a tool, with its parameters, the datasets it reads and writes, and its progress reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using NetTopologySuite.IO;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;
using GeometryType = ArcGIS.Core.Geometry.GeometryType;

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    /// <summary>One feature read from an input: its object id, its shape as NetTopologySuite geometry and its attribute values by field name.</summary>
    internal sealed class FeatureRecord
    {
        public long ObjectId { get; set; }

        public NtsGeometry Shape { get; set; }

        public Dictionary<string, object> Values { get; set; }
    }

    internal sealed class GPTool
    {
        private readonly IReadOnlyList<string> _parameters;
        private readonly GPToolExecuteEventHandler _callBack;
        private readonly CancellationToken _cancelToken;

        public GPTool(string name, IReadOnlyList<string> parameters, GPToolExecuteEventHandler callBack, CancellationToken cancelToken)
        {
            Name = name;
            _parameters = parameters;
            _callBack = callBack;
            _cancelToken = cancelToken;
        }

        public string Name { get; }

        /// <summary>The output values the result reports, such as the output paths.</summary>
        public List<string> Outputs { get; } = new List<string>();

        /// <summary>The parameter at the position; an empty string if it is left out or "#".</summary>
        public string Arg(int index)
        {
            string value = index < _parameters.Count ? _parameters[index] ?? string.Empty : string.Empty;
            return value == "#" ? string.Empty : value.Trim();
        }

        public double ArgDouble(int index, double fallback)
            => double.TryParse(Arg(index), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        public int ArgInt(int index, int fallback)
            => int.TryParse(Arg(index), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : fallback;

        /// <summary>The ";"-separated values of a parameter, each as a path.</summary>
        public List<string> ArgPaths(int index)
            => Arg(index).Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).Select(NormalizePath).ToList();

        public void Progress(int percent)
        {
            _cancelToken.ThrowIfCancellationRequested();
            _callBack?.Invoke("OnProgressPos", percent);
        }

        /// <summary>
        /// A path as the tools take it: quotes removed, "\" read as the separator, and a path that lost
        /// its leading "/" to a "file:///" replacement made absolute again.
        /// </summary>
        public static string NormalizePath(string path)
        {
            path = (path ?? string.Empty).Trim().Trim('"', '\'');
            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.IsFile && path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                path = uri.LocalPath;
            }
            if (Path.DirectorySeparatorChar == '/')
            {
                path = path.Replace('\\', '/');
                if (path.Length > 0 && !Path.IsPathRooted(path) && (Directory.Exists("/" + path) || Directory.Exists(Path.GetDirectoryName("/" + path))))
                {
                    path = "/" + path;
                }
            }
            return path.Length == 0 ? path : Path.GetFullPath(path);
        }

        public Dataset OpenInput(string path) => ItemFactory.OpenDataset(NormalizePath(path));

        public FeatureClass OpenFeatureClass(string path)
            => OpenInput(path) as FeatureClass ?? throw new InvalidOperationException("The input " + path + " is no feature class.");

        public Table OpenTable(string path)
            => OpenInput(path) as Table ?? throw new InvalidOperationException("The input " + path + " is no table.");

        /// <summary>The geodatabase and name of an output path "...\x.gdb\name".</summary>
        public static (Geodatabase Geodatabase, string Name) OutputLocation(string path)
        {
            path = NormalizePath(path);
            string folder = Path.GetDirectoryName(path);
            if (!ItemFactory.IsGeodatabase(folder))
            {
                throw new InvalidOperationException("The output " + path + " does not lie in a file geodatabase.");
            }
            return (new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(folder))), Path.GetFileName(path));
        }

        /// <summary>Makes the output feature class (or table, for no shape type) anew, dropping one of the same name.</summary>
        public Table CreateOutput(string path, GeometryType? shapeType, SpatialReference spatialReference, IEnumerable<FieldDescription> fields)
        {
            var (gdb, name) = OutputLocation(path);
            var builder = new SchemaBuilder(gdb);
            if (Exists(gdb, name))
            {
                builder.Delete(new TableDescription(gdb.GetDefinition<TableDefinition>(name)));
            }
            var fieldList = fields.ToList();
            builder.Create(shapeType.HasValue
                ? new FeatureClassDescription(name, fieldList, new ShapeDescription(shapeType.Value, spatialReference))
                : new TableDescription(name, fieldList));
            if (!builder.Build())
            {
                throw new InvalidOperationException(string.Join(" ", builder.ErrorMessages));
            }
            Outputs.Add(NormalizePath(path));
            return gdb.OpenDataset<Table>(name);
        }

        public static bool Exists(Geodatabase gdb, string name)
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

        /// <summary>The fields of a table that a tool copies: all but the object id, the shape and the kept area and length.</summary>
        public static List<FieldDescription> AttributeFields(Table table)
        {
            using var definition = table.GetDefinition();
            return definition.GetFields()
                .Where(f => f.IsEditable && f.FieldType != FieldType.OID && f.FieldType != FieldType.Geometry)
                .Select(f => new FieldDescription(f.Name, f.FieldType) { AliasName = f.AliasName, Length = f.Length, IsNullable = true })
                .ToList();
        }

        /// <summary>Adds fields, renaming one whose name is taken to "name_1", "name_2"...; returns the names given, in order.</summary>
        public static List<string> AddFields(List<FieldDescription> target, IEnumerable<FieldDescription> fields)
        {
            var names = new List<string>();
            foreach (var field in fields)
            {
                string name = field.Name;
                for (int n = 1; target.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
                {
                    name = field.Name + "_" + n;
                }
                target.Add(new FieldDescription(name, field.FieldType) { AliasName = field.AliasName, Length = field.Length, IsNullable = true });
                names.Add(name);
            }
            return names;
        }

        public static List<FeatureRecord> ReadFeatures(Table table, QueryFilter filter = null)
        {
            var result = new List<FeatureRecord>();
            using var definition = table.GetDefinition();
            var fields = definition.GetFields();
            using var cursor = table.Search(filter, false);
            while (cursor.MoveNext())
            {
                using var row = cursor.Current;
                var record = new FeatureRecord { ObjectId = row.GetObjectID(), Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) };
                for (int i = 0; i < fields.Count; i++)
                {
                    if (fields[i].FieldType == FieldType.Geometry)
                    {
                        record.Shape = row[i] is Geometry shape && !shape.IsEmpty ? ToNts(shape) : null;
                    }
                    else if (fields[i].IsEditable && fields[i].FieldType != FieldType.OID)
                    {
                        record.Values[fields[i].Name] = row[i];
                    }
                }
                result.Add(record);
            }
            return result;
        }

        /// <summary>
        /// Inserts rows and returns their object ids; a shape of another dimension than the output's is cut to the
        /// output's dimension. A row whose shape comes out empty is left out (id null), unless keepEmpty is set,
        /// then it is written without a shape.
        /// </summary>
        public static List<long?> Insert(Table table, IEnumerable<(NtsGeometry Shape, IDictionary<string, object> Values)> rows, bool keepEmpty = false)
        {
            var ids = new List<long?>();
            FeatureClassDefinition featureDefinition = table is FeatureClass featureClass ? featureClass.GetDefinition() : null;
            using var cursor = table.CreateInsertCursor();
            using var definition = table.GetDefinition();
            var fields = definition.GetFields();
            foreach (var (shape, values) in rows)
            {
                using var buffer = table.CreateRowBuffer();
                for (int i = 0; i < fields.Count; i++)
                {
                    if (fields[i].IsEditable && fields[i].FieldType != FieldType.Geometry && fields[i].FieldType != FieldType.OID)
                    {
                        buffer[i] = values != null && values.TryGetValue(fields[i].Name, out var value) ? value ?? DBNull.Value : DBNull.Value;
                    }
                }
                if (featureDefinition != null)
                {
                    var converted = FromNts(shape, featureDefinition.GetSpatialReference(), featureDefinition.GetShapeType());
                    if (converted == null && !keepEmpty)
                    {
                        ids.Add(null);
                        continue;
                    }
                    buffer[featureDefinition.GetShapeField()] = (object)converted ?? DBNull.Value;
                }
                ids.Add(cursor.Insert(buffer));
            }
            cursor.Flush();
            return ids;
        }

        public static NtsGeometry ToNts(Geometry geometry)
            => new WKBReader().Read(GeometryEngine.Instance.ExportToWKB(WkbExportFlags.WkbExportDefaults, geometry));

        /// <summary>The parts of the geometry with the dimension of the shape type, as such a shape; null if none is left.</summary>
        public static Geometry FromNts(NtsGeometry geometry, SpatialReference spatialReference, GeometryType shapeType)
        {
            if (geometry == null || geometry.IsEmpty)
            {
                return null;
            }
            int dimension = shapeType == GeometryType.Polygon ? 2 : shapeType == GeometryType.Polyline ? 1 : 0;
            var parts = Flatten(geometry).Where(g => !g.IsEmpty && (int)g.Dimension == dimension).ToList();
            if (parts.Count == 0)
            {
                return null;
            }
            var factory = geometry.Factory;
            NtsGeometry result;
            switch (shapeType)
            {
                case GeometryType.Polygon:
                    result = factory.CreateMultiPolygon(parts.Cast<NetTopologySuite.Geometries.Polygon>().ToArray());
                    break;
                case GeometryType.Polyline:
                    result = factory.CreateMultiLineString(parts.Cast<NetTopologySuite.Geometries.LineString>().ToArray());
                    break;
                case GeometryType.Multipoint:
                    result = factory.CreateMultiPoint(parts.Cast<NetTopologySuite.Geometries.Point>().ToArray());
                    break;
                default:
                    result = parts[0];
                    break;
            }
            return GeometryEngine.Instance.ImportFromWKB(WkbImportFlags.WkbImportDefaults, new WKBWriter().Write(result), spatialReference);
        }

        public static IEnumerable<NtsGeometry> Flatten(NtsGeometry geometry)
        {
            if (geometry is NetTopologySuite.Geometries.GeometryCollection collection)
            {
                for (int i = 0; i < collection.NumGeometries; i++)
                {
                    foreach (var part in Flatten(collection.GetGeometryN(i)))
                    {
                        yield return part;
                    }
                }
            }
            else if (geometry != null)
            {
                yield return geometry;
            }
        }
    }
}
