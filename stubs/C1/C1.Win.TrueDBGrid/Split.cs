// Stand-in for the C1.Win.TrueDBGrid split classes (Split, GroupByView, view rows, group rows).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using C1.Win.TrueDBGrid.BaseGrid;

namespace C1.Win.TrueDBGrid
{
    public delegate void FetchCellStyleEventHandler(object sender, FetchCellStyleEventArgs e);

    /// <summary>Lets a handler change the style of one data cell.</summary>
    public class FetchCellStyleEventArgs : EventArgs
    {
        internal FetchCellStyleEventArgs(Split split, int row, int col, string text, Style cellStyle)
        {
            Split = split;
            Row = row;
            Col = col;
            Text = text;
            CellStyle = cellStyle;
        }

        public Split Split { get; }
        public int Row { get; }
        public int Col { get; }
        public string Text { get; }
        public Style CellStyle { get; }
    }

    /// <summary>A view of the grid's columns and rows.</summary>
    public class Split
    {
        int _columnCaptionHeight = -1;

        internal Split(C1TrueDBGrid grid)
        {
            Grid = grid;
            FooterStyle = new Style(grid.m_styleHeading);
            Rows = new ViewRowCollection(grid);
        }

        internal C1TrueDBGrid Grid { get; }

        public C1DisplayColumnCollection DisplayColumns { get; } = new C1DisplayColumnCollection();

        public ViewRowCollection Rows { get; }

        public Style FooterStyle { get; set; }

        /// <summary>Height of the column heading row in pixels; the grid's RowHeight until set.</summary>
        public int ColumnCaptionHeight
        {
            get { return _columnCaptionHeight >= 0 ? _columnCaptionHeight : Grid.RowHeight; }
            set { _columnCaptionHeight = value; }
        }

        /// <summary>A new style for one cell: the column's style, changed by FetchCellStyle handlers.</summary>
        public Style GetDataCellStyle(ViewRow row, int rowIndex, int colIndex, string text)
        {
            Style style = new Style(DisplayColumns[colIndex].Style);
            Grid.OnFetchCellStyle(new FetchCellStyleEventArgs(this, rowIndex, colIndex, text, style));
            return style;
        }

        /// <summary>One display column per data column, in the data columns' order.</summary>
        internal void SyncColumns()
        {
            List<C1DisplayColumn> items = DisplayColumns.Items;
            items.RemoveAll(d => Grid.Columns.IndexOf(d.m_dataCol) < 0);
            foreach (C1DataColumn column in Grid.Columns)
            {
                if (DisplayColumns[column] == null)
                {
                    items.Add(new C1DisplayColumn(this, column));
                }
            }
            items.Sort((a, b) => Grid.Columns.IndexOf(a.m_dataCol).CompareTo(Grid.Columns.IndexOf(b.m_dataCol)));
        }
    }

    /// <summary>The split that shows group rows when the grid has grouped columns.</summary>
    public class GroupByView : Split
    {
        internal GroupByView(C1TrueDBGrid grid)
            : base(grid)
        {
        }

        /// <summary>The group's value as the column displays it.</summary>
        public string getGroupedData(GroupRow row, int index, C1DisplayColumn column)
        {
            return Grid.FormatDisplay(row.m_value, column.DataColumn);
        }

        /// <summary>The column's aggregate over the group's records ("" for none).</summary>
        public object GetData(GroupRow row, int index, C1DisplayColumn column)
        {
            C1DataColumn dataColumn = column.DataColumn;
            switch (dataColumn.Aggregate)
            {
                case AggregateEnum.Count:
                    return row.m_records.Count;
                case AggregateEnum.Sum:
                    return row.m_records.Select(r => Grid.GetData(r, dataColumn, -1))
                        .Where(v => v != null && !(v is DBNull)).Sum(v => Convert.ToDecimal(v));
                default:
                    return string.Empty;
            }
        }
    }

