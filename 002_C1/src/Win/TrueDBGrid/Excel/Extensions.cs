using System.Drawing.Printing;

using C1.Win.TrueDBGrid;

namespace C1.Win.TrueDBGrid.Excel
{
    /// <summary>
    /// Various settings that affect exporting to Excel
    /// </summary>
    [System.Flags]
    public enum ExportSettings
    {
        /// <summary>
        /// No additional export settings
        /// </summary>
        None = 0,
        /// <summary>
        /// Whether to export hidden columns too
        /// </summary>
        IncludeHiddenColumns = 1,
        /// <summary>
        /// Whether to export hidden columns as shown
        /// </summary>
        ShowHiddenColumns = 1 | 2,
        /// <summary>
        /// Whether to export a grid caption
        /// </summary>
        IncludeGridCaption = 4,
        /// <summary>
        /// Whether to use Value Translation or Display value
        /// </summary>
        UseTranslateValues = 8,
    }
    /// <summary>
    /// Extension methods that save a grid to a spreadsheet file and load one into it.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Save the contents of the TrueDBGrid to an Excel file.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to be saved.</param>
        /// <param name="fileName">The file name of the excel file to be saved.</param>
        /// <param name="sheetName">The name of the worksheet to save</param>
        /// <param name="ps">The printer settings to use.</param>
        /// <param name="includeHiddenColumns">Whether to include columns even if they are hidden in the grid</param>
        /// <param name="includeGridCaption">Whether to export the grid caption</param>
        /// <param name="useTranslatedValues">Whether or not to use value translations if present. Will use displayed value if false</param>
        public static void SaveExcel(this C1TrueDBGrid grid, string fileName, string sheetName = null, PrinterSettings ps = null,
            bool includeHiddenColumns = false, bool includeGridCaption = false, bool useTranslatedValues = false)
        {
            // ShowHiddenColumns cannot be set here; use the overload that takes ExportSettings.
            ExportSettings exportSettings = ExportSettings.None;
            if (includeHiddenColumns)
            {
                exportSettings |= ExportSettings.IncludeHiddenColumns;
            }
            if (includeGridCaption)
            {
                exportSettings |= ExportSettings.IncludeGridCaption;
            }
            if (useTranslatedValues)
            {
                exportSettings |= ExportSettings.UseTranslateValues;
            }
            SaveExcel(grid, fileName, sheetName, ps, exportSettings);
        }

        /// <summary>
        /// Save the contents of the TrueDBGrid to an Excel file.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to be saved.</param>
        /// <param name="fileName">The file name of the excel file to be saved.</param>
        /// <param name="sheetName">The name of the worksheet to save</param>
        /// <param name="ps">The printer settings to use.</param>
        /// <param name="exportSettings">Settings for exporting to Excel</param>
        public static void SaveExcel(this C1TrueDBGrid grid, string fileName, string sheetName, PrinterSettings ps, ExportSettings exportSettings)
        {
            // A new exporter per call, because an instance keeps per-export state.
            ExcelExporter exporter = new ExcelExporter(grid);
            exporter.Export(fileName, sheetName, ps, exportSettings);
        }

        /// <summary>
        /// Save the contents of the TrueDBGrid to an Excel file.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to be saved.</param>
        /// <param name="fileName">The file name of the excel file to be saved.</param>
        public static void SaveExcel(this C1TrueDBGrid grid, string fileName)
        {
            grid.SaveExcel(fileName, null, null, ExportSettings.None);
        }

        /// <summary>
        /// Save the contents of the TrueDBGrid to an Excel file.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to be saved.</param>
        /// <param name="fileName">The file name of the excel file to be saved.</param>
        /// <param name="sheetName">The name of the worksheet to save</param>
        public static void SaveExcel(this C1TrueDBGrid grid, string fileName, string sheetName)
        {
            grid.SaveExcel(fileName, sheetName, null, ExportSettings.None);
        }

        /// <summary>
        /// Save the contents of the TrueDBGrid to an Excel file.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to be saved.</param>
        /// <param name="fileName">The file name of the excel file to be saved.</param>
        /// <param name="sheetName">The name of the worksheet to save</param>
        /// <param name="ps">The printer settings to use.</param>
        public static void SaveExcel(this C1TrueDBGrid grid, string fileName, string sheetName, PrinterSettings ps)
        {
            grid.SaveExcel(fileName, sheetName, ps, ExportSettings.None);
        }

        /// <summary>
        /// Load an Excel file into a C1TrueDBGrid control overwriting the current contents.
        /// </summary>
        /// <param name="grid">A TrueDBGrid to load the data into.</param>
        /// <param name="fileName">The file name of the excel file to be loaded.</param>
        /// <param name="sheetName">The name of the worksheet to load the data from.</param>
        /// <param name="useTranslatedValues">Whether or not to use value translations if present. Will use underlying value if false</param>
        public static void LoadExcel(this C1TrueDBGrid grid, string fileName, string sheetName = null, bool useTranslatedValues = false)
        {
            // Loads with the same class as export. Throws NotSupportedException unless the grid
            // allows add, update and delete.
            ExcelExporter exporter = new ExcelExporter(grid);
            exporter.Import(fileName, sheetName, useTranslatedValues);
        }

    }
}
