// Part of the C1.Excel stand-in: moves a C1XLBook to and from NPOI workbooks (XSSF for .xlsx, HSSF for .xls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace C1.Excel
{
    internal static class NpoiBridge
    {
        // Column widths: Excel counts 1/256 of the default font's digit width, taken as 7 px.
        const double DigitPixels = 7.0;

        static int TwipsToWidth256(int twips) => (int)Math.Round(C1XLBook.TwipsToPixels(twips) * 256.0 / DigitPixels);

        static int Width256ToTwips(double width256) => C1XLBook.PixelsToTwips(width256 * DigitPixels / 256.0);

        public static void Write(C1XLBook book, Stream stream, bool openXml)
        {
            IWorkbook wb = openXml ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            Writer writer = new Writer(wb);
            writer.ApplyFont(wb.GetFontAt(0), book.DefaultFont, Color.Empty);
            foreach (XLSheet sheet in book.Sheets)
            {
                writer.WriteSheet(sheet);
            }
            wb.Write(stream, true);
        }

        public static void Read(C1XLBook book, Stream stream, bool openXml)
        {
            IWorkbook wb = openXml ? (IWorkbook)new XSSFWorkbook(stream) : new HSSFWorkbook(stream);
            book.Sheets.Clear();
            book.DefaultFont = ReadFont(wb, wb.GetFontAt(0));
            for (int i = 0; i < wb.NumberOfSheets; i++)
            {
                ReadSheet(wb, wb.GetSheetAt(i), book.Sheets.Add(wb.GetSheetName(i)));
            }
        }

        sealed class Writer
        {
            readonly IWorkbook _wb;
            readonly Dictionary<string, ICellStyle> _styles = new Dictionary<string, ICellStyle>();
            readonly Dictionary<string, IFont> _fonts = new Dictionary<string, IFont>();
            // .xls colours live in a 56-entry palette; unknown colours overwrite entries from the top.
            short _nextPaletteIndex = 0x3F;

            public Writer(IWorkbook wb)
            {
                _wb = wb;
            }

            public void WriteSheet(XLSheet sheet)
            {
                ISheet sh = _wb.CreateSheet(sheet.Name);
                sh.DisplayGridlines = sheet.ShowGridLines;
                sh.RowSumsBelow = sheet.OutlinesBelow;
                sh.DefaultRowHeight = (short)sheet.DefaultRowHeight;
                sh.DefaultColumnWidth = Math.Max(1, (int)Math.Round(C1XLBook.TwipsToPixels(sheet.DefaultColumnWidth) / DigitPixels));

                for (int c = 0; c < sheet.Columns.Count; c++)
                {
                    XLColumn col = sheet.Columns[c];
                    if (col.Width >= 0)
                    {
                        sh.SetColumnWidth(c, Math.Min(255 * 256, TwipsToWidth256(col.Width)));
                    }
                    if (!col.Visible)
                    {
                        sh.SetColumnHidden(c, true);
                    }
                    if (col.Style != null)
                    {
                        sh.SetDefaultColumnStyle(c, GetStyle(col.Style, null));
                    }
                }
                for (int r = 0; r < sheet.Rows.Count; r++)
                {
                    XLRow row = sheet.Rows[r];
                    IRow shRow = sh.GetRow(r) ?? sh.CreateRow(r);
                    if (row.Height >= 0)
                    {
                        shRow.Height = (short)row.Height;
                    }
                    if (!row.Visible)
                    {
                        shRow.ZeroHeight = true;
                    }
                }
                foreach (KeyValuePair<long, XLCell> pair in sheet.AllCells)
                {
                    IRow shRow = sh.GetRow(XLSheet.RowOf(pair.Key)) ?? sh.CreateRow(XLSheet.RowOf(pair.Key));
                    WriteCell(shRow.CreateCell(XLSheet.ColOf(pair.Key)), pair.Value);
                }
                // Outline levels: every run of rows at level >= n is grouped once per level n.
                int maxLevel = sheet.Rows.Count == 0 ? 0 : sheet.Rows.Max(r => r.OutlineLevel);
                for (int level = 1; level <= maxLevel; level++)
                {
                    for (int r = 0; r < sheet.Rows.Count; r++)
                    {
                        if (sheet.Rows[r].OutlineLevel < level) { continue; }
                        int end = r;
                        while (end + 1 < sheet.Rows.Count && sheet.Rows[end + 1].OutlineLevel >= level) { end++; }
                        sh.GroupRow(r, end);
                        r = end;
                    }
                }
                foreach (XLCellRange range in sheet.MergedCells)
                {
                    // A range needs at least two cells in a file.
                    if (range.RowTo < range.RowFrom || range.ColumnTo < range.ColumnFrom
                        || (range.RowTo == range.RowFrom && range.ColumnTo == range.ColumnFrom))
                    {
                        continue;
                    }
                    sh.AddMergedRegion(new CellRangeAddress(range.RowFrom, range.RowTo, range.ColumnFrom, range.ColumnTo));
                }
                if (sheet.Rows.Frozen > 0 || sheet.Columns.Frozen > 0)
                {
                    sh.CreateFreezePane(sheet.Columns.Frozen, sheet.Rows.Frozen);
                }
                XLPrintSettings ps = sheet.PrintSettings;
                if (ps.PaperKind > 0)
                {
                    sh.PrintSetup.PaperSize = ps.PaperKind;
                }
                sh.PrintSetup.Landscape = ps.Landscape;
                sh.SetMargin(MarginType.LeftMargin, ps.MarginLeft);
                sh.SetMargin(MarginType.RightMargin, ps.MarginRight);
                sh.SetMargin(MarginType.TopMargin, ps.MarginTop);
                sh.SetMargin(MarginType.BottomMargin, ps.MarginBottom);
            }

            void WriteCell(ICell cell, XLCell xlCell)
            {
                object value = xlCell.Value;
                string dateFormat = null;
                switch (value)
                {
                    case null:
                        break;
                    case string s:
                        if (s.Length > 0) { cell.SetCellValue(s); }
                        break;
                    case bool b:
                        cell.SetCellValue(b);
                        break;
                    case DateTime d:
                        cell.SetCellValue(d);
                        dateFormat = d.TimeOfDay == TimeSpan.Zero ? "m/d/yyyy" : "m/d/yyyy h:mm:ss";
                        break;
                    case Exception e:
                        FormulaError error = e.Message.StartsWith("#") ? FormulaError.ForString(e.Message) : null;
                        if (error != null) { cell.SetCellErrorValue(error.Code); } else { cell.SetCellValue(e.Message); }
                        break;
                    case IConvertible n when IsNumber(n.GetTypeCode()):
                        cell.SetCellValue(Convert.ToDouble(n));
                        break;
                    default:
                        cell.SetCellValue(value.ToString());
                        break;
                }
                if (xlCell.Style != null || dateFormat != null)
                {
                    cell.CellStyle = GetStyle(xlCell.Style, dateFormat);
                }
            }

            static bool IsNumber(TypeCode code) => code >= TypeCode.SByte && code <= TypeCode.Decimal;

            /// <summary>One NPOI style per distinct XLStyle; dateFormat is used when the style has no format.</summary>
            ICellStyle GetStyle(XLStyle style, string dateFormat)
            {
                string format = style != null && !string.IsNullOrEmpty(style.Format) ? style.Format : dateFormat;
                string key = (style?.Key ?? "") + "#" + format;
                ICellStyle cs;
                if (_styles.TryGetValue(key, out cs))
                {
                    return cs;
                }
                cs = _wb.CreateCellStyle();
                _styles[key] = cs;
                if (!string.IsNullOrEmpty(format))
                {
                    cs.DataFormat = _wb.CreateDataFormat().GetFormat(format);
                }
                if (style == null)
                {
                    return cs;
                }
                if (style.Font != null || style.ForeColor.A != 0)
                {
                    cs.SetFont(GetFont(style.Font ?? new XLFont(_wb.GetFontAt(0).FontName, (float)_wb.GetFontAt(0).FontHeightInPoints), style.ForeColor));
                }
                cs.BorderTop = Border(style.BorderTop);
                cs.BorderBottom = Border(style.BorderBottom);
                cs.BorderLeft = Border(style.BorderLeft);
                cs.BorderRight = Border(style.BorderRight);
                if (style.BackPattern != XLPattern.None && style.BackColor.A != 0)
                {
                    if (cs is XSSFCellStyle xcs)
                    {
                        xcs.SetFillForegroundColor(new XSSFColor(new[] { style.BackColor.R, style.BackColor.G, style.BackColor.B }));
                    }
                    else
                    {
                        cs.FillForegroundColor = PaletteIndex(style.BackColor);
                    }
                    cs.FillPattern = FillPattern.SolidForeground;
                }
                cs.WrapText = style.WordWrap;
                cs.Alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), style.AlignHorz.ToString());
                cs.VerticalAlignment = (VerticalAlignment)Enum.Parse(typeof(VerticalAlignment), style.AlignVert.ToString());
                return cs;
            }

            static BorderStyle Border(XLLineStyle line)
            {
                switch (line)
                {
                    case XLLineStyle.None: return BorderStyle.None;
                    case XLLineStyle.Hair: return BorderStyle.Hair;
                    case XLLineStyle.Medium: return BorderStyle.Medium;
                    case XLLineStyle.Dashed: return BorderStyle.Dashed;
                    case XLLineStyle.Dotted: return BorderStyle.Dotted;
                    case XLLineStyle.Thick: return BorderStyle.Thick;
                    case XLLineStyle.Double: return BorderStyle.Double;
                    default: return BorderStyle.Thin;
                }
            }

            IFont GetFont(XLFont font, Color foreColor)
            {
                string key = font.Key + "#" + foreColor.ToArgb();
                IFont f;
                if (!_fonts.TryGetValue(key, out f))
                {
                    f = _wb.CreateFont();
                    ApplyFont(f, font, foreColor);
                    _fonts[key] = f;
                }
                return f;
            }

            public void ApplyFont(IFont f, XLFont font, Color foreColor)
            {
                f.FontName = font.FontName;
                f.FontHeightInPoints = font.FontSize;
                f.IsBold = font.Bold;
                f.IsItalic = font.Italic;
                f.IsStrikeout = font.Strikeout;
                f.Underline = font.Underline == XLUnderlineStyle.None ? FontUnderlineType.None : font.Underline == XLUnderlineStyle.Double ? FontUnderlineType.Double : FontUnderlineType.Single;
                f.TypeOffset = font.Script == XLFontScript.Superscript ? FontSuperScript.Super : font.Script == XLFontScript.Subscript ? FontSuperScript.Sub : FontSuperScript.None;
                // The style's fore color wins over the font's own color.
                Color color = foreColor.A != 0 ? foreColor : font.ForeColor;
                if (color.A == 0)
                {
                    return;
                }
                if (f is XSSFFont xf)
                {
                    xf.SetColor(new XSSFColor(new[] { color.R, color.G, color.B }));
                }
                else
                {
                    f.Color = PaletteIndex(color);
                }
            }

            short PaletteIndex(Color color)
            {
                HSSFPalette palette = ((HSSFWorkbook)_wb).GetCustomPalette();
                HSSFColor found = palette.FindColor(color.R, color.G, color.B);
                if (found != null)
                {
                    return found.Indexed;
                }
                if (_nextPaletteIndex >= 0x08)
                {
                    palette.SetColorAtIndex(_nextPaletteIndex, color.R, color.G, color.B);
                    return _nextPaletteIndex--;
                }
                return palette.FindSimilarColor(color.R, color.G, color.B).Indexed;
            }
        }

        static void ReadSheet(IWorkbook wb, ISheet sh, XLSheet sheet)
        {
            sheet.ShowGridLines = sh.DisplayGridlines;
            sheet.OutlinesBelow = sh.RowSumsBelow;
            sheet.DefaultRowHeight = sh.DefaultRowHeight;
            sheet.DefaultColumnWidth = C1XLBook.PixelsToTwips(sh.DefaultColumnWidth * DigitPixels);
            Dictionary<short, XLStyle> styles = new Dictionary<short, XLStyle>();
            int columnCount = 0;
            for (int r = 0; r <= sh.LastRowNum; r++)
            {
                IRow shRow = sh.GetRow(r);
                if (shRow == null)
                {
                    continue;
                }
                XLRow row = sheet.Rows[r];
                row.Height = shRow.Height;
                row.Visible = !shRow.ZeroHeight;
                row.OutlineLevel = shRow.OutlineLevel;
                foreach (ICell cell in shRow.Cells)
                {
                    XLCell xlCell = sheet[r, cell.ColumnIndex];
                    xlCell.Value = ReadValue(cell, cell.CellType);
                    xlCell.Style = ReadStyle(wb, cell.CellStyle, styles, sheet.Book);
                    columnCount = Math.Max(columnCount, cell.ColumnIndex + 1);
                }
            }
            for (int c = 0; c < columnCount; c++)
            {
                XLColumn col = sheet.Columns[c];
                col.Width = Width256ToTwips(sh.GetColumnWidth(c));
                col.Visible = !sh.IsColumnHidden(c);
                col.Style = ReadStyle(wb, sh.GetColumnStyle(c), styles, sheet.Book);
            }
            for (int i = 0; i < sh.NumMergedRegions; i++)
            {
                CellRangeAddress a = sh.GetMergedRegion(i);
                sheet.MergedCells.Add(new XLCellRange(a.FirstRow, a.LastRow, a.FirstColumn, a.LastColumn));
            }
            PaneInformation pane = sh.PaneInformation;
            if (pane != null && pane.IsFreezePane())
            {
                sheet.Rows.Frozen = pane.HorizontalSplitPosition;
                sheet.Columns.Frozen = pane.VerticalSplitPosition;
            }
            XLPrintSettings ps = sheet.PrintSettings;
            ps.PaperKind = sh.PrintSetup.PaperSize;
            ps.Landscape = sh.PrintSetup.Landscape;
            ps.MarginLeft = sh.GetMargin(MarginType.LeftMargin);
            ps.MarginRight = sh.GetMargin(MarginType.RightMargin);
            ps.MarginTop = sh.GetMargin(MarginType.TopMargin);
            ps.MarginBottom = sh.GetMargin(MarginType.BottomMargin);
        }

        static object ReadValue(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue;
                    }
                    return cell.NumericCellValue;
                case CellType.Error:
                    return new Exception(FormulaError.ForInt(cell.ErrorCellValue).String);
                // A formula cell reads only as its cached result, so the formula itself is lost on
                // load, whereas C1 Excel keeps a loaded cell's formula in its Formula property.
                case CellType.Formula:
                    return ReadValue(cell, cell.CachedFormulaResultType);
                default:
                    return null;
            }
        }

        /// <summary>The workbook's default style (index 0) reads as no style.</summary>
        static XLStyle ReadStyle(IWorkbook wb, ICellStyle cs, Dictionary<short, XLStyle> styles, C1XLBook sheetBook)
        {
            if (cs == null || cs.Index == 0)
            {
                return null;
            }
            XLStyle style;
            if (styles.TryGetValue(cs.Index, out style))
            {
                return style;
            }
            style = new XLStyle(sheetBook);
            IFont f = cs.GetFont(wb);
            style.Font = ReadFont(wb, f);
            style.ForeColor = style.Font.ForeColor;
            style.BorderTop = LineStyle(cs.BorderTop);
            style.BorderBottom = LineStyle(cs.BorderBottom);
            style.BorderLeft = LineStyle(cs.BorderLeft);
            style.BorderRight = LineStyle(cs.BorderRight);
            if (cs.FillPattern != FillPattern.NoFill)
            {
                Color back = cs is XSSFCellStyle xcs ? FromRgb(xcs.FillForegroundXSSFColor?.RGB) : FromPalette(wb, cs.FillForegroundColor);
                style.BackColor = back;
                style.BackPattern = XLPattern.Solid;
            }
            style.WordWrap = cs.WrapText;
            XLAlignHorz horz;
            style.AlignHorz = Enum.TryParse(cs.Alignment.ToString(), out horz) ? horz : XLAlignHorz.General;
            XLAlignVert vert;
            style.AlignVert = Enum.TryParse(cs.VerticalAlignment.ToString(), out vert) ? vert : XLAlignVert.Bottom;
            string format = cs.GetDataFormatString();
            style.Format = string.Equals(format, "General", StringComparison.OrdinalIgnoreCase) ? string.Empty : format ?? string.Empty;
            styles[cs.Index] = style;
            return style;
        }

        static XLFont ReadFont(IWorkbook wb, IFont f)
        {
            Color color = f is XSSFFont xf ? FromRgb(xf.GetXSSFColor()?.RGB) : FromPalette(wb, f.Color);
            XLUnderlineStyle underline = f.Underline == FontUnderlineType.None ? XLUnderlineStyle.None
                : f.Underline == FontUnderlineType.Double || f.Underline == FontUnderlineType.DoubleAccounting ? XLUnderlineStyle.Double : XLUnderlineStyle.Single;
            XLFontScript script = f.TypeOffset == FontSuperScript.Super ? XLFontScript.Superscript : f.TypeOffset == FontSuperScript.Sub ? XLFontScript.Subscript : XLFontScript.Normal;
            return new XLFont(f.FontName, (float)f.FontHeightInPoints, f.IsBold, f.IsItalic, f.IsStrikeout, script, underline, color, 1);
        }

        static XLLineStyle LineStyle(BorderStyle border)
        {
            switch (border)
            {
                case BorderStyle.None: return XLLineStyle.None;
                case BorderStyle.Hair: return XLLineStyle.Hair;
                case BorderStyle.Medium: return XLLineStyle.Medium;
                case BorderStyle.Dashed: return XLLineStyle.Dashed;
                case BorderStyle.Dotted: return XLLineStyle.Dotted;
                case BorderStyle.Thick: return XLLineStyle.Thick;
                case BorderStyle.Double: return XLLineStyle.Double;
                default: return XLLineStyle.Thin;
            }
        }

        static Color FromRgb(byte[] rgb)
        {
            return rgb == null || rgb.Length < 3 ? Color.Empty : Color.FromArgb(255, rgb[rgb.Length - 3], rgb[rgb.Length - 2], rgb[rgb.Length - 1]);
        }

        /// <summary>Colour of an .xls palette index; the automatic colours read as not set.</summary>
        static Color FromPalette(IWorkbook wb, short index)
        {
            if (index == HSSFColor.Automatic.Index || index == 0x7FFF || index == HSSFColor.COLOR_NORMAL)
            {
                return Color.Empty;
            }
            HSSFColor color = ((HSSFWorkbook)wb).GetCustomPalette().GetColor(index);
            return color == null ? Color.Empty : FromRgb(color.GetTriplet());
        }
    }
}
