// Stands in for ArcGIS.Core.Data.Table and FeatureClass of the ArcGIS Pro SDK: rows kept in SQLite, shapes as WKB, spatial filters evaluated by NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries.Prepared;

namespace ArcGIS.Core.Data
{
    using ArcGIS.Core.Geometry;

    public class Table : Dataset
    {
        private TableSchema _schema;
        private int _schemaVersion;

        internal Table(Datastore datastore, TableSchema schema) : base(datastore, schema.Name)
        {
            _schema = schema;
            _schemaVersion = datastore.Store?.SchemaVersion ?? 0;
        }

        /// <summary>The table's schema; read again when the geodatabase's schema changed since (e.g. a field added by a tool).</summary>
        internal TableSchema Schema
        {
            get
            {
                if (Datastore is Geodatabase geodatabase && geodatabase.Store != null && geodatabase.Store.SchemaVersion != _schemaVersion)
                {
                    _schemaVersion = geodatabase.Store.SchemaVersion;
                    _schema = geodatabase.LoadSchema(_schema.Name) ?? _schema;
                }
                return _schema;
            }
        }

        internal SqliteStore Store => Datastore.Store;

        public TableDefinition GetDefinition() => new TableDefinition(Schema);

        /// <summary>
        /// The recycle flag is ignored here, so every row the cursor gives is a new object. In the
        /// ArcGIS Pro SDK, a recycling cursor hands back the same row object on each move, with its
        /// values replaced.
        /// </summary>
        public RowCursor Search(QueryFilter queryFilter = null, bool recycle = true)
            => new RowCursor(Read(queryFilter));

        /// <summary>Like <see cref="Search"/>; the cursor's Update writes a changed row back.</summary>
        public RowCursor CreateUpdateCursor(QueryFilter queryFilter, bool recycle)
            => new RowCursor(Read(queryFilter));

