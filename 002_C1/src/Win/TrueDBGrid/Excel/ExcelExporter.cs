/*
 * Copies a C1TrueDBGrid's data to and from a single worksheet through C1.Excel. Import loads a
 * workbook, infers each column's type from the cells below the frozen rows, builds or reuses grid
 * columns, clears the old data and copies the rows at the sheet's deepest outline level. Export
 * writes a heading row and an optional caption row, then hands each top-level view row to
 * ProcessRow, which recurses through group rows, raises the outline level per group depth and
 * records merged runs; footers are written last. Export fills _sheet, _mergeList, _columnFormats
 * and _firstVisibleCol before ProcessRow reads them, so ProcessRow only works inside an Export
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Data;

using C1.Win.TrueDBGrid;
using C1.Win.TrueDBGrid.BaseGrid;
using C1.Excel;
using C1.Win.TrueDBGrid.Util;
using C1.Win.Util;

namespace C1.Win.TrueDBGrid.Excel
{
    internal class ExcelExporter
    {
        C1TrueDBGrid _grid;
        /// <summary>
        /// Only the grid's first split is read or written, on both import and export.
        /// </summary>
        Split _split;
        C1DisplayColumnCollection _displayColumns;
        /// <summary>
        /// Filled once per export, one entry per exported column; ProcessRow reads it to choose raw
        /// or display data and to set each cell's Excel format.
        /// </summary>
        Dictionary<C1DisplayColumn, ColumnFormat> _columnFormats;
        /// <summary>
        /// The sheet read or written by the current Import or Export call; ConvertStyle builds its
        /// styles on this sheet's book.
        /// </summary>
        XLSheet _sheet;
        /// <summary>
        /// Per exported column, the sheet row where an open merge run began, or -1 when no run is
        /// open.
        /// </summary>
        List<int> _mergeList;
        /// <summary>
        /// Last sheet row written for a data row; merge ranges that end are closed at this row.
        /// </summary>
        int _prevRow = -1;
        /// <summary>
        /// Sheet column that receives a group row's grouped text.
        /// </summary>
        int _firstVisibleCol;

        internal ExcelExporter(C1TrueDBGrid grid)
        {
            _grid = grid;
            _split = _grid.Splits[0];
            _displayColumns = _split.DisplayColumns;
            _columnFormats = new Dictionary<C1DisplayColumn, ColumnFormat>();
        }

        /// <summary>
        /// Replaces the grid's columns or data with the sheet's contents; AllowAddNew, AllowUpdate
        /// and AllowDelete must all be true, because rows are deleted and then added.
        /// </summary>
        public void Import(string fileName, string sheetName, bool useTranslatedValues)
        {
            if (!_grid.AllowAddNew)
            {
                throw new NotSupportedException("Import is not allowed when AllowAddNew is false.");
            }
            if (!_grid.AllowUpdate)
            {
                throw new NotSupportedException("Import is not allowed when AllowUpdate is false.");
            }
            if (!_grid.AllowDelete)
            {
                throw new NotSupportedException("Import is not allowed when AllowDelete is false.");
            }

            // The form's cursor is saved so the finally block can restore it, even when loading
            // throws.
            Cursor oldCursor = null;
            Form form = _grid.FindForm();
            if (form != null)
            {
                oldCursor = form.Cursor;
            }

            try
            {
                if (form != null)
                {
                    form.Cursor = Cursors.WaitCursor;
                }

                // _grid_Error marks each grid Error event raised during the import as handled.
                _grid.Error += new ErrorEventHandler(_grid_Error);
                // BeginUpdate is paired with the EndUpdate call in the finally block.
                _grid.BeginUpdate();

                C1.Excel.C1XLBook workbook = new C1.Excel.C1XLBook();
                // The extension is compared in lower case, so .XLSX also loads as OpenXml; any
                // other extension uses the library's default loading.
                if (Path.GetExtension(fileName).ToLower() == ".xlsx")
                {
                    workbook.Load(fileName, FileFormat.OpenXml);
                }
                else
                {
                    workbook.Load(fileName);
                }
                // A null or empty sheetName picks the first sheet.
                _sheet = (sheetName != null && sheetName.Length > 0) ? workbook.Sheets[sheetName] : workbook.Sheets[0];

                _grid.GroupedColumns.Clear();
                _grid.Font = XLFontConverter.ConvertXLFontToFont(_sheet.Book.DefaultFont);

                // Sheet sizes are stored in twips, 1/1440 inch each, and are converted to pixels
                // for the grid.
                _grid.RowHeight = C1XLBook.TwipsToPixels(_sheet.DefaultRowHeight);
                _grid.DefColWidth = C1XLBook.TwipsToPixels(_sheet.DefaultColumnWidth);

                string coltext = "Column";
                // In bound mode no more sheet columns are read than the grid already has, and the
                // existing columns are kept; unbound mode rebuilds the columns from the sheet.
                int colsCount = _sheet.Columns.Count;
                if (_grid.IsBoundMode)
                {
                    if (_grid.Columns.Count < colsCount)
                    {
                        colsCount = _grid.Columns.Count;
                    }
                }
                else
                {
                    _grid.Columns.Clear();
                }
                // Rows above Rows.Frozen are treated as headers, so with one frozen row, row 0
                // holds the captions and the data starts at row 1.
                int start = _sheet.Rows.Frozen;
                int rowsCount = _sheet.Rows.Count;
                int emptyColumnsCount = 0;
                List<Type> types = new List<Type>();

                // First pass: infer one type per column from its non-null data cells. A column
                // whose cells mix types becomes string (for example, a DateTime cell plus a string
                // cell gives string), and a column with no values also gets string.
                for (int i = 0; i < colsCount; i++)
                {
                    bool onlyEmpty = true;
                    XLColumn column = _sheet.Columns[i];
                    Type columnType = null;

                    for (int j = start; j < rowsCount; j++)
                    {
                        XLCell cell = _sheet.GetCell(j, i);
                        object value = (cell != null) ? cell.Value : null;
                        if (value != null)
                        {
                            onlyEmpty = false;
                            Type valueType = value.GetType();
                            if (columnType == null)
                            {
                                columnType = valueType;
                            }
                            else if (columnType != valueType)
                            {
                                //Dates and other values are not differed, 2 date columns can be treated as "string" type columns, if there are just string values 
                                columnType = typeof(string);
                            }
                        }
                    }
                    if (columnType == null) { columnType = typeof(string); }
                    types.Add(columnType);
                    // Any non-empty column resets the counter, so it ends as the number of
                    // trailing empty columns only: for columns [data, empty, data, empty, empty]
                    // it ends at 2 and colsCount drops from 5 to 3.
                    if (onlyEmpty) { emptyColumnsCount++; } else { emptyColumnsCount = 0; }
                }

                colsCount -= emptyColumnsCount;

                // Second pass: create or reuse one grid column per kept sheet column and copy its
                // caption, frozen state, width, visibility, style and number format.
                for (int i = 0; i < colsCount; i++)
                {
                    XLColumn column = _sheet.Columns[i];
                    string caption = "";

                    // The last frozen row supplies the captions; a missing cell there, or no
                    // frozen rows at all, gives Column plus the index, e.g. Column2 for index 2.
                    if (_sheet.Rows.Frozen > 0)
                    {
                        XLCell cell = _sheet.GetCell(_sheet.Rows.Frozen - 1, i);
                        if (cell == null)
                            caption = coltext + i.ToString();
                        else
                            caption = cell.Text;
                    }
                    else
                    {
                        caption = coltext + i.ToString();
                    }

                    C1DataColumn dataColumn;
                    if (!_grid.IsBoundMode)
                    {
                        dataColumn = new C1DataColumn(caption, types[i]);
                        _grid.Columns.Add(dataColumn);
                    }
                    else
                    {
                        dataColumn = _grid.Columns[i];
                    }

                    C1DisplayColumn displayColumn = _split.DisplayColumns[dataColumn];

                    // Columns.Frozen counts frozen sheet columns, so only the last of them, at
                    // index Frozen - 1, is flagged; with zero frozen columns no index matches.
                    if (i == _sheet.Columns.Frozen - 1)
                    {
                        displayColumn.Frozen = true;
                    }
                    // A negative width leaves the grid's default column width.
                    if (column.Width >= 0)
                    {
                        displayColumn.Width = C1XLBook.TwipsToPixels(column.Width);
                    }
                    displayColumn.Visible = column.Visible;

                    // The number format comes from the column style when there is one, otherwise
                    // from the style of the first data cell, at row Rows.Frozen.
                    if (column.Style != null)
                    {
                        displayColumn.Style = StyleFromExcel(column.Style);
                        dataColumn.NumberFormat = XLStyle.FormatXLToDotNet(column.Style.Format);
                    }
                    else if (_sheet.GetCell(_sheet.Rows.Frozen, i)?.Style != null)
                    {
                        dataColumn.NumberFormat = XLStyle.FormatXLToDotNet(_sheet.GetCell(_sheet.Rows.Frozen, i).Style.Format);
                    }
                }


                // Every display column ends up visible here, whatever visibility the loop above
                // copied from the sheet.
                foreach (C1DisplayColumn col in _grid.Splits[0].DisplayColumns)
                {
                    col.Visible = true;
                }
                if (!_grid.IsBoundMode)
                {
                    // SetDataBinding runs only after all the new columns have been added; the old
                    // rows are then cleared before the new ones are added.
                    _grid.SetDataBinding();
                    _grid.Rows.Clear();
                    // Unbound mode gets one row per sheet row, frozen rows included, and the rows
                    // left unfilled are removed after the import; bound mode adds one record per
                    // imported row instead.
                    _grid.AddRows(rowsCount);
                }
                else
                {
                    // Bound mode empties the existing data. A DataSet or DataTable source is
                    // cleared directly; any other source is emptied by calling Delete until
                    // RowCount reaches 0.
                    if (_grid.DataSource is DataSet)
                    {
                        (_grid.DataSource as DataSet).Clear();
                    }
                    else if (_grid.DataSource is DataTable)
                    {
                        (_grid.DataSource as DataTable).Clear();
                    }
                    else
                    {
                        while (_grid.RowCount > 0)
                        {
                            _grid.Delete();
                        }
                    }
                }

                // Only rows at the deepest outline level are imported, so a sheet that Export
                // wrote with grouping keeps its data rows and drops its group rows. With one
                // grouped column, group rows sit at level 0 and data rows at level 1, and only
                // level 1 is read; a sheet without outlines has every row at 0, so every row is
                // read.
                int maxOutlineLevel = 0;
                for (int i = start; i < rowsCount; i++)
                {
                    XLRow sheetRow = _sheet.Rows[i];
                    if (sheetRow.OutlineLevel > maxOutlineLevel)
                    {
                        maxOutlineLevel = sheetRow.OutlineLevel;
                    }
                }

                int gridRow = 0;
                for (int i = start; i < rowsCount; i++)
                {
                    XLRow sheetRow = _sheet.Rows[i];
                    if (sheetRow.OutlineLevel != maxOutlineLevel)
                        continue;

                    if (_grid.IsBoundMode)
                    {
                        // Bound mode appends a new record for each imported row before its cells
                        // are set; gridRow then indexes that record in the split.
                        _grid.AddNewRec();
                    }
                    ViewRow viewRow = _split.Rows[gridRow];
                    // A negative height keeps the grid's default row height.
                    if (sheetRow.Height >= 0)
                    {
                        viewRow.Height = C1XLBook.TwipsToPixels(sheetRow.Height);
                    }
                    viewRow.Visible = sheetRow.Visible;

                    // Only the kept columns are read, and null cells are skipped.
                    for (int j = 0; j < colsCount; j++)
                    {
                        C1.Excel.XLCell cell = _sheet.GetCell(i, j);
                        if (cell == null) { continue; }

                        object value = cell.Value;

                        if (value is string)
                        {
                            // String cells take the cell's Text.
                            value = cell.Text;
                        }
                        else if (value is DateTime)
                        {
                            // Dates before 1900 are stored as DateTime.MinValue.
                            if (((DateTime)value).Year < 1900)
                            {
                                //1-1-0001 00:00:00
                                value = DateTime.MinValue;
                            }
                        }
                        // Bare line feeds become CR LF, so "a\nb" turns into "a\r\nb"; the test
                        // passes when the first CR is absent or sits at index 0.
                        if (value is string && ((string)value).IndexOf('\n') > -1 && ((string)value).IndexOf('\r') < 1)
                        {
                            value = ((string)value).Replace("\n", "\r\n");
                        }
                        // Error values that arrive as exceptions with a message starting with #
                        // are wrapped in C1ExcelException, whose ToString returns just the
                        // message.
                        Exception e = value as Exception;
                        if (e != null && e.Message.StartsWith("#"))
                        {
                            value = new C1ExcelException(e.Message);
                        }

                        if (_grid.IsBoundMode)
                        {
                            ValueItems valueItems = _grid.Columns[j]?.ValueItems;
                            // With translation on, the cell text is mapped back through the
                            // column's ValueItems before it is stored.
                            if (useTranslatedValues && valueItems != null
                                                    && valueItems.Translate)
                            {
                                value = valueItems.getValue(value != null ? value.ToString() : null);
                            }
                            // Each cell is written and then committed with its own UpdateData
                            // call.
                            _grid.Columns[j].Value = value;
                            _grid.UpdateData();
                        }
                        else
                        {
                            // Unbound cells are set directly by row and column index.
                            _grid[gridRow, j] = value;
                        }
                    }
                    // gridRow counts only imported rows, so rows dropped by the outline filter do
                    // not advance it.
                    gridRow++;
                }
                // Removes the unbound rows left unfilled: 10 sheet rows with 1 frozen add 10 grid
                // rows and fill 9, so the last one is deleted.
                while (!_grid.IsBoundMode && _grid.RowCount > gridRow)
                {
                    _grid.Row = gridRow;
                    _grid.Delete();
                }

                //process column merging
                foreach (XLCellRange mergeCells in _sheet.MergedCells)
                {
                    // Only the columns of each merged range are used, and its first and last
                    // columns both get free merging; the range's rows are not used.
                    _split.DisplayColumns[mergeCells.ColumnFrom].Merge = ColumnMergeEnum.Free;
                    _split.DisplayColumns[mergeCells.ColumnTo].Merge = ColumnMergeEnum.Free;
                }
            }
            finally
            {
                // Runs even when loading fails, and removes the Error handler added above.
                _grid.Error -= new ErrorEventHandler(_grid_Error);
                _grid.EndUpdate();
                if (form != null)
                {
                    form.Cursor = oldCursor;
                }
            }
        }

        /// <summary>
        /// Builds a new workbook holding one sheet made from the grid's first split and saves it,
        /// restoring the form's cursor in the finally block.
        /// </summary>
        public void Export(string fileName, string sheetName, PrinterSettings ps, ExportSettings exportSettings)
        {
            Form form = _grid.FindForm();
            Cursor oldCursor = null;
            if (form != null)
            {
                oldCursor = form.Cursor;
            }

            try
            {
                // Formats left from an earlier export by this instance are discarded before each
                // exported column adds its entry.
                _columnFormats.Clear();

                C1XLBook workbook = new C1XLBook();
                // Cleared so that the saved book holds only the sheet added below.
                workbook.Sheets.Clear();
                // The extension is lower-cased, so .xlsx in any case saves as OpenXml with Excel
                // 2007 compatibility; anything else uses the default format.
                FileFormat exportFormat = Path.GetExtension(fileName).ToLower() == ".xlsx" ? FileFormat.OpenXml : FileFormat.Default;
                if (exportFormat == FileFormat.OpenXml)
                {
                    workbook.CompatibilityMode = CompatibilityMode.Excel2007;
                }

                // A null or empty sheet name becomes Sheet1.
                if (string.IsNullOrEmpty(sheetName))
                {
                    sheetName = "Sheet1";
                }
                _sheet = workbook.Sheets.Add(sheetName);

                if (ps != null)
                {
                    XLPrintSettings settings = _sheet.PrintSettings;
                    settings.PaperKind = (short)ps.DefaultPageSettings.PaperSize.Kind;
                    settings.Landscape = ps.DefaultPageSettings.Landscape;
                    Margins margins = ps.DefaultPageSettings.Margins;
                    // PrinterSettings margins are in hundredths of an inch, so dividing by 100
                    // gives inches: 100 becomes 1.0.
                    settings.MarginLeft = (margins.Left / 100.0);
                    settings.MarginRight = (margins.Right / 100.0);
                    settings.MarginTop = (margins.Top / 100.0);
                    settings.MarginBottom = (margins.Bottom / 100.0);
                }
                workbook.DefaultFont = XLFontConverter.ConvertFontToXLFont(this._grid.Font, this._grid.ForeColor);
                _sheet.ShowGridLines = true;
                // Grid pixel sizes become twips for the sheet defaults; Import converts them back.
                _sheet.DefaultRowHeight = C1XLBook.PixelsToTwips(_grid.RowHeight);
                _sheet.DefaultColumnWidth = C1XLBook.PixelsToTwips(_grid.DefColWidth);

                // Group rows are written above their child rows, so summary rows are marked as
                // lying above their detail.
                _sheet.OutlinesBelow = false;

                _mergeList = new List<int>();

                // capShift is 1 when a caption row occupies sheet row 0, which moves the heading
                // row to 1 and the data to row 2.
                int capShift = 0;
                int frozenColumnIndex = -1;
                _firstVisibleCol = -1;

                bool showCaption = exportSettings.HasFlag(ExportSettings.IncludeGridCaption);
                if (showCaption && string.IsNullOrEmpty(_grid.Caption))
                {
                    showCaption = false;
                }
                capShift = showCaption ? 1 : 0;
                bool includeHiddenColumns = exportSettings.HasFlag(ExportSettings.IncludeHiddenColumns);
                // ShowHiddenColumns is 1 | 2 and HasFlag needs both bits, so whenever it is set,
                // IncludeHiddenColumns is set too.
                bool showHiddenColumns = exportSettings.HasFlag(ExportSettings.ShowHiddenColumns);
                
                // Sheet column c is the index in this filtered list, not the display column index;
                // ProcessRow rebuilds the same list for each row, so its indexes line up with
                // _mergeList.
                List<C1DisplayColumn> columnsToExport = _displayColumns.Cast<C1DisplayColumn>().Where(c => includeHiddenColumns || c.Visible).ToList();

                for (int c = 0; c < columnsToExport.Count; c++)
                {
                    C1DisplayColumn col = columnsToExport[c];
                    XLColumn xlCol = _sheet.Columns[c];

                    _sheet[capShift, c].Value = col.DataColumn.Caption;
                    _sheet[capShift, c].Style = ConvertStyle(col.HeadingStyle, null);

                    xlCol.Width = C1XLBook.PixelsToTwips(col.Width);
                    // Hidden grid columns are written but stay hidden in the sheet unless
                    // ShowHiddenColumns is set.
                    xlCol.Visible = (col.Visible | showHiddenColumns);

                    // The .NET format decides how ProcessRow reads values: an empty or null Format
                    // makes it write display text, and any other format makes it write raw data
                    // with XLFormat applied. Guid columns and the Edit Mask and FormatText Event
                    // settings fall into the display-text case.
                    string format = NumberFormat.MapFormat(col.DataColumn.NumberFormat);
                    if (col.DataColumn.DataType == typeof(Guid))
                    {
                        format = string.Empty;
                    }
                    if (format == "Edit Mask" || format == "FormatText Event")
                    {
                        format = null;
                    }
                    _columnFormats.Add(col, new ColumnFormat() { Format = format, XLFormat = XLStyle.FormatDotNetToXL(format, col.DataColumn.DataType) });

                    // columnsToExport already holds only the columns that pass this same test, so
                    // the first exported column, index 0, is chosen.
                    if (col.Visible | includeHiddenColumns)
                    {
                        if (_firstVisibleCol == -1)
                        {
                            _firstVisibleCol = c;
                        }
                    }
                    if (col.Frozen)
                    {
                        frozenColumnIndex = c;
                    }
                    // One merge slot per exported column, each starting with no open run.
                    _mergeList.Add(-1);
                }

                // With no exported columns, group text still goes to column 0.
                if (_firstVisibleCol == -1)
                {
                    _firstVisibleCol = 0;
                }

                // The heading row takes its height from the split's column caption height.
                _sheet.Rows[capShift].Height = C1XLBook.PixelsToTwips(_split.ColumnCaptionHeight);
                if (frozenColumnIndex != -1)
                {
                    // The sheet counts frozen columns, so the last frozen index plus one.
                    _sheet.Columns.Frozen = frozenColumnIndex + 1;
                }
                if (showCaption)
                {
                    // The caption spans row 0 across all the exported columns.
                    _sheet.MergedCells.Add(new XLCellRange(0, 0, 0, columnsToExport.Count - 1));
                    _sheet.Rows[0].Height = C1XLBook.PixelsToTwips(_grid.CaptionHeight);
                    _sheet[0, 0].Value = _grid.Caption;
                    _sheet[0, 0].Style = ConvertStyle(_grid.CaptionStyle, null);
                }
                // Freezes the heading row, plus the caption row when there is one, so Import reads
                // the last frozen row as captions.
                _sheet.Rows.Frozen = 1 + capShift;

                // The first data row is 1 without a caption and 2 with one; ProcessRow advances
                // it.
                int sheetRow = 1 + capShift;

                foreach (ViewRow viewRow in _split.Rows)
                {
                    GroupRow group = viewRow as GroupRow;

                    //suppress subgroups for export, if it's not the fllowing exclude condition
                    var exclude = (_split is GroupByView) && (group != null) && group.Level > 0;

                    // In a group-by view only level-0 group rows and non-group rows start here;
                    // ProcessRow itself recurses into each group's m_rows with a higher outline
                    // level.
                    if (!exclude)
                        ProcessRow(viewRow, ref sheetRow, exportSettings.HasFlag(ExportSettings.UseTranslateValues), includeHiddenColumns);
                }

                // Footers go in the row right after the last written row. A column not found by
                // name in _grid.Columns is left empty, and a column without its own footer style
                // uses the split's.
                if (_grid.ColumnFooters)
                {
                    for (int c = 0; c < columnsToExport.Count; c++)
                    {
                        C1DisplayColumn col = columnsToExport[c];
                        C1DataColumn dataColumn = _grid.Columns[col.Name];
                        if (dataColumn != null)
                        {
                            XLColumn xlCol = _sheet.Columns[c];
                            _sheet[sheetRow, c].Value = dataColumn.FooterText;
                            _sheet[sheetRow, c].Style = ConvertStyle(col.FooterStyle ?? _split.FooterStyle, null);
                            xlCol.Visible = (col.Visible | showHiddenColumns);
                        }
                    }
                }

                // The file is saved in the format chosen from its extension above.
                workbook.Save(fileName, exportFormat);
            }
            finally
            {
                if (form != null)
                {
                    form.Cursor = oldCursor;
                }
            }
        }

        /// <summary>
        /// Writes one view row at sheetRow and advances it. A group row is written with its grouped
        /// text and per-column values, then its child rows are written recursively one outline
        /// level deeper, so sheetRow ends past the whole subtree.
        /// </summary>
        private void ProcessRow(ViewRow viewRow, ref int sheetRow, bool useTranslatedValues, bool includeHiddenColumns, int outLevel = 0)
        {
            // A view row height of -1 falls back to the grid's RowHeight.
            _sheet.Rows[sheetRow].Height = C1XLBook.PixelsToTwips(viewRow.Height != -1 ? viewRow.Height : _grid.RowHeight);

            GroupRow group = viewRow as GroupRow;
            if (group == null)
            {
                // Returning here does not advance sheetRow, so the next row overwrites this row's
                // height and no blank row is left; with grouping, data rows are written only
                // through their group's recursion at outLevel 1 or more.
                if ((outLevel == 0) && (_grid.GroupedColumns.Count > 0))
                {
                    //do not process rows of detail views that are displayed within group rows
                    return;
                }

                bool cellMerged = false;
                int rowIndex = viewRow.DataRowIndex;
                if (rowIndex == -1)
                {
                    //skip AddNewRow
                    return;
                }
                // Same filter as in Export, so c matches both the sheet column and its _mergeList
                // slot.
                List<C1DisplayColumn> columnsToExport = _displayColumns.Cast<C1DisplayColumn>().Where(c => includeHiddenColumns || c.Visible).ToList();
                for (int c = 0; c < columnsToExport.Count; c++)
                {
                    C1DisplayColumn col = columnsToExport[c];
                    ValueItems valueItems = col.m_dataCol?.ValueItems;
                    object cellValue;
                    // There are three ways to read the value: translated display text from
                    // ValueItems; the display text when the column has no .NET format; or the raw
                    // value, so that Excel formats it with XLFormat.
                    if (useTranslatedValues && valueItems != null
                                            && valueItems.Translate)
                    {
                        cellValue = _grid.GetData(rowIndex, col.DataColumn, -1);
                        cellValue = valueItems.TranslateValue(cellValue != null ? cellValue.ToString() : null)?.DisplayValue;
                    }
                    else
                    {
                        if(string.IsNullOrEmpty(_columnFormats[col].Format))
                            cellValue = _grid.GetDisplayData(rowIndex, col.DataColumn, -1);
                        else
                            cellValue = _grid.GetData(rowIndex, col.DataColumn, -1);
                    }
                    // Null and DBNull become an empty string so cellValue.ToString() and cellValue.Equals
                    // below always have a value.
                    if (cellValue == null || DBNull.Value.Equals(cellValue))
                    {
                        cellValue = "";
                    }
                    else if (cellValue is Guid)
                    {
                        // Guids are written as text, with the column's NumberFormat used as the
                        // Guid format string.
                        Guid guid = (Guid)cellValue;
                        cellValue = guid.ToString(col.DataColumn.NumberFormat);
                    }

                    _sheet[sheetRow, c].Value = cellValue;
                    // The style lookup takes the column's display index, not the sheet column
                    // index c, and the value's text.
                    Style cellStyle = _split.GetDataCellStyle(viewRow, rowIndex, _displayColumns.IndexOf(col), cellValue.ToString());
                    _sheet[sheetRow, c].Style = ConvertStyle(cellStyle, cellValue);
                    // With no row divider, the top and bottom borders are dropped from each cell.
                    if (_grid.RowDivider.Style == LineStyleEnum.None)
                    {
                        _sheet[sheetRow, c].Style.BorderBottom = XLLineStyle.None;
                        _sheet[sheetRow, c].Style.BorderTop = XLLineStyle.None;
                    }
                    // Set after the style so that the column's Excel number format ends up on
                    // every data cell.
                    _sheet[sheetRow, c].Style.Format = _columnFormats[col].XLFormat;

                    //Merge cell over rows
                    if (col.Merge != ColumnMergeEnum.None)
                    {
                        // Merge runs over rows: with values A, A, A, B starting at sheet row 1,
                        // the run opens at row 1 and rows 2 and 3 continue it. Row 4 differs, so
                        // rows 1 to 3 are merged and a new run opens at row 4.
                        if (_mergeList[c] == -1)
                        {
                            //set merge start row
                            _mergeList[c] = sheetRow;
                        }
                        else
                        {
                            //now check for unmerge

                            //1. unmerge for Free
                            if ((!cellValue.Equals(_sheet[_prevRow, c].Value))
                                ||
                                //2. unmerge borders for MergeOwn
                                ((col.Merge == ColumnMergeEnum.Own)
                                  && (cellMerged)))
                            {
                                //unmerge
                                if ((sheetRow - _mergeList[c]) > 1)
                                {
                                    // A run of one row is not merged: a run starting at 3 and
                                    // broken at 4 gives 4 - 3, which is not above 1.
                                    _sheet.MergedCells.Add(new XLCellRange(_mergeList[c], _prevRow, c, c));
                                }
                                //start new merge pattern
                                _mergeList[c] = sheetRow;
                                // cellMerged is shared by all the columns of this row and holds
                                // the latest decision of the nearest merge column to the left that
                                // already had a run open. An Own column therefore breaks its run
                                // whenever such a column has just broken one.
                                cellMerged = true;
                            }
                            else
                            {
                                cellMerged = false;
                            }
                        }

                        //check if the merge is unclosed; data rows start below the frozen heading (and caption) rows
                        if ((sheetRow - _sheet.Rows.Frozen + 1 == _split.Rows.Count) && ((sheetRow - _mergeList[c]) >= 1))
                        {
                            // At the last data row, where sheetRow - Rows.Frozen + 1 equals the
                            // split's row count, an open run covering at least two rows is closed
                            // at this row; with 1 frozen row and 5 split rows, that is sheet row
                            // 5.
                            _sheet.MergedCells.Add(new XLCellRange(_mergeList[c], sheetRow, c, c));
                        }
                    }
                }
                // Only data rows update _prevRow, so a run broken by a group row closes at the
                // last data row above it.
                _prevRow = sheetRow;
            }
            else
            {
                // The grouped text is written to _firstVisibleCol, replaced by getGroupedData when
                // the split is a GroupByView.
                string gValue = group.GroupedText;
                GroupByView splitTdg = _split as GroupByView;
                // The group level picks this row's grouped column: level 0 is the first grouped
                // column.
                C1DataColumn dataCol = _grid.GroupedColumns[group.Level];
                C1DisplayColumn col = splitTdg.DisplayColumns[dataCol];
                if (splitTdg != null)
                {
                    gValue = splitTdg.getGroupedData(group, -1, col);
                }
                _sheet[sheetRow, _firstVisibleCol].Value = gValue;

                int row = viewRow.DataRowIndex;
                Style cellStyle = _split.GetDataCellStyle(viewRow, row, splitTdg.DisplayColumns.IndexOf(col), group.GroupedText);
                _sheet[sheetRow, _firstVisibleCol].Style = ConvertStyle(cellStyle, gValue);

                List<C1DisplayColumn> columnsToExport = _displayColumns.Cast<C1DisplayColumn>().Where(c => includeHiddenColumns || c.Visible).ToList();
                for (int c = 0; c < columnsToExport.Count; c++)
                {
                    // A group row ends every open merge run: runs of two or more rows are merged
                    // up to _prevRow, and every slot is reset to -1.
                    if (_mergeList[c] != -1)
                    {
                        if ((sheetRow - _mergeList[c]) > 1)
                        {
                            _sheet.MergedCells.Add(new XLCellRange(_mergeList[c], _prevRow, c, c));
                        }
                        _mergeList[c] = -1;
                    }
                    if (c == _firstVisibleCol)
                    {
                        continue;
                    }
                    // Every other column gets the group's own value for that column from the view,
                    // as text.
                    gValue = splitTdg.GetData(group, c, columnsToExport[c]).ToString();
                    _sheet[sheetRow, c].Value = gValue;

                    cellStyle = _split.GetDataCellStyle(viewRow, row, c, gValue);
                    _sheet[sheetRow, c].Style = ConvertStyle(cellStyle, gValue);
                }
            }
            // A group row gets its depth as the outline level and its children get one more;
            // Import keeps only the deepest level.
            _sheet.Rows[sheetRow].OutlineLevel = outLevel;
            sheetRow++;
            if (group == null)
            {
                return;
            }
            // Children are written one level deeper than this group row.
            outLevel++;
            foreach (ViewRow row in group.m_rows)
            {
                ProcessRow(row, ref sheetRow, useTranslatedValues, includeHiddenColumns, outLevel);
            }
            outLevel--;
        }

        /// <summary>
        /// While attached during Import, this sets Handled on each grid Error event.
        /// </summary>
        private void _grid_Error(object sender, ErrorEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Maps a grid Style to a new XLStyle on the current sheet's book, and a null style gives
        /// null. Any border type except None becomes hair lines on all four sides, and colours are
        /// copied only when they differ from the system window-text and window colours.
        /// </summary>
        private XLStyle ConvertStyle(Style style, object value)
        {
            if (style == null)
            {
                return null;
            }

            XLStyle xlStyle = new XLStyle(_sheet.Book);

            xlStyle.Font = XLFontConverter.ConvertFontToXLFont(style.Font, style.ForeColor);

            if (style.Borders.BorderType == BorderTypeEnum.None)
            {
                xlStyle.BorderBottom = xlStyle.BorderLeft = xlStyle.BorderRight = xlStyle.BorderTop = XLLineStyle.None;
            }
            else
            {
                xlStyle.BorderBottom = xlStyle.BorderLeft = xlStyle.BorderRight = xlStyle.BorderTop = XLLineStyle.Hair;
            }

            if (style.ForeColor != SystemColors.WindowText)
            {
                xlStyle.ForeColor = style.ForeColor;
            }

            if (style.BackColor != SystemColors.Window)
            {
                xlStyle.ForeColor = style.ForeColor;
                xlStyle.BackColor = style.BackColor;
            }

            xlStyle.WordWrap = style.WrapText;

            // Far maps to Right, Near to Left, and any value not listed to Justify; vertically,
            // Top and Center map directly and everything else becomes Bottom.
            xlStyle.AlignHorz = (style.HorizontalAlignment == AlignHorzEnum.General) ? XLAlignHorz.General :
                                (style.HorizontalAlignment == AlignHorzEnum.Far) ? XLAlignHorz.Right :
                                (style.HorizontalAlignment == AlignHorzEnum.Center) ? XLAlignHorz.Center :
                                (style.HorizontalAlignment == AlignHorzEnum.Near) ? XLAlignHorz.Left : XLAlignHorz.Justify;
            xlStyle.AlignVert = (style.VerticalAlignment == AlignVertEnum.Top) ? XLAlignVert.Top :
                                (style.VerticalAlignment == AlignVertEnum.Center) ? XLAlignVert.Center : XLAlignVert.Bottom;

            return xlStyle;
        }

        private Style StyleFromExcel(C1.Excel.XLStyle style)
        {
            return StyleFromExcel(style, null);
        }
        /// <summary>
        /// Builds a grid Style from an XLStyle, starting from the grid's normal style, and adds it
        /// to the grid's Styles, so each call adds one style; a null XLStyle gives null.
        /// </summary>
        private Style StyleFromExcel(C1.Excel.XLStyle style, object value)
        {
            if (style == null)
            {
                return null;
            }
            var newStyle = new Style(_grid.m_styleNormal);

            if (style.Font != null)
            {
                newStyle.Font = XLFontConverter.ConvertXLFontToFont(style.Font);
            }
            // A transparent foreground with no fill pattern and a transparent background becomes
            // opaque black; a transparent foreground over a fill keeps the normal style's colour.
            if (style.ForeColor.A != 0)
            {
                newStyle.ForeColor = style.ForeColor;
            }
            else if (style.BackPattern == XLPattern.None && style.BackColor.A == 0)
            {
                newStyle.ForeColor = Color.FromArgb(255, 0, 0, 0);
            }
            // The background is copied only when the cell has a fill pattern and a non-transparent
            // colour.
            if (style.BackPattern != XLPattern.None && style.BackColor.A != 0)
            {
                newStyle.BackColor = style.BackColor;
            }

            newStyle.WrapText = style.WordWrap;
            newStyle.VerticalAlignment = (style.AlignVert == XLAlignVert.Bottom) ? AlignVertEnum.Bottom :
                                         (style.AlignVert == XLAlignVert.Center) ? AlignVertEnum.Center : AlignVertEnum.Top;
            // Center and Fill map to Center, Left to Near, and General and Justify directly; Right
            // and every other value become Far.
            newStyle.HorizontalAlignment = (style.AlignHorz == XLAlignHorz.Center || style.AlignHorz == XLAlignHorz.Fill) ? AlignHorzEnum.Center :
                                           (style.AlignHorz == XLAlignHorz.General) ? AlignHorzEnum.General :
                                           (style.AlignHorz == XLAlignHorz.Left) ? AlignHorzEnum.Near :
                                           (style.AlignHorz == XLAlignHorz.Justify) ? AlignHorzEnum.Justify : AlignHorzEnum.Far;
            _grid.Styles.Add(newStyle);

            return newStyle;
        }

        /// <summary>
        /// Wraps a sheet error value. ToString returns just the message, without the type name
        /// Exception.ToString would add, so grid cells show only the message text.
        /// </summary>
        private class C1ExcelException : Exception
        {
            public C1ExcelException(string msg) : base(msg) { }
            public override string ToString()
            {
                return this.Message;
            }
        }
    }

    /// <summary>
    /// Per-column export formats: Format is the .NET format string that decides between raw and
    /// display data, and XLFormat is the Excel format set on each data cell.
    /// </summary>
    internal struct ColumnFormat
    {
        public string Format { get; set; }
        public string XLFormat { get; set; }
    }
}
