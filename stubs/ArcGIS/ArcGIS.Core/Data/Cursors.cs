// Stands in for ArcGIS.Core.Data.RowCursor, InsertCursor and Selection of the ArcGIS Pro SDK: reading, inserting and holding sets of rows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Data
{
    /// <summary>Walks the rows a search found (read when the search ran).</summary>
    public class RowCursor : IDisposable
    {
        private readonly IEnumerator<Row> _rows;

        internal RowCursor(IEnumerable<Row> rows)
        {
            _rows = rows.GetEnumerator();
        }

        public Row Current { get; private set; }

        public bool MoveNext()
        {
            if (_rows.MoveNext())
            {
                Current = _rows.Current;
                return true;
            }
            Current = null;
            return false;
        }

        /// <summary>Writes the changed values of a row of this cursor back.</summary>
        public void Update(Row row) => row.Store();

        public void Dispose()
        {
            _rows.Dispose();
        }
    }

    /// <summary>A cursor over the rows of a feature class.</summary>
    public sealed class FeatureCursor : RowCursor
    {
        internal FeatureCursor(IEnumerable<Row> rows) : base(rows)
        {
        }

        public new Feature Current => (Feature)base.Current;
    }

    /// <summary>Inserts rows; the inserts up to a flush (or the end) form one transaction.</summary>
    public sealed class InsertCursor : IDisposable
    {
        private readonly Table _table;
        private bool _open;

        internal InsertCursor(Table table)
        {
            _table = table;
        }

        /// <summary>Inserts the buffer's values; returns the new row's object id.</summary>
        public long Insert(RowBuffer rowBuffer)
        {
            if (!_open)
            {
                _table.Store.Begin();
                _open = true;
            }
            return _table.Insert(rowBuffer.Values);
        }

        public void Flush()
        {
            if (_open)
            {
                _open = false;
                _table.Store.End(true);
            }
        }

        public void Dispose()
        {
            Flush();
        }
    }

    /// <summary>A set of object ids of one table.</summary>
    public sealed class Selection : IDisposable
    {
        private readonly List<long> _objectIds;

        internal Selection(Table table, IEnumerable<long> objectIds)
        {
            Table = table;
            _objectIds = objectIds.Distinct().ToList();
        }

        internal Table Table { get; }

        public IReadOnlyList<long> GetObjectIDs() => _objectIds.AsReadOnly();

        public long GetCount() => _objectIds.Count;

        /// <summary>The selected rows that also pass the filter.</summary>
        public RowCursor Search(QueryFilter queryFilter = null, bool recycle = true)
        {
            var ids = new HashSet<long>(_objectIds);
            if (queryFilter?.ObjectIDs != null && queryFilter.ObjectIDs.Count > 0)
            {
                ids.IntersectWith(queryFilter.ObjectIDs);
            }
            return new RowCursor(Table.Read(queryFilter, ids));
        }

        public void Dispose()
        {
        }
    }
}
