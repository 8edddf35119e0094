// Stand-in for C1.Excel.C1XLBook (ComponentOne Excel): a workbook model that NPOI writes to and reads from .xlsx/.xls files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace C1.Excel
{
    /// <summary>File formats; Default picks OpenXml for ".xlsx" and BIFF8 for any other name.</summary>
    public enum FileFormat
    {
        Default,
        Biff8,
        OpenXml,
    }

    /// <summary>Compatibility limits of a book; kept only as a setting.</summary>
    public enum CompatibilityMode
    {
        Excel2003,
        Excel2007,
    }

    /// <summary>A workbook: sheets, a default font, loading and saving.</summary>
    public class C1XLBook
    {
        // Screen resolution for the twips <-> pixels conversion (1440 twips per inch).
        const double Dpi = 96.0;

        public C1XLBook()
        {
            Sheets = new XLSheetCollection(this);
            Sheets.Add("Sheet1");
            DefaultFont = new XLFont("Arial", 10f, false, false, false, XLFontScript.Normal, XLUnderlineStyle.None, Color.Empty, 1);
        }

        public XLSheetCollection Sheets { get; }

        public XLFont DefaultFont { get; set; }

        public CompatibilityMode CompatibilityMode { get; set; } = CompatibilityMode.Excel2003;

        public static int TwipsToPixels(double twips)
        {
            return (int)Math.Round(twips * Dpi / 1440.0);
        }

        public static int PixelsToTwips(double pixels)
        {
            return (int)Math.Round(pixels * 1440.0 / Dpi);
        }

        public void Load(string fileName)
        {
            Load(fileName, FileFormat.Default);
        }

        public void Load(string fileName, FileFormat format)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                NpoiBridge.Read(this, stream, IsOpenXml(fileName, format));
            }
        }

        public void Save(string fileName, FileFormat format)
        {
            using (FileStream stream = File.Create(fileName))
            {
                NpoiBridge.Write(this, stream, IsOpenXml(fileName, format));
            }
        }

        static bool IsOpenXml(string fileName, FileFormat format)
        {
            if (format == FileFormat.Default)
            {
                return string.Equals(Path.GetExtension(fileName), ".xlsx", StringComparison.OrdinalIgnoreCase);
            }
            return format == FileFormat.OpenXml;
        }
    }

    /// <summary>The sheets of a book, by index and by name.</summary>
    public class XLSheetCollection : IEnumerable<XLSheet>
    {
        readonly C1XLBook _book;
        readonly List<XLSheet> _sheets = new List<XLSheet>();

        internal XLSheetCollection(C1XLBook book)
        {
            _book = book;
        }

        public int Count => _sheets.Count;

        public XLSheet this[int index] => _sheets[index];

        /// <summary>The sheet with this name (case-insensitive), or null.</summary>
        public XLSheet this[string name] => _sheets.Find(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        public XLSheet Add(string name)
        {
            if (this[name] != null)
            {
                throw new ArgumentException("A sheet named '" + name + "' already exists.", nameof(name));
            }
            XLSheet sheet = new XLSheet(_book, name);
            _sheets.Add(sheet);
            return sheet;
        }

        public void Clear()
        {
            _sheets.Clear();
        }

        public IEnumerator<XLSheet> GetEnumerator() => _sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