        public int GetCount(QueryFilter queryFilter = null)
        {
            if (queryFilter is SpatialQueryFilter spatial && spatial.FilterGeometry != null)
            {
                return Read(queryFilter).Count;
            }
            var (where, parameters) = WhereSql(queryFilter, null);
            string sql = "SELECT COUNT(*) FROM (" + Schema.SelectSql + where + ")";
            return Convert.ToInt32(Store.Scalar(sql, parameters), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This takes only the filter. The ArcGIS Pro SDK's Select also takes a selection type and
        /// a selection option, which this stub does not offer.
        /// </summary>
        public Selection Select(QueryFilter queryFilter = null)
            => new Selection(this, Read(queryFilter).Select(r => r.ObjectId));

        public RowBuffer CreateRowBuffer() => new RowBuffer(this);

        public InsertCursor CreateInsertCursor() => new InsertCursor(this);

        /// <summary>Inserts the buffer's values and returns the new row.</summary>
        public Row CreateRow(RowBuffer rowBuffer)
        {
            long objectId = Insert(rowBuffer.Values);
            return Read(new QueryFilter { ObjectIDs = new List<long> { objectId } }).First();
        }

        public void DeleteRows(QueryFilter queryFilter)
        {
            var ids = Read(queryFilter).Select(r => r.ObjectId).ToList();
            Store.InTransaction(() =>
            {
                foreach (var id in ids)
                {
                    DeleteRow(id);
                }
            });
        }

        /// <summary>
        /// This is always false here. The ArcGIS Pro SDK returns true for a table that comes from a
        /// join.
        /// </summary>
        public bool IsJoinedTable() => false;

        public Join GetJoin() => throw new InvalidOperationException("The table " + Name + " is not joined.");

        internal Row MakeRow(object[] values, long objectId)
            => Schema.IsFeatureClass ? new Feature((FeatureClass)this, values, objectId) : new Row(this, values, objectId);

        /// <summary>The rows that pass the filter (and, if given, whose ids are in <paramref name="onlyIds"/>).</summary>
        internal List<Row> Read(QueryFilter queryFilter, ISet<long> onlyIds = null)
        {
            var (where, parameters) = WhereSql(queryFilter, onlyIds);
            string sql = Schema.SelectSql + where;
            if (!string.IsNullOrWhiteSpace(queryFilter?.PostfixClause))
            {
                sql += " " + queryFilter.PostfixClause;
            }
            var raw = Store.Query(sql, out var columns, out _, parameters);
            int rowIdColumn = Array.FindIndex(columns, c => c == TableSchema.RowIdColumn);
            var columnOfField = Schema.Fields
                .Select(f => Array.FindIndex(columns, c => c != TableSchema.RowIdColumn && string.Equals(c, f.Name, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            int oidIndex = Schema.FindField(Schema.OidField);

            IPreparedGeometry filterGeometry = null;
            var relationship = SpatialRelationship.Intersects;
            if (queryFilter is SpatialQueryFilter spatial && spatial.FilterGeometry != null && Schema.IsFeatureClass)
            {
                filterGeometry = PreparedGeometryFactory.Prepare(spatial.FilterGeometry.ToNts());
                relationship = spatial.SpatialRelationship;
            }
            int shapeIndex = Schema.FindField(Schema.ShapeField);

            var rows = new List<Row>(raw.Count);
            long ordinal = 0;
            foreach (var record in raw)
            {
                ordinal++;
                var values = new object[Schema.Fields.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = columnOfField[i] >= 0 ? Schema.Decode(i, record[columnOfField[i]]) : DBNull.Value;
                }
                long objectId = rowIdColumn >= 0
                    ? Convert.ToInt64(record[rowIdColumn], CultureInfo.InvariantCulture)
                    : oidIndex >= 0 && !(values[oidIndex] is DBNull) ? Convert.ToInt64(values[oidIndex], CultureInfo.InvariantCulture) : ordinal;
                if (Schema.OidExpression == null && onlyIds != null && !onlyIds.Contains(objectId))
                {
                    continue;
                }
                if (filterGeometry != null)
                {
                    if (!(values[shapeIndex] is Geometry shape) || shape.IsEmpty)
                    {
                        continue;
                    }
                    var nts = shape.ToNts();
                    // Only Contains is checked by its own rule. Every other spatial relationship,
                    // such as Within, Touches, Crosses or Overlaps, is treated here as Intersects,
                    // unlike the ArcGIS Pro SDK, which evaluates each by its own rule.
                    bool passes = relationship == SpatialRelationship.Contains ? filterGeometry.Contains(nts) : filterGeometry.Intersects(nts);
                    if (!passes)
                    {
                        continue;
                    }
                }
                rows.Add(MakeRow(values, objectId));
            }
            return rows;
        }

        private (string Where, (string, object)[] Parameters) WhereSql(QueryFilter queryFilter, ISet<long> onlyIds)
        {
            var conditions = new List<string>();
            var parameters = new List<(string, object)>();
            if (!string.IsNullOrWhiteSpace(queryFilter?.WhereClause))
            {
                conditions.Add("(" + queryFilter.WhereClause + ")");
            }
            string oid = Schema.OidExpression;
            if (queryFilter?.ObjectIDs != null && queryFilter.ObjectIDs.Count > 0)
            {
                if (oid == null)
                {
                    throw new InvalidOperationException("The table " + Name + " has no object id field.");
                }
                conditions.Add(oid + " IN (SELECT value FROM json_each(@filterIds))");
                parameters.Add(("@filterIds", "[" + string.Join(",", queryFilter.ObjectIDs.Select(i => i.ToString(CultureInfo.InvariantCulture))) + "]"));
            }
            if (onlyIds != null && oid != null)
            {
                conditions.Add(oid + " IN (SELECT value FROM json_each(@onlyIds))");
                parameters.Add(("@onlyIds", "[" + string.Join(",", onlyIds.Select(i => i.ToString(CultureInfo.InvariantCulture))) + "]"));
            }
            string where = conditions.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", conditions);
            return (where, parameters.ToArray());
        }

        /// <summary>Inserts a row of values (in field order); returns its object id.</summary>
        internal long Insert(object[] values)
        {
            RequireWritable();
            var columns = new List<string>();
            var parameters = new List<(string, object)>();
            for (int i = 0; i < Schema.Fields.Count; i++)
            {
                var field = Schema.Fields[i];
                if (field.FieldType == FieldType.OID)
                {
                    continue;
                }
                object value = KeptValue(field, values) ?? values[i];
                if (value is DBNull && !IsKept(field))
                {
                    continue;
                }
                columns.Add(SqliteStore.Quote(field.Name));
                parameters.Add(("@p" + parameters.Count, Schema.Encode(i, value)));
            }
            string sql = columns.Count == 0
                ? "INSERT INTO " + SqliteStore.Quote(Schema.PhysicalTable) + " DEFAULT VALUES"
                : "INSERT INTO " + SqliteStore.Quote(Schema.PhysicalTable) + " (" + string.Join(", ", columns) + ") VALUES ("
                  + string.Join(", ", parameters.Select(p => p.Item1)) + ")";
            long objectId = 0;
            lock (Store.Sync)
            {
                Store.Execute(sql, parameters.ToArray());
                objectId = Convert.ToInt64(Store.Scalar("SELECT last_insert_rowid()"), CultureInfo.InvariantCulture);
            }
            AppliedEdits?.Add((this, objectId, EditKind.Create));
            return objectId;
        }

        /// <summary>Writes back the editable values of a row.</summary>
        internal void Update(Row row)
        {
            RequireWritable();
            var sets = new List<string>();
            var parameters = new List<(string, object)>();
            for (int i = 0; i < Schema.Fields.Count; i++)
            {
                var field = Schema.Fields[i];
                if (field.FieldType == FieldType.OID)
                {
                    continue;
                }
                object value = KeptValue(field, row.RawValues);
                if (value != null)
                {
                    row.RawValues[i] = value;
                }
                else
                {
                    value = row.RawValues[i];
                }
                sets.Add(SqliteStore.Quote(field.Name) + " = @p" + parameters.Count);
                parameters.Add(("@p" + parameters.Count, Schema.Encode(i, value)));
            }
            if (sets.Count == 0)
            {
                return;
            }
            parameters.Add(("@rowid", row.ObjectId));
            Store.Execute("UPDATE " + SqliteStore.Quote(Schema.PhysicalTable) + " SET " + string.Join(", ", sets) + " WHERE rowid = @rowid", parameters.ToArray());
            AppliedEdits?.Add((this, row.ObjectId, EditKind.Modify));
        }

        internal void DeleteRow(long objectId)
        {
            RequireWritable();
            Store.Execute("DELETE FROM " + SqliteStore.Quote(Schema.PhysicalTable) + " WHERE rowid = @rowid", ("@rowid", objectId));
            AppliedEdits?.Add((this, objectId, EditKind.Delete));
        }

        internal enum EditKind
        {
            Create,
            Modify,
            Delete,
        }

        /// <summary>The rows written on this thread while a Geodatabase.ApplyEdits runs (null outside one).</summary>
        [ThreadStatic]
        internal static List<(Table Table, long ObjectId, EditKind Kind)> AppliedEdits;

        private void RequireWritable()
        {
            if (Schema.PhysicalTable == null)
            {
                throw new InvalidOperationException("The query table " + Name + " is read only.");
            }
        }

        private bool IsKept(Field field)
            => string.Equals(field.Name, Schema.AreaField, StringComparison.OrdinalIgnoreCase)
               || string.Equals(field.Name, Schema.LengthField, StringComparison.OrdinalIgnoreCase);

        /// <summary>The area or length the geodatabase keeps for the shape, for those fields; otherwise null.</summary>
        private object KeptValue(Field field, object[] values)
        {
            if (!IsKept(field))
            {
                return null;
            }
            var shape = values[Schema.FindField(Schema.ShapeField)] as Geometry;
            if (shape == null || shape.IsEmpty)
            {
                return DBNull.Value;
            }
            if (string.Equals(field.Name, Schema.AreaField, StringComparison.OrdinalIgnoreCase))
            {
                return shape is Polygon polygon ? polygon.Area : 0d;
            }
            return shape is Multipart multipart ? multipart.Length : 0d;
        }
    }

    public class FeatureClass : Table
    {
        internal FeatureClass(Datastore datastore, TableSchema schema) : base(datastore, schema)
        {
        }

        public new FeatureClassDefinition GetDefinition() => new FeatureClassDefinition(Schema);

        /// <summary>Like <see cref="Table.Search"/>, with the rows typed as features.</summary>
        public new FeatureCursor Search(QueryFilter queryFilter = null, bool recycle = true)
            => new FeatureCursor(Read(queryFilter));
    }
}
