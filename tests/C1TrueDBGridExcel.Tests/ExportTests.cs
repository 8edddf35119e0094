/*
 * Exercises the grid's Excel export. Each test builds a grid, saves it with SaveExcel into the
 * folder from TempFiles, and reopens the file through Open once the grid's using block has ended.
 * It then checks cells, styles, merges, panes, outline levels and print setup with NPOI. Stations
 * supplies the three-row table several tests share, and its fourth column is the one they hide.
 * Both .xlsx and .xls are covered, since Open picks the NPOI reader from the extension.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Drawing.Printing;
using C1.Win.TrueDBGrid;
using C1.Win.TrueDBGrid.Excel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace C1TrueDBGridExcel.Tests
{
    public class ExportTests : TempFiles
    {
        /// <summary>
        /// Rows keep insertion order, so Bravo (height 1290.25) is grid row 1 and Charlie is the
        /// last row.
        /// </summary>
        static DataTable Stations()
        {
            DataTable table = new DataTable("Stations");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Height", typeof(double));
            table.Columns.Add("Measured", typeof(DateTime));
            table.Columns.Add("Secret", typeof(string));
            table.Rows.Add("Alpha", 412.5, new DateTime(2024, 3, 1), "x");
            table.Rows.Add("Bravo", 1290.25, new DateTime(2024, 3, 2), "y");
            table.Rows.Add("Charlie", 87.0, new DateTime(2024, 3, 5), "z");
            return table;
        }

        [Fact]
        public void SaveExcel_BoundGridToXlsx_WritesCaptionHeadingsFormatsStylesFrozenPanesAndFooters()
        {
            string file = PathOf("bound.xlsx");
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                // The empty data member binds the table itself.
                grid.SetDataBinding(Stations(), "");
                grid.Caption = "Stations";
                grid.ColumnFooters = true;
                grid.Columns["Height"].NumberFormat = "Standard";
                grid.Columns["Height"].FooterText = "metres";
                grid.Columns["Measured"].NumberFormat = "Short Date";
                grid.Splits[0].DisplayColumns[0].Frozen = true;
                grid.Splits[0].DisplayColumns[0].Width = 150;
                grid.Splits[0].DisplayColumns[3].Visible = false;
                // Only grid row 1, column 1 is painted. With the caption on sheet row 0 and
                // headings on row 1, that cell lands on sheet row 3, column 1. That is why the red
                // fill is read there and row 2 is expected to have no fill.
                grid.FetchCellStyle += (s, e) => { if (e.Row == 1 && e.Col == 1) { e.CellStyle.BackColor = Color.Red; } };

                // The printer settings are null and IncludeGridCaption is set, so the caption
                // takes sheet row 0 and every later row moves down one.
                grid.SaveExcel(file, "Data", null, ExportSettings.IncludeGridCaption);
            }

            ISheet sheet = Open(file).GetSheet("Data");
            Assert.Equal("Stations", sheet.GetRow(0).GetCell(0).StringCellValue);
            // The caption merge spans only the three exported columns; the hidden fourth column
            // does not widen it.
            Assert.Equal("A1:C1", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal(new[] { "Name", "Height", "Measured" }, new[] { 0, 1, 2 }.Select(c => sheet.GetRow(1).GetCell(c).StringCellValue));
            Assert.Equal(3, sheet.GetRow(1).LastCellNum); // the hidden column is left out

            ICell height = sheet.GetRow(3).GetCell(1);
            Assert.Equal(1290.25, height.NumericCellValue);
            // The grid's named "Standard" format is expected to reach Excel as a format string
            // with thousands separators and two decimals.
            Assert.Equal("#,##0.00", height.CellStyle.GetDataFormatString());
            // The cast to XSSFCellStyle exposes the fill colour as RGB bytes, which holds only
            // because this file is .xlsx.
            Assert.Equal(new byte[] { 255, 0, 0 }, ((XSSFCellStyle)height.CellStyle).FillForegroundXSSFColor.RGB);
            Assert.Equal(FillPattern.NoFill, sheet.GetRow(2).GetCell(1).CellStyle.FillPattern);

            ICell measured = sheet.GetRow(2).GetCell(2);
            // The date must carry a date number format so Excel shows it as a date and
            // DateCellValue returns the first row's date.
            Assert.True(DateUtil.IsCellDateFormatted(measured));
            Assert.Equal(new DateTime(2024, 3, 1), measured.DateCellValue);

            // The 150-pixel grid width is accepted within two pixels either way, because Excel
            // stores widths in character units and the round trip rounds.
            Assert.InRange(sheet.GetColumnWidthInPixels(0), 148, 152);
            Assert.Equal(1, sheet.PaneInformation.VerticalSplitPosition);   // one frozen column
            Assert.Equal(2, sheet.PaneInformation.HorizontalSplitPosition); // caption and headings
            // Caption on row 0, headings on row 1 and data on rows 2 to 4 put the footer row at 5.
            Assert.Equal("metres", sheet.GetRow(5).GetCell(1).StringCellValue);
        }

        [Fact]
        public void SaveExcel_UnboundGridToXls_WritesValuesAndMergesEqualCellsOfFreeColumns()
        {
            string file = PathOf("unbound.xls");
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                // The columns are added first and the grid is bound without a source; AddRows then
                // creates four empty rows that the indexer fills.
                grid.Columns.Add(new C1DataColumn("City", typeof(string)));
                grid.Columns.Add(new C1DataColumn("Count", typeof(int)) { NumberFormat = "0" });
                grid.SetDataBinding();
                grid.AddRows(4);
                object[,] values = { { "Bern", 1 }, { "Bern", 2 }, { "Bern", 3 }, { "Basel", 4 } };
                for (int r = 0; r < 4; r++)
                {
                    grid[r, 0] = values[r, 0];
                    grid[r, 1] = values[r, 1];
                }
                // Free merging joins equal neighbouring cells in column 0, so the three "Bern"
                // rows form one run.
                grid.Splits[0].DisplayColumns[0].Merge = ColumnMergeEnum.Free;
                grid.Splits[0].DisplayColumns[1].Style.ForeColor = Color.Blue;

                // Without a caption, headings sit on row 0 and data on rows 1 to 4. The Bern run
                // becomes A2:A4 and Basel alone at A5 needs no merge, giving one merged region.
                grid.SaveExcel(file);

                // Turning the last row into "Bern" makes the run cover all four data rows for the
                // second export.
                grid[3, 0] = "Bern";
                grid.Caption = "Orte";
                // The null sheet name still yields a sheet called "Sheet1", as it is read back
                // below.
                grid.SaveExcel(PathOf("captioned.xls"), null, null, ExportSettings.IncludeGridCaption);
            }

            // Under a caption a run that reaches the last row is merged as well.
            ISheet captioned = Open(PathOf("captioned.xls")).GetSheet("Sheet1");
            // Index 1 is used because region 0 is the caption merge. A3:A6 is the four data rows
            // below the caption and heading rows.
            Assert.Equal("A3:A6", captioned.GetMergedRegion(1).FormatAsString());

            HSSFWorkbook workbook = (HSSFWorkbook)Open(file);
            ISheet sheet = workbook.GetSheet("Sheet1");
            Assert.Equal("City", sheet.GetRow(0).GetCell(0).StringCellValue);
            Assert.Equal("Basel", sheet.GetRow(4).GetCell(0).StringCellValue);
            Assert.Equal(3.0, sheet.GetRow(3).GetCell(1).NumericCellValue);
            Assert.Equal("A2:A4", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal(1, sheet.NumMergedRegions);
            // An .xls file stores font colours as palette indices, so the blue forecolor is
            // checked by looking the font's index up in the custom palette. Row 1, column 1 is the
            // first Count cell.
            IFont font = sheet.GetRow(1).GetCell(1).CellStyle.GetFont(workbook);
            Assert.Equal(new byte[] { 0, 0, 255 }, workbook.GetCustomPalette().GetColor(font.Color).GetTriplet());
        }

        [Fact]
        public void SaveExcel_HiddenColumnSettings_WriteHiddenColumnsHiddenOrShown()
        {
            string included = PathOf("included.xlsx");
            string shown = PathOf("shown.xlsx");
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                grid.SetDataBinding(Stations(), "");
                grid.Splits[0].DisplayColumns[3].Visible = false;
                // The named includeHiddenColumns argument writes the Secret column but keeps it
                // hidden. The ShowHiddenColumns setting on the next line writes it as a visible
                // column.
                grid.SaveExcel(included, null, null, includeHiddenColumns: true);
                grid.SaveExcel(shown, null, null, ExportSettings.ShowHiddenColumns);
            }

            ISheet first = Open(included).GetSheetAt(0);
            // Without a caption, headings are on row 0 and column 3 is the Secret column.
            Assert.Equal("Secret", first.GetRow(0).GetCell(3).StringCellValue);
            Assert.True(first.IsColumnHidden(3));
            ISheet second = Open(shown).GetSheetAt(0);
            // Row 3 is the last data row, whose Secret value is "z".
            Assert.Equal("z", second.GetRow(3).GetCell(3).StringCellValue);
            Assert.False(second.IsColumnHidden(3));
        }

        [Fact]
        public void SaveExcel_TranslatedValues_WriteDisplayValueInsteadOfFormattedRawValue()
        {
            string raw = PathOf("raw.xlsx");
            string translated = PathOf("translated.xlsx");
            DataTable table = new DataTable();
            table.Columns.Add("Kind", typeof(int));
            table.Rows.Add(1);
            table.Rows.Add(2);
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                grid.SetDataBinding(table, "");
                C1DataColumn kind = grid.Columns[0];
                kind.NumberFormat = "0";
                // With Translate on, the grid shows "Rain" and "Fog" for the stored values 1 and
                // 2.
                kind.ValueItems.Translate = true;
                kind.ValueItems.Values.Add(new ValueItem(1, "Rain"));
                kind.ValueItems.Values.Add(new ValueItem(2, "Fog"));
                // The default export writes the stored number, formatted by NumberFormat "0"; the
                // export on the next line writes the display text instead.
                grid.SaveExcel(raw);
                grid.SaveExcel(translated, null, null, useTranslatedValues: true);
            }

            // Row 2 is the second data row, stored value 2, shown as "Fog".
            Assert.Equal(2.0, Open(raw).GetSheetAt(0).GetRow(2).GetCell(0).NumericCellValue);
            Assert.Equal("Fog", Open(translated).GetSheetAt(0).GetRow(2).GetCell(0).StringCellValue);
        }

        [Fact]
        public void SaveExcel_GroupedGrid_WritesGroupRowsAboveTheirRowsWithOutlineLevels()
        {
            string file = PathOf("grouped.xlsx");
            DataTable table = new DataTable();
            table.Columns.Add("Region", typeof(string));
            table.Columns.Add("Days", typeof(int));
            table.Rows.Add("North", 4);
            table.Rows.Add("South", 7);
            table.Rows.Add("North", 5);
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                grid.SetDataBinding(table, "");
                // The Sum aggregate gives each group row the total of its Days values.
                grid.Columns["Days"].Aggregate = AggregateEnum.Sum;
                grid.GroupedColumns.Add(grid.Columns["Region"]);
                grid.SaveExcel(file);
            }

            ISheet sheet = Open(file).GetSheetAt(0);
            // The expected layout puts each group row at outline level 0, followed by its detail
            // rows at level 1: North, then its two rows, then South and its one row.
            string[] firstColumn = new[] { 1, 2, 3, 4, 5 }.Select(r => sheet.GetRow(r).GetCell(0).StringCellValue).ToArray();
            Assert.Equal(new[] { "North", "North", "North", "South", "South" }, firstColumn);
            Assert.Equal(new[] { 0, 1, 1, 0, 1 }, new[] { 1, 2, 3, 4, 5 }.Select(r => (int)sheet.GetRow(r).OutlineLevel));
            // The North group row carries the sum 4 + 5 = 9 as text rather than a number, and the
            // detail cell on row 3 is text as well.
            Assert.Equal("9", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("5", sheet.GetRow(3).GetCell(1).StringCellValue);
            // RowSumsBelow false tells Excel the summary rows stand above their details.
            Assert.False(sheet.RowSumsBelow);
        }

        [Fact]
        public void SaveExcel_PrinterSettings_TakesPaperAndMarginsFromTheDefaultPage()
        {
            string file = PathOf("printed.xlsx");
            PrinterSettings ps = new PrinterSettings();
            using (C1TrueDBGrid grid = new C1TrueDBGrid())
            {
                grid.SetDataBinding(Stations(), "");
                // Without an installed printer, the export is expected to throw
                // InvalidPrinterException, and the test ends early. The page assertions below then
                // run only on machines with a printer.
                if (PrinterSettings.InstalledPrinters.Count == 0)
                {
                    // Mono reads the page from an installed printer (CUPS); without one the export stops there.
                    Assert.Throws<InvalidPrinterException>(() => grid.SaveExcel(file, "Sheet1", ps));
                    return;
                }
                grid.SaveExcel(file, "Sheet1", ps);
            }

            PageSettings page = ps.DefaultPageSettings;
            ISheet sheet = Open(file).GetSheetAt(0);
            // The paper-kind enum is cast to short to compare with Excel's paper size code.
            Assert.Equal((short)page.PaperSize.Kind, sheet.PrintSetup.PaperSize);
            Assert.Equal(page.Landscape, sheet.PrintSetup.Landscape);
            // System.Drawing margins are in hundredths of an inch and Excel's in inches, hence the
            // division by 100, compared to three decimals.
            Assert.Equal(page.Margins.Left / 100.0, sheet.GetMargin(MarginType.LeftMargin), 3);
            Assert.Equal(page.Margins.Bottom / 100.0, sheet.GetMargin(MarginType.BottomMargin), 3);
        }
    }
}