    public class SplitCollection : IEnumerable<Split>
    {
        readonly List<Split> _splits = new List<Split>();

        internal SplitCollection(Split first)
        {
            _splits.Add(first);
        }

        public int Count => _splits.Count;

        public Split this[int index] => _splits[index];

        public IEnumerator<Split> GetEnumerator() => _splits.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The rows as shown: one per record (plus the add-new row when adding is allowed), or group
    /// rows followed by their members when grouped. Rebuilt when the data changes.</summary>
    public class ViewRowCollection : IEnumerable<ViewRow>
    {
        readonly C1TrueDBGrid _grid;
        readonly List<ViewRow> _records = new List<ViewRow>();
        List<ViewRow> _rows = new List<ViewRow>();
        int _version = -1;
        int _recordCount = -1;

        internal ViewRowCollection(C1TrueDBGrid grid)
        {
            _grid = grid;
        }

        public int Count => Items.Count;

        public ViewRow this[int index] => Items[index];

        public IEnumerator<ViewRow> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        List<ViewRow> Items
        {
            get
            {
                int count = _grid.RowCount;
                if (_version != _grid.Version || _recordCount != count)
                {
                    Rebuild(count);
                    _version = _grid.Version;
                    _recordCount = count;
                }
                return _rows;
            }
        }

        void Rebuild(int count)
        {
            // Record rows keep their height and visibility across rebuilds.
            while (_records.Count < count)
            {
                _records.Add(new ViewRow(_records.Count));
            }
            _records.RemoveRange(count, _records.Count - count);
            _rows = new List<ViewRow>();
            if (_grid.GroupedColumns.Count == 0)
            {
                _rows.AddRange(_records);
                if (_grid.AllowAddNew)
                {
                    _rows.Add(new ViewRow(-1));
                }
            }
            else
            {
                AddGroups(Enumerable.Range(0, count).ToList(), 0, null);
            }
        }

        void AddGroups(List<int> records, int level, GroupRow parent)
        {
            if (level == _grid.GroupedColumns.Count)
            {
                foreach (int record in records)
                {
                    _rows.Add(_records[record]);
                    parent.m_rows.Add(_records[record]);
                }
                return;
            }
            C1DataColumn column = _grid.GroupedColumns[level];
            var groups = records.GroupBy(r => Normalize(_grid.GetData(r, column, -1))).OrderBy(g => g.Key, Comparer<object>.Default);
            foreach (var group in groups)
            {
                List<int> members = group.ToList();
                GroupRow row = new GroupRow(level, group.Key, members);
                _rows.Add(row);
                parent?.m_rows.Add(row);
                AddGroups(members, level + 1, row);
            }
        }

        static object Normalize(object value) => value is DBNull ? null : value;
    }
}

namespace C1.Win.TrueDBGrid.BaseGrid
{
    /// <summary>A shown row. DataRowIndex is the record index, -1 for the add-new row.</summary>
    public class ViewRow
    {
        internal ViewRow(int dataRowIndex)
        {
            DataRowIndex = dataRowIndex;
        }

        public int DataRowIndex { get; }

        /// <summary>Height in pixels; -1 means the grid's RowHeight.</summary>
        public int Height { get; set; } = -1;

        public bool Visible { get; set; } = true;
    }

    /// <summary>A group heading row: the grouped value at one level, and the rows under it.</summary>
    public class GroupRow : ViewRow
    {
        internal readonly object m_value;
        internal readonly List<int> m_records;
        internal readonly List<ViewRow> m_rows = new List<ViewRow>();

        internal GroupRow(int level, object value, List<int> records)
            : base(records[0])
        {
            Level = level;
            m_value = value;
            m_records = records;
        }

        public int Level { get; }

        /// <summary>The grouped value as plain text.</summary>
        public string GroupedText => m_value == null ? string.Empty : m_value.ToString();
    }
}
