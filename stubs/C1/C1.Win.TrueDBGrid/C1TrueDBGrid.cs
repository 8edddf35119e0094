// Stand-in for C1.Win.TrueDBGrid.C1TrueDBGrid: a data grid without painting, bound to a DataTable/DataView/DataSet/list or unbound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace C1.Win.TrueDBGrid
{
    public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

    /// <summary>A value could not be stored. Unless a handler sets Handled, the exception is thrown.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public class C1TrueDBGrid : Control
    {
        internal readonly Style m_styleNormal;
        internal readonly Style m_styleHeading;

        // bound mode: the list shown and its item properties
        object _dataSource;
        IList _list;
        PropertyDescriptorCollection _properties;
        // unbound mode: one value map per row
        readonly List<Dictionary<C1DataColumn, object>> _unbound = new List<Dictionary<C1DataColumn, object>>();
        int _rowHeight = -1;
        int _captionHeight = -1;
        int _updateLevel;

        public C1TrueDBGrid()
        {
            m_styleNormal = new Style { Name = "Normal", Owner = this };
            m_styleHeading = new Style(m_styleNormal) { Name = "Heading", BackColor = SystemColors.Control, ForeColor = SystemColors.ControlText, HorizontalAlignment = AlignHorzEnum.Center };
            CaptionStyle = new Style(m_styleHeading) { Name = "Caption" };
            Styles.Add(m_styleNormal);
            Styles.Add(m_styleHeading);
            Styles.Add(CaptionStyle);
            Columns = new C1DataColumnCollection(this);
            GroupedColumns = new GroupedColumnCollection(this);
            Splits = new SplitCollection(new GroupByView(this));
            Rows = new UnboundRows(this);
        }

        public event ErrorEventHandler Error;

        public event FetchCellStyleEventHandler FetchCellStyle;

        public C1DataColumnCollection Columns { get; }

        public GroupedColumnCollection GroupedColumns { get; }

        public SplitCollection Splits { get; }

        public GridStyleCollection Styles { get; } = new GridStyleCollection();

        public Style CaptionStyle { get; set; }

        public GridLines RowDivider { get; } = new GridLines();

        /// <summary>The unbound rows.</summary>
        public UnboundRows Rows { get; }

        public string Caption { get; set; } = string.Empty;

        public bool ColumnFooters { get; set; }

        public bool AllowAddNew { get; set; }

        public bool AllowUpdate { get; set; } = true;

        public bool AllowDelete { get; set; }

        /// <summary>Default row height in pixels; from the font until set.</summary>
        public int RowHeight
        {
            get { return _rowHeight >= 0 ? _rowHeight : Font.Height + 4; }
            set { _rowHeight = value; }
        }

        public int CaptionHeight
        {
            get { return _captionHeight >= 0 ? _captionHeight : RowHeight; }
            set { _captionHeight = value; }
        }

        /// <summary>Width in pixels of columns that have none of their own.</summary>
        public int DefColWidth { get; set; } = 100;

        /// <summary>The current record.</summary>
        public int Row { get; set; }

        public bool IsBoundMode => _list != null;

        public int RowCount => IsBoundMode ? _list.Count : _unbound.Count;

        public string DataMember { get; private set; } = string.Empty;

        public object DataSource
        {
            get { return _dataSource; }
            set { SetDataBinding(value, DataMember); }
        }

        /// <summary>Changes whenever records, values or grouping change.</summary>
        internal int Version { get; private set; }

        /// <summary>
        /// Only raises a nesting count that nothing in this stub reads, so nothing is held back; in
        /// the real grid BeginUpdate suspends repainting until EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
            _updateLevel++;
        }

        /// <summary>
        /// Only lowers the nesting count and never goes below zero; no redraw follows, unlike the
        /// real grid, where EndUpdate resumes painting and repaints.
        /// </summary>
        public void EndUpdate()
        {
            if (_updateLevel > 0)
            {
                _updateLevel--;
            }
        }

        /// <summary>Switches to unbound mode; the columns stay, the rows are kept in the grid.</summary>
        public void SetDataBinding()
        {
            SetDataBinding(null, string.Empty);
        }

        /// <summary>Binds to a DataTable, DataView, DataSet (with the table name as member) or list.
        /// Columns are made from the list's fields when the grid has none.</summary>
        public void SetDataBinding(object dataSource, string dataMember)
        {
            if (_list is IBindingList old)
            {
                old.ListChanged -= OnListChanged;
            }
            _dataSource = dataSource;
            DataMember = dataMember ?? string.Empty;
            _list = dataSource == null ? null : ResolveList(dataSource, DataMember);
            _properties = null;
            if (_list != null)
            {
                _properties = ListBindingHelper.GetListItemProperties(_list);
                if (_list is IBindingList bindingList)
                {
                    bindingList.ListChanged += OnListChanged;
                }
                if (Columns.Count == 0)
                {
                    foreach (PropertyDescriptor property in _properties)
                    {
                        Columns.Add(new C1DataColumn(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType) { DataField = property.Name });
                    }
                }
            }
            Row = 0;
            DataChanged();
        }

        static IList ResolveList(object dataSource, string dataMember)
        {
            if (dataSource is DataSet dataSet)
            {
                return (dataMember.Length > 0 ? dataSet.Tables[dataMember] : dataSet.Tables[0]).DefaultView;
            }
            if (dataSource is IListSource listSource)
            {
                return listSource.GetList();
            }
            if (dataSource is IList list)
            {
                return list;
            }
            throw new ArgumentException("The data source must be a DataSet, DataTable, DataView or list.", nameof(dataSource));
        }

        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            DataChanged();
        }

        /// <summary>Adds empty rows in unbound mode.</summary>
        public void AddRows(int count)
        {
            for (int i = 0; i < count; i++)
            {
                _unbound.Add(new Dictionary<C1DataColumn, object>());
            }
            DataChanged();
        }

        /// <summary>Appends an empty record and makes it the current row.</summary>
        public void AddNewRec()
        {
            if (!IsBoundMode)
            {
                AddRows(1);
                Row = _unbound.Count - 1;
                return;
            }
            object item;
            if (_list is IBindingList bindingList && bindingList.AllowNew)
            {
                item = bindingList.AddNew();
            }
            else
            {
                item = Activator.CreateInstance(ListBindingHelper.GetListItemType(_list));
                _list.Add(item);
            }
            (item as IEditableObject)?.EndEdit();
            (_list as ICancelAddNew)?.EndNew(_list.IndexOf(item));
            Row = _list.IndexOf(item);
            DataChanged();
        }

        /// <summary>Deletes the current record.</summary>
        public void Delete()
        {
            if (Row < 0 || Row >= RowCount)
            {
                return;
            }
            if (IsBoundMode)
            {
                _list.RemoveAt(Row);
            }
            else
            {
                _unbound.RemoveAt(Row);
            }
            Row = Math.Min(Row, RowCount - 1);
            DataChanged();
        }

        /// <summary>Commits the edits of the current record.</summary>
        public void UpdateData()
        {
            if (IsBoundMode && Row >= 0 && Row < _list.Count)
            {
                (_list[Row] as IEditableObject)?.EndEdit();
            }
            DataChanged();
        }

        /// <summary>The value of a cell, by row and column index.</summary>
        public object this[int row, int col]
        {
            get { return GetData(row, Columns[col], -1); }
            set { SetValue(row, Columns[col], value, true); }
        }

        /// <summary>The stored value of a cell.</summary>
        public object GetData(int row, C1DataColumn column, int unused)
        {
            if (IsBoundMode)
            {
                return Property(column)?.GetValue(_list[row]);
            }
            object value;
            return _unbound[row].TryGetValue(column, out value) ? value : null;
        }

        /// <summary>The text a cell shows: translated by ValueItems, or formatted by NumberFormat.</summary>
        public string GetDisplayData(int row, C1DataColumn column, int unused)
        {
            return FormatDisplay(GetData(row, column, -1), column);
        }

        internal string FormatDisplay(object value, C1DataColumn column)
        {
            if (value == null || value is DBNull)
            {
                return string.Empty;
            }
            if (column.ValueItems.Translate)
            {
                ValueItem item = column.ValueItems.TranslateValue(value.ToString());
                if (item != null)
                {
                    return Convert.ToString(item.DisplayValue);
                }
            }
            string format = Util.NumberFormat.MapFormat(column.NumberFormat);
            if (!string.IsNullOrEmpty(format) && format != "Edit Mask" && format != "FormatText Event" && value is IFormattable formattable)
            {
                try
                {
                    return formattable.ToString(format, CultureInfo.CurrentCulture);
                }
                catch (FormatException)
                {
                    // not a format for this type: shown as plain text
                }
            }
            return value.ToString();
        }

        /// <summary>Stores a value converted to the field's type; a failure raises Error.</summary>
        internal void SetValue(int row, C1DataColumn column, object value, bool commit)
        {
            try
            {
                if (IsBoundMode)
                {
                    PropertyDescriptor property = Property(column);
                    if (property == null)
                    {
                        throw new InvalidOperationException("Column '" + column.Caption + "' is not bound to a field.");
                    }
                    object item = _list[row];
                    object converted = ConvertValue(value, property.PropertyType);
                    (item as IEditableObject)?.BeginEdit();
                    property.SetValue(item, converted ?? (item is DataRowView ? DBNull.Value : null));
                    if (commit)
                    {
                        (item as IEditableObject)?.EndEdit();
                    }
                }
                else
                {
                    _unbound[row][column] = ConvertValue(value, column.DataType);
                }
            }
            catch (Exception ex)
            {
                ErrorEventArgs e = new ErrorEventArgs(ex);
                Error?.Invoke(this, e);
                if (!e.Handled)
                {
                    throw;
                }
            }
            DataChanged();
        }

        static object ConvertValue(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            type = Nullable.GetUnderlyingType(type) ?? type ?? typeof(object);
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            if (type == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
        }

        PropertyDescriptor Property(C1DataColumn column)
        {
            string field = string.IsNullOrEmpty(column.DataField) ? column.Caption : column.DataField;
            return _properties?.Find(field, true);
        }

        internal void OnFetchCellStyle(FetchCellStyleEventArgs e)
        {
            FetchCellStyle?.Invoke(this, e);
        }

        internal void ColumnsChanged()
        {
            foreach (Split split in Splits)
            {
                split.SyncColumns();
            }
            DataChanged();
        }

        internal void DataChanged()
        {
            Version++;
        }

        /// <summary>The rows of an unbound grid.</summary>
        public class UnboundRows
        {
            readonly C1TrueDBGrid _grid;

            internal UnboundRows(C1TrueDBGrid grid)
            {
                _grid = grid;
            }

            public int Count => _grid._unbound.Count;

            public void Clear()
            {
                _grid._unbound.Clear();
                _grid.DataChanged();
            }
        }
    }
}
