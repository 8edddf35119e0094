using System;
using System.Data;
using System.IO;

using C1.Win.TrueDBGrid;
using C1.Win.TrueDBGrid.Excel;

namespace C1TrueDBGridExcel.Example
{
    /// <summary>
    /// Fills a grid from a DataTable, saves it to an Excel file, loads the file into a second grid
    /// and prints what it read. Usage: Example.exe [file.xlsx|file.xls]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "truedbgrid-example.xlsx");

            DataTable table = new DataTable("Stations");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Height", typeof(double));
            table.Columns.Add("Measured", typeof(DateTime));
            table.Rows.Add("Alpha", 412.5, new DateTime(2024, 3, 1));
            table.Rows.Add("Bravo", 1290.25, new DateTime(2024, 3, 2));
            table.Rows.Add("Charlie", 87.0, new DateTime(2024, 3, 5));

            using (C1TrueDBGrid source = new C1TrueDBGrid())
            using (C1TrueDBGrid target = new C1TrueDBGrid())
            {
                source.SetDataBinding(table, "");
                source.Caption = "Stations";
                source.Columns["Height"].NumberFormat = "Standard";
                source.Columns["Measured"].NumberFormat = "Short Date";
                source.SaveExcel(file, "Stations", null, ExportSettings.IncludeGridCaption);
                Console.WriteLine("saved {0} rows to {1}", source.RowCount, file);

                target.AllowAddNew = target.AllowUpdate = target.AllowDelete = true;
                target.LoadExcel(file, "Stations");
                Console.WriteLine("read {0} columns, {1} rows:", target.Columns.Count, target.RowCount);
                for (int r = 0; r < target.RowCount; r++)
                {
                    string[] cells = new string[target.Columns.Count];
                    for (int c = 0; c < cells.Length; c++)
                    {
                        cells[c] = target.Columns[c].Caption + "=" + target.GetDisplayData(r, target.Columns[c], -1);
                    }
                    Console.WriteLine("  " + string.Join("; ", cells));
                }
            }
            return 0;
        }
    }
}
