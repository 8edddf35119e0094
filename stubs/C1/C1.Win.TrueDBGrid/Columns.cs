// Stand-in for the C1.Win.TrueDBGrid column classes: data columns, display columns, value items, grouped columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace C1.Win.TrueDBGrid
{
    /// <summary>How a group row sums up a column.</summary>
    public enum AggregateEnum { None, Count, Sum }

    /// <summary>A column of data: caption, type, field, format and value translation.</summary>
    public class C1DataColumn
    {
        public C1DataColumn()
            : this(string.Empty, typeof(string))
        {
        }

        public C1DataColumn(string caption, Type dataType)
        {
            Caption = caption;
            DataType = dataType;
        }

        internal C1TrueDBGrid Grid { get; set; }

        public string Caption { get; set; }

        public Type DataType { get; set; }

        /// <summary>Name of the bound field; empty means the caption.</summary>
        public string DataField { get; set; } = string.Empty;

        /// <summary>A named grid format (see Util.NumberFormat) or a .NET format string.</summary>
        public string NumberFormat { get; set; } = string.Empty;

        public string FooterText { get; set; } = string.Empty;

        public AggregateEnum Aggregate { get; set; }

        public ValueItems ValueItems { get; } = new ValueItems();

        /// <summary>The value in the grid's current row; setting it edits the record until UpdateData.</summary>
        public object Value
        {
            get { return Grid.GetData(Grid.Row, this, -1); }
            set { Grid.SetValue(Grid.Row, this, value, false); }
        }
    }

    public class C1DataColumnCollection : IEnumerable<C1DataColumn>
    {
        readonly C1TrueDBGrid _grid;
        readonly List<C1DataColumn> _columns = new List<C1DataColumn>();

        internal C1DataColumnCollection(C1TrueDBGrid grid)
        {
            _grid = grid;
        }

        public int Count => _columns.Count;

        public C1DataColumn this[int index] => _columns[index];

        /// <summary>The column whose DataField or Caption is the name, or null.</summary>
        public C1DataColumn this[string name] =>
            _columns.Find(c => string.Equals(c.DataField, name, StringComparison.OrdinalIgnoreCase))
            ?? _columns.Find(c => string.Equals(c.Caption, name, StringComparison.OrdinalIgnoreCase));

        public int Add(C1DataColumn column)
        {
            column.Grid = _grid;
            _columns.Add(column);
            _grid.ColumnsChanged();
            return _columns.Count - 1;
        }

        public void Clear()
        {
            _columns.Clear();
            _grid.ColumnsChanged();
        }

        public int IndexOf(C1DataColumn column) => _columns.IndexOf(column);

        public IEnumerator<C1DataColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>How a data column is shown in a split.</summary>
    public class C1DisplayColumn
    {
        internal C1DataColumn m_dataCol;
        readonly Split _split;
        int _width = -1;

        internal C1DisplayColumn(Split split, C1DataColumn dataColumn)
        {
            _split = split;
            m_dataCol = dataColumn;
            C1TrueDBGrid grid = split.Grid;
            Style = new Style(grid.m_styleNormal);
            HeadingStyle = new Style(grid.m_styleHeading);
            FooterStyle = new Style(split.FooterStyle);
        }

        public C1DataColumn DataColumn => m_dataCol;

        public string Name => m_dataCol.Caption;

        /// <summary>Width in pixels; the grid's DefColWidth until set.</summary>
        public int Width
        {
            get { return _width >= 0 ? _width : _split.Grid.DefColWidth; }
            set { _width = value; }
        }

        public bool Visible { get; set; } = true;

        public bool Frozen { get; set; }

        public ColumnMergeEnum Merge { get; set; }

        public Style Style { get; set; }

        public Style HeadingStyle { get; set; }

        public Style FooterStyle { get; set; }
    }

    public class C1DisplayColumnCollection : IEnumerable<C1DisplayColumn>
    {
        readonly List<C1DisplayColumn> _columns = new List<C1DisplayColumn>();

        public int Count => _columns.Count;

        public C1DisplayColumn this[int index] => _columns[index];

        public C1DisplayColumn this[C1DataColumn dataColumn] => _columns.Find(c => c.m_dataCol == dataColumn);

        public int IndexOf(C1DisplayColumn column) => _columns.IndexOf(column);

        internal List<C1DisplayColumn> Items => _columns;

        public IEnumerator<C1DisplayColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Pairs of stored value and display value for a column.</summary>
    public class ValueItems
    {
        /// <summary>Whether the display shows DisplayValue instead of the stored value.</summary>
        public bool Translate { get; set; }

        public Collection<ValueItem> Values { get; } = new Collection<ValueItem>();

        /// <summary>The item whose stored value has this text, or null.</summary>
        public ValueItem TranslateValue(string value)
        {
            foreach (ValueItem item in Values)
            {
                if (string.Equals(Convert.ToString(item.Value), value))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>The stored value for a display text; the text itself when no item shows it.</summary>
        internal object getValue(string displayValue)
        {
            foreach (ValueItem item in Values)
            {
                if (string.Equals(Convert.ToString(item.DisplayValue), displayValue))
                {
                    return item.Value;
                }
            }
            return displayValue;
        }
    }

    public class ValueItem
    {
        public ValueItem()
        {
        }

        public ValueItem(object value, object displayValue)
        {
            Value = value;
            DisplayValue = displayValue;
        }

        public object Value { get; set; }

        public object DisplayValue { get; set; }
    }

    /// <summary>The columns the rows are grouped by, outermost first.</summary>
    public class GroupedColumnCollection : IEnumerable<C1DataColumn>
    {
        readonly C1TrueDBGrid _grid;
        readonly List<C1DataColumn> _columns = new List<C1DataColumn>();

        internal GroupedColumnCollection(C1TrueDBGrid grid)
        {
            _grid = grid;
        }

        public int Count => _columns.Count;

        public C1DataColumn this[int index] => _columns[index];

        public void Add(C1DataColumn column)
        {
            _columns.Add(column);
            _grid.DataChanged();
        }

        public void Clear()
        {
            _columns.Clear();
            _grid.DataChanged();
        }

        public IEnumerator<C1DataColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
