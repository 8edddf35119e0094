// Stands in for the host's internal table catalog: the fields of a table or feature class, where its rows are kept, and how values are stored in SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    /// <summary>What a table is: its fields and the SQL it is read from.</summary>
    internal sealed class TableSchema
    {
        public const string RowIdColumn = "__rowid__";
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        public string Name { get; set; }

        public List<Field> Fields { get; set; } = new List<Field>();

        public string OidField { get; set; } = string.Empty;

        public string ShapeField { get; set; }

        public GeometryType ShapeType { get; set; } = GeometryType.Unknown;

        public SpatialReference SpatialReference { get; set; }

        public bool HasZ { get; set; }

        public bool HasM { get; set; }

        public string AreaField { get; set; } = string.Empty;

        public string LengthField { get; set; } = string.Empty;

        /// <summary>The SQLite table the rows live in; null for a query, which is read only.</summary>
        public string PhysicalTable { get; set; }

        /// <summary>For a query: its SQL.</summary>
        public string Query { get; set; }

        public bool IsFeatureClass => !string.IsNullOrEmpty(ShapeField);

        public int FindField(string name)
            => name == null ? -1 : Fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The select that reads all rows, with the row id first where the table has one.</summary>
        public string SelectSql => PhysicalTable != null
            ? "SELECT rowid AS " + SqliteStore.Quote(RowIdColumn) + ", * FROM " + SqliteStore.Quote(PhysicalTable)
            : "SELECT * FROM (" + Query + ")";

        /// <summary>The expression that names a row's object id in a where clause.</summary>
        public string OidExpression => PhysicalTable != null ? "rowid" : (string.IsNullOrEmpty(OidField) ? null : SqliteStore.Quote(OidField));

        /// <summary>Turns a stored value into the value the host hands out for the field.</summary>
        public object Decode(int fieldIndex, object raw)
        {
            if (raw == null || raw is DBNull)
            {
                return DBNull.Value;
            }
            var field = Fields[fieldIndex];
            switch (field.FieldType)
            {
                case FieldType.OID:
                case FieldType.BigInteger:
                    return Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                case FieldType.Integer:
                    return Convert.ToInt32(raw, CultureInfo.InvariantCulture);
                case FieldType.SmallInteger:
                    return Convert.ToInt16(raw, CultureInfo.InvariantCulture);
                case FieldType.Single:
                    return Convert.ToSingle(raw, CultureInfo.InvariantCulture);
                case FieldType.Double:
                    return Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                case FieldType.Date:
                    if (raw is string text && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                    {
                        return date;
                    }
                    return raw;
                case FieldType.Blob:
                    return raw is byte[] bytes ? new MemoryStream(bytes) : raw;
                case FieldType.Geometry:
                    return raw is byte[] wkb ? NtsConversion.FromWkb(wkb, SpatialReference, ShapeType) : raw;
                default:
                    return raw is byte[] ? raw : Convert.ToString(raw, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Turns a value given for the field into what SQLite stores.</summary>
        public object Encode(int fieldIndex, object value)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }
            var field = Fields[fieldIndex];
            switch (field.FieldType)
            {
                case FieldType.OID:
                case FieldType.BigInteger:
                case FieldType.Integer:
                case FieldType.SmallInteger:
                    return value is string s && s.Length == 0 ? DBNull.Value : Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case FieldType.Single:
                case FieldType.Double:
                    return value is string d && d.Length == 0 ? DBNull.Value : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case FieldType.Date:
                    return value is DateTime time ? time.ToString(DateFormat, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
                case FieldType.Blob:
                    return value is MemoryStream stream ? stream.ToArray() : value;
                case FieldType.Geometry:
                    return value is Geometry geometry ? NtsConversion.ToWkb(geometry) : value;
                default:
                    return value is byte[] ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The SQLite column type for a field type.</summary>
        public static string SqlType(FieldType type)
        {
            switch (type)
            {
                case FieldType.OID:
                case FieldType.SmallInteger:
                case FieldType.Integer:
                case FieldType.BigInteger:
                    return "INTEGER";
                case FieldType.Single:
                case FieldType.Double:
                    return "REAL";
                case FieldType.Blob:
                case FieldType.Geometry:
                    return "BLOB";
                case FieldType.Date:
                    return "DATETIME";
                default:
                    return "TEXT";
            }
        }

        /// <summary>The field type for a SQLite column type (for plain SQLite databases).</summary>
        public static FieldType FieldTypeOf(string declaredType, out int length)
        {
            length = 0;
            string type = (declaredType ?? string.Empty).Trim().ToUpperInvariant();
            int open = type.IndexOf('(');
            if (open >= 0)
            {
                var size = new string(type.Substring(open + 1).TakeWhile(char.IsDigit).ToArray());
                int.TryParse(size, out length);
                type = type.Substring(0, open).Trim();
            }
            if (type.Contains("POINT") || type.Contains("LINESTRING") || type.Contains("POLYGON") || type.Contains("GEOMETRY") || type.Contains("SHAPE"))
            {
                return FieldType.Geometry;
            }
            if (type == "SMALLINT" || type == "INT16" || type == "TINYINT")
            {
                return FieldType.SmallInteger;
            }
            if (type == "BIGINT" || type == "INT64")
            {
                return FieldType.BigInteger;
            }
            if (type.Contains("INT") || type == "BOOLEAN" || type == "BOOL")
            {
                return FieldType.Integer;
            }
            if (type == "FLOAT" && length > 0 && length <= 24 || type == "SINGLE")
            {
                return FieldType.Single;
            }
            if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB") || type.Contains("NUMERIC") || type.Contains("DECIMAL"))
            {
                return FieldType.Double;
            }
            if (type.Contains("DATE") || type.Contains("TIME"))
            {
                return FieldType.Date;
            }
            if (type.Contains("BLOB"))
            {
                return FieldType.Blob;
            }
            return FieldType.String;
        }

        /// <summary>The geometry type a SQLite column type names.</summary>
        public static GeometryType ShapeTypeOf(string declaredType)
        {
            string type = (declaredType ?? string.Empty).ToUpperInvariant();
            if (type.Contains("POLYGON"))
            {
                return GeometryType.Polygon;
            }
            if (type.Contains("LINESTRING"))
            {
                return GeometryType.Polyline;
            }
            if (type.Contains("MULTIPOINT"))
            {
                return GeometryType.Multipoint;
            }
            if (type.Contains("POINT"))
            {
                return GeometryType.Point;
            }
            return GeometryType.Unknown;
        }
    }
}
