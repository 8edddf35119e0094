/*
 * Tests LoadExcel with sheets written through NPOI by WriteSheet, loaded into unbound grids, bound
 * DataTables and BindingLists. In an unbound grid the import replaces the columns with ones built
 * from the sheet's headings and cell types. In a bound grid it keeps the columns and replaces the
 * rows in the source. EditableGrid allows adding, updating and deleting, and the last test shows
 * LoadExcel needs all three. Without any one of them it throws NotSupportedException and leaves
 * the columns as they were.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using C1.Win.TrueDBGrid;
using C1.Win.TrueDBGrid.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace C1TrueDBGridExcel.Tests
{
    public class ImportTests : TempFiles
    {
        static C1TrueDBGrid EditableGrid()
        {
            return new C1TrueDBGrid { AllowAddNew = true, AllowUpdate = true, AllowDelete = true };
        }

        /// <summary>A sheet with a frozen heading row and the given data rows.</summary>
        string WriteSheet(IWorkbook workbook, string name, string[] headings, params object[][] rows)
        {
            // The sheet is always named "Data"; the name parameter only names the file.
            ISheet sheet = workbook.CreateSheet("Data");
            IRow heading = sheet.CreateRow(0);
            for (int c = 0; c < headings.Length; c++)
            {
                heading.CreateCell(c).SetCellValue(headings[c]);
            }
            for (int r = 0; r < rows.Length; r++)
            {
                IRow row = sheet.CreateRow(r + 1);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // The value's type chooses the setter. Dates also get a dd.mm.yyyy style so
                    // they are stored as formatted dates, and FormulaError values become error
                    // cells. Any other value, null included, creates no cell, which leaves a gap
                    // in the row.
                    switch (rows[r][c])
                    {
                        case string s: row.CreateCell(c).SetCellValue(s); break;
                        case double d: row.CreateCell(c).SetCellValue(d); break;
                        case bool b: row.CreateCell(c).SetCellValue(b); break;
                        case DateTime t:
                            ICell cell = row.CreateCell(c);
                            cell.SetCellValue(t);
                            ICellStyle style = workbook.CreateCellStyle();
                            style.DataFormat = workbook.CreateDataFormat().GetFormat("dd.mm.yyyy");
                            cell.CellStyle = style;
                            break;
                        case FormulaError e: row.CreateCell(c).SetCellErrorValue(e.Code); break;
                    }
                }
            }
            // Freezing the heading row sets up the case in which the import must not leave a blank
            // row behind.
            sheet.CreateFreezePane(0, 1);
            string file = PathOf(name);
            // Callers may change the workbook afterwards and save it again to the same path, as
            // the first test does.
            Save(workbook, file);
            return file;
        }

        [Fact]
        public void LoadExcel_XlsxIntoUnboundGrid_RebuildsColumnsWithTypesCaptionsAndValues()
        {
            XSSFWorkbook workbook = new XSSFWorkbook();
            // The "Empty" heading has no data in any row and gets no column. The Note column holds
            // an error in row 1 and text in row 2.
            string file = WriteSheet(workbook, "in.xlsx", new[] { "Name", "Value", "When", "Flag", "Note", "Empty" },
                new object[] { "A\nB", 1.5, new DateTime(2024, 1, 2), true, FormulaError.DIV0 },
                new object[] { "Plain", 2.5, new DateTime(2024, 1, 3), false, "text" });
            ISheet sheet = workbook.GetSheet("Data");
            // The width is 20 characters in 1/256-character units, expected back as roughly 140
            // pixels.
            sheet.SetColumnWidth(1, 20 * 256);
            // The hidden column is expected to come back visible.
            sheet.SetColumnHidden(2, true);
            // Rows 1 and 2 of the Flag column are merged, which the import turns into Free merging
            // for that column.
            sheet.AddMergedRegion(new CellRangeAddress(1, 2, 3, 3));
            // The file is saved again so these sheet settings are part of what is loaded.
            Save(workbook, file);

            using (C1TrueDBGrid grid = EditableGrid())
            {
                // This preexisting column must be replaced by the imported ones.
                grid.Columns.Add(new C1DataColumn("Old", typeof(int)));
                grid.LoadExcel(file);

                Assert.False(grid.IsBoundMode);
                Assert.Equal(new[] { "Name", "Value", "When", "Flag", "Note" }, grid.Columns.Select(c => c.Caption));
                Assert.Equal(new[] { typeof(string), typeof(double), typeof(DateTime), typeof(bool), typeof(string) }, grid.Columns.Select(c => c.DataType));
                // A line feed inside a cell becomes CR LF in the grid.
                Assert.Equal("A\r\nB", grid[0, 0]);
                Assert.Equal(2.5, grid[1, 1]);
                Assert.Equal(new DateTime(2024, 1, 3), grid[1, 2]);
                Assert.Equal(true, grid[0, 3]);
                // The error cell arrives as its Excel error text, so the Note column stays a
                // string column.
                Assert.Equal("#DIV/0!", grid[0, 4]);
                // Excel's dd.mm.yyyy becomes the .NET pattern with MM, since in .NET lower-case mm
                // means minutes.
                Assert.Equal("dd.MM.yyyy", grid.Columns[2].NumberFormat);
                Assert.InRange(grid.Splits[0].DisplayColumns[1].Width, 138, 142);
                Assert.True(grid.Splits[0].DisplayColumns[2].Visible);
                Assert.Equal(ColumnMergeEnum.Free, grid.Splits[0].DisplayColumns[3].Merge);

                // A column whose first data cell is empty is still read, and the frozen heading
                // row leaves no blank row behind.
                grid.LoadExcel(WriteSheet(new XSSFWorkbook(), "gap.xlsx", new[] { "Name", "Value" }, new object[] { "A" }, new object[] { "B", 2.0 }));
                Assert.Equal(2.0, grid[1, 1]);
                // Two data rows give exactly two grid rows.
                Assert.Equal(2, grid.RowCount);
            }
        }

        [Fact]
        public void LoadExcel_XlsIntoBoundTable_ReplacesTheRowsAndSkipsValuesTheFieldRejects()
        {
            string file = WriteSheet(new HSSFWorkbook(), "in.xls", new[] { "Name", "Amount" },
                new object[] { "Ann", 3.5 },
                new object[] { "Ben", "n/a" });
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Amount", typeof(double));
            // This old row is expected to be gone after the import.
            table.Rows.Add("Old", 1.0);

            using (C1TrueDBGrid grid = EditableGrid())
            {
                grid.SetDataBinding(table, "");
                grid.LoadExcel(file, "Data");

                // After the import a rejected value is an error again.
                Assert.ThrowsAny<Exception>(() => grid[1, 1] = "n/a");
            }

            Assert.Equal(new[] { "Ann", "Ben" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
            Assert.Equal(3.5, table.Rows[0]["Amount"]);
            // "n/a" cannot go into the double column, so that cell is left DBNull and the rest of
            // the row is still imported.
            Assert.Equal(DBNull.Value, table.Rows[1]["Amount"]);
        }

        /// <summary>
        /// The property names match the sheet headings so the imported values reach the list items.
        /// </summary>
        public class Station
        {
            public string Name { get; set; }
            public double Height { get; set; }
        }

        [Fact]
        public void LoadExcel_IntoBoundList_DeletesTheOldItemsThroughTheGrid()
        {
            string file = WriteSheet(new XSSFWorkbook(), "in.xlsx", new[] { "Name", "Height" }, new object[] { "Peak", 2100.0 });
            BindingList<Station> list = new BindingList<Station> { new Station { Name = "a" }, new Station { Name = "b" } };

            using (C1TrueDBGrid grid = EditableGrid())
            {
                grid.SetDataBinding(list, "");
                // The two old items are removed and one new item is added from the single sheet
                // row.
                grid.LoadExcel(file);
            }

            Station station = Assert.Single(list);
            Assert.Equal("Peak", station.Name);
            Assert.Equal(2100.0, station.Height);
        }

        [Fact]
        public void LoadExcel_TranslatedValues_MapDisplayTextsBackToStoredValues()
        {
            string file = WriteSheet(new XSSFWorkbook(), "in.xlsx", new[] { "Kind" }, new object[] { "Rain" }, new object[] { "Fog" });
            DataTable table = new DataTable();
            table.Columns.Add("Kind", typeof(int));

            using (C1TrueDBGrid grid = EditableGrid())
            {
                grid.SetDataBinding(table, "");
                grid.Columns[0].ValueItems.Translate = true;
                grid.Columns[0].ValueItems.Values.Add(new ValueItem(1, "Rain"));
                grid.Columns[0].ValueItems.Values.Add(new ValueItem(2, "Fog"));

                // The third argument maps the texts back through the ValueItems, storing 1 and 2.
                grid.LoadExcel(file, null, true);
                Assert.Equal(new object[] { 1, 2 }, table.Rows.Cast<DataRow>().Select(r => r["Kind"]));

                // Without translation the texts do not fit the int column, so the rows are
                // replaced with DBNull values.
                grid.LoadExcel(file);
                Assert.Equal(new object[] { DBNull.Value, DBNull.Value }, table.Rows.Cast<DataRow>().Select(r => r["Kind"]));
            }
        }

        [Fact]
        public void LoadExcel_GroupedExport_ReadsOnlyTheRowsAtTheDeepestOutlineLevel()
        {
            string file = PathOf("grouped.xls");
            DataTable table = new DataTable();
            table.Columns.Add("Region", typeof(string));
            table.Columns.Add("Days", typeof(int));
            table.Rows.Add("South", 7);
            table.Rows.Add("North", 4);
            using (C1TrueDBGrid source = new C1TrueDBGrid())
            {
                source.SetDataBinding(table, "");
                source.GroupedColumns.Add(source.Columns[0]);
                // The grouped .xls export has group rows at outline level 0 above their detail
                // rows at level 1.
                source.SaveExcel(file);
            }

            using (C1TrueDBGrid grid = EditableGrid())
            {
                // Only the detail rows are read. North comes first although South was added first,
                // and Days comes back as text, as the export writes it.
                grid.LoadExcel(file);
                Assert.Equal(new object[] { "North", "4", "South", "7" }, new[] { grid[0, 0], grid[0, 1], grid[1, 0], grid[1, 1] });
                Assert.Equal(2, grid.RowCount);
            }
        }

        [Fact]
        public void LoadExcel_WithoutAddUpdateOrDelete_ThrowsNotSupportedAndLeavesTheGrid()
        {
            string file = WriteSheet(new XSSFWorkbook(), "in.xlsx", new[] { "A" }, new object[] { "x" });
            // The off value picks the permission switched off: 0 for adding, 1 for updating, 2 for
            // deleting.
            foreach (int off in new[] { 0, 1, 2 })
            {
                using (C1TrueDBGrid grid = EditableGrid())
                {
                    grid.Columns.Add(new C1DataColumn("Keep", typeof(string)));
                    grid.AllowAddNew = off != 0;
                    grid.AllowUpdate = off != 1;
                    grid.AllowDelete = off != 2;

                    Assert.Throws<NotSupportedException>(() => grid.LoadExcel(file));
                    // The Keep column survives, so the check happens before any columns are
                    // rebuilt.
                    Assert.Equal("Keep", Assert.Single(grid.Columns).Caption);
                }
            }
        }
    }
}
