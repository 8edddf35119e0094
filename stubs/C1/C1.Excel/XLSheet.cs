// Stand-in for C1.Excel.XLSheet and its rows, columns, cells, merged ranges and print settings (ComponentOne Excel).
using System;
using System.Collections;
using System.Collections.Generic;

namespace C1.Excel
{
    /// <summary>One worksheet: a sparse grid of cells plus row/column settings. Sizes are in twips.</summary>
    public class XLSheet
    {
        readonly Dictionary<long, XLCell> _cells = new Dictionary<long, XLCell>();

        internal XLSheet(C1XLBook book, string name)
        {
            Book = book;
            Name = name;
            Rows = new XLRowCollection();
            Columns = new XLColumnCollection();
        }

        public C1XLBook Book { get; }

        public string Name { get; set; }

        /// <summary>Default row height in twips (15 pt).</summary>
        public int DefaultRowHeight { get; set; } = 300;

        /// <summary>Default column width in twips (64 px).</summary>
        public int DefaultColumnWidth { get; set; } = 960;

        public XLRowCollection Rows { get; }

        public XLColumnCollection Columns { get; }

        public XLCellRangeCollection MergedCells { get; } = new XLCellRangeCollection();

        public XLPrintSettings PrintSettings { get; } = new XLPrintSettings();

        public bool ShowGridLines { get; set; } = true;

        /// <summary>Whether outline summary rows sit below their detail rows.</summary>
        public bool OutlinesBelow { get; set; } = true;

        /// <summary>The cell at (row, col), created (with its row and column) if it does not exist.</summary>
        public XLCell this[int row, int col]
        {
            get
            {
                XLCell cell = GetCell(row, col);
                if (cell == null)
                {
                    Rows.EnsureCount(row + 1);
                    Columns.EnsureCount(col + 1);
                    cell = new XLCell();
                    _cells[Key(row, col)] = cell;
                }
                return cell;
            }
        }

        /// <summary>The cell at (row, col), or null when it was never created.</summary>
        public XLCell GetCell(int row, int col)
        {
            XLCell cell;
            return _cells.TryGetValue(Key(row, col), out cell) ? cell : null;
        }

        internal IEnumerable<KeyValuePair<long, XLCell>> AllCells => _cells;

        internal static long Key(int row, int col) => ((long)row << 20) | (uint)col;

        internal static int RowOf(long key) => (int)(key >> 20);

        internal static int ColOf(long key) => (int)(key & 0xFFFFF);
    }

    /// <summary>A cell: value (string, double, DateTime, bool, or an Exception for an error value) and style.</summary>
    public class XLCell
    {
        public object Value { get; set; }

        public XLStyle Style { get; set; }

        public string Text => Value == null ? string.Empty : Value is Exception ? ((Exception)Value).Message : Value.ToString();
    }

    public class XLRow
    {
        /// <summary>Height in twips; negative means the sheet default.</summary>
        public int Height { get; set; } = -1;

        public bool Visible { get; set; } = true;

        public int OutlineLevel { get; set; }
    }

    public class XLColumn
    {
        /// <summary>Width in twips; negative means the sheet default.</summary>
        public int Width { get; set; } = -1;

        public bool Visible { get; set; } = true;

        public XLStyle Style { get; set; }
    }

    /// <summary>Rows of a sheet; the indexer creates rows up to the index, Count is the used extent.</summary>
    public class XLRowCollection : IEnumerable<XLRow>
    {
        readonly List<XLRow> _rows = new List<XLRow>();

        public int Count => _rows.Count;

        /// <summary>Number of rows frozen at the top.</summary>
        public int Frozen { get; set; }

        public XLRow this[int index]
        {
            get
            {
                EnsureCount(index + 1);
                return _rows[index];
            }
        }

        internal void EnsureCount(int count)
        {
            while (_rows.Count < count)
            {
                _rows.Add(new XLRow());
            }
        }

        public IEnumerator<XLRow> GetEnumerator() => _rows.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Columns of a sheet; the indexer creates columns up to the index, Count is the used extent.</summary>
    public class XLColumnCollection : IEnumerable<XLColumn>
    {
        readonly List<XLColumn> _columns = new List<XLColumn>();

        public int Count => _columns.Count;

        /// <summary>Number of columns frozen at the left.</summary>
        public int Frozen { get; set; }

        public XLColumn this[int index]
        {
            get
            {
                EnsureCount(index + 1);
                return _columns[index];
            }
        }

        internal void EnsureCount(int count)
        {
            while (_columns.Count < count)
            {
                _columns.Add(new XLColumn());
            }
        }

        public IEnumerator<XLColumn> GetEnumerator() => _columns.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A rectangular block of cells, bounds included.</summary>
    public class XLCellRange
    {
        public XLCellRange(int rowFrom, int rowTo, int colFrom, int colTo)
        {
            RowFrom = rowFrom;
            RowTo = rowTo;
            ColumnFrom = colFrom;
            ColumnTo = colTo;
        }

        public int RowFrom { get; }

        public int RowTo { get; }

        public int ColumnFrom { get; }

        public int ColumnTo { get; }
    }

    public class XLCellRangeCollection : IEnumerable<XLCellRange>
    {
        readonly List<XLCellRange> _ranges = new List<XLCellRange>();

        public void Add(XLCellRange range)
        {
            _ranges.Add(range);
        }

        public IEnumerator<XLCellRange> GetEnumerator() => _ranges.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Page setup of a sheet; margins in inches, PaperKind as System.Drawing.Printing.PaperKind.</summary>
    public class XLPrintSettings
    {
        public short PaperKind { get; set; }

        public bool Landscape { get; set; }

        public double MarginLeft { get; set; } = 0.75;

        public double MarginRight { get; set; } = 0.75;

        public double MarginTop { get; set; } = 1.0;

        public double MarginBottom { get; set; } = 1.0;
    }
}
