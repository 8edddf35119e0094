// Stand-in for C1.Excel.XLStyle, XLFont and their enums (ComponentOne Excel), incl. the .NET <-> Excel number-format mapping.
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace C1.Excel
{
    /// <summary>
    /// Maps number formats between .NET and Excel, and holds font and style settings.
    /// FormatDotNetToXL turns a standard format (a letter, optionally followed by digits) into a
    /// fixed Excel pattern: date letters map to US-style patterns, and the numeric letters N, F, C,
    /// P, E and D (in either case) use the digits as precision. The default precision is 2
    /// decimals, or 6 for E, so "N3" gives "#,##0.000". Custom formats are rewritten token by token
    /// for dates; for other types only single quotes become double quotes. FormatXLToDotNet drops
    /// bracket tags and padding marks and turns quoted text into single-quoted literals. A run of
    /// one or two m's becomes minutes right after an hour or before seconds, and months otherwise.
    /// The Key strings join every setting into one string, except that the font's Key leaves out
    /// CharSet.
    /// </summary>
    public enum XLUnderlineStyle { None, Single, Double }

    public enum XLFontScript { Normal, Superscript, Subscript }

    public enum XLLineStyle { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair }

    public enum XLPattern { None, Solid }

    public enum XLAlignHorz { General, Left, Center, Right, Fill, Justify }

    public enum XLAlignVert { Top, Center, Bottom, Justify }

    /// <summary>An immutable font description; size in points.</summary>
    public class XLFont
    {
        public XLFont(string fontName, float fontSize)
            : this(fontName, fontSize, false, false, false, XLFontScript.Normal, XLUnderlineStyle.None, Color.Empty, 1)
        {
        }

        public XLFont(string fontName, float fontSize, bool bold, bool italic, bool strikeout, XLFontScript script, XLUnderlineStyle underline, Color foreColor, byte charSet)
        {
            FontName = fontName;
            FontSize = fontSize;
            Bold = bold;
            Italic = italic;
            Strikeout = strikeout;
            Script = script;
            Underline = underline;
            ForeColor = foreColor;
            CharSet = charSet;
        }

        public string FontName { get; }
        public float FontSize { get; }
        public bool Bold { get; }
        public bool Italic { get; }
        public bool Strikeout { get; }
        public XLFontScript Script { get; }
        public XLUnderlineStyle Underline { get; }
        public Color ForeColor { get; }
        public byte CharSet { get; }

        internal string Key => string.Join("|", FontName, FontSize.ToString(CultureInfo.InvariantCulture), Bold, Italic, Strikeout, Script, Underline, ForeColor.ToArgb());
    }

    /// <summary>The look of a cell. A color with alpha 0 means "not set".</summary>
    public class XLStyle
    {
        Color _backColor;

        public XLStyle(C1XLBook book)
        {
            Book = book;
        }

        public C1XLBook Book { get; }

        public XLFont Font { get; set; }

        public XLLineStyle BorderTop { get; set; }
        public XLLineStyle BorderBottom { get; set; }
        public XLLineStyle BorderLeft { get; set; }
        public XLLineStyle BorderRight { get; set; }

        /// <summary>Text color; wins over the font's color.</summary>
        public Color ForeColor { get; set; }

        /// <summary>Fill color; setting a color also sets a solid pattern.</summary>
        public Color BackColor
        {
            get { return _backColor; }
            set
            {
                _backColor = value;
                BackPattern = value.A != 0 ? XLPattern.Solid : XLPattern.None;
            }
        }

        public XLPattern BackPattern { get; set; }

        public bool WordWrap { get; set; }

        public XLAlignHorz AlignHorz { get; set; }

        public XLAlignVert AlignVert { get; set; } = XLAlignVert.Bottom;

        /// <summary>Excel number format; empty means General.</summary>
        public string Format { get; set; } = string.Empty;

        internal string Key => string.Join("|", Font?.Key, BorderTop, BorderBottom, BorderLeft, BorderRight, ForeColor.ToArgb(), BackColor.ToArgb(), BackPattern, WordWrap, AlignHorz, AlignVert, Format);

        /// <summary>Maps a .NET format string for values of the given type to an Excel number format.</summary>
        public static string FormatDotNetToXL(string format, Type type)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            bool isDate = type == typeof(DateTime) || type == typeof(DateTimeOffset);
            int precision;
            bool standard = char.IsLetter(format[0]) && (format.Length == 1 || int.TryParse(format.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out precision));
            if (!standard)
            {
                return isDate ? DateDotNetToXL(format) : format.Replace('\'', '"');
            }
            int? digits = format.Length > 1 ? int.Parse(format.Substring(1), CultureInfo.InvariantCulture) : (int?)null;
            if (isDate)
            {
                switch (format[0])
                {
                    case 'd': return "m/d/yyyy";
                    case 'D': return "dddd, mmmm d, yyyy";
                    case 't': return "h:mm AM/PM";
                    case 'T': return "h:mm:ss AM/PM";
                    case 'f': return "dddd, mmmm d, yyyy h:mm AM/PM";
                    case 'F': return "dddd, mmmm d, yyyy h:mm:ss AM/PM";
                    case 'g': return "m/d/yyyy h:mm AM/PM";
                    case 'G': return "m/d/yyyy h:mm:ss AM/PM";
                    case 'M': case 'm': return "mmmm d";
                    case 'Y': case 'y': return "mmmm yyyy";
                    case 's': return "yyyy-mm-ddThh:mm:ss";
                    default: return string.Empty;
                }
            }
            string decimals = Decimals(digits ?? 2);
            switch (char.ToUpperInvariant(format[0]))
            {
                case 'N': return "#,##0" + decimals;
                case 'F': return "0" + decimals;
                case 'C': return "\"" + CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol + "\"#,##0" + decimals;
                case 'P': return "0" + decimals + "%";
                case 'E': return "0" + Decimals(digits ?? 6) + "E+000";
                case 'D': return new string('0', Math.Max(1, digits ?? 1));
                default: return string.Empty;
            }
        }

        /// <summary>Maps an Excel number format to a .NET custom format string ("" for General).</summary>
        public static string FormatXLToDotNet(string format)
        {
            if (string.IsNullOrEmpty(format) || string.Equals(format, "General", StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder();
            bool ampm = format.IndexOf("AM/PM", StringComparison.OrdinalIgnoreCase) >= 0;
            bool lastWasHour = false;
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                int run = RunLength(format, i);
                switch (char.ToLowerInvariant(c))
                {
                    case '[':
                        // colors and locale tags: [Red], [$-409]
                        int end = format.IndexOf(']', i);
                        i = end < 0 ? format.Length : end;
                        continue;
                    case '_':
                    case '*':
                        // padding to the width of / filling with the next character
                        i++;
                        continue;
                    case '"':
                        int close = format.IndexOf('"', i + 1);
                        if (close < 0) { close = format.Length - 1; }
                        sb.Append('\'').Append(format, i + 1, close - i - 1).Append('\'');
                        i = close;
                        continue;
                    case '\\':
                        if (i + 1 < format.Length) { sb.Append('\\').Append(format[i + 1]); }
                        i++;
                        continue;
                    case 'a':
                        if (string.Compare(format, i, "AM/PM", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) { sb.Append("tt"); i += 4; continue; }
                        if (string.Compare(format, i, "A/P", 0, 3, StringComparison.OrdinalIgnoreCase) == 0) { sb.Append('t'); i += 2; continue; }
                        break;
                    case 'y':
                    case 'd':
                        sb.Append(char.ToLowerInvariant(c), run);
                        lastWasHour = false;
                        i += run - 1;
                        continue;
                    case 'h':
                        sb.Append(ampm ? 'h' : 'H', run);
                        lastWasHour = true;
                        i += run - 1;
                        continue;
                    case 's':
                        sb.Append('s', run);
                        lastWasHour = false;
                        i += run - 1;
                        continue;
                    case 'm':
                        // minutes right after hours or right before seconds, months otherwise
                        bool minutes = run <= 2 && (lastWasHour || NextDatePartIsSeconds(format, i + run));
                        sb.Append(minutes ? 'm' : 'M', run);
                        lastWasHour = false;
                        i += run - 1;
                        continue;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        static string DateDotNetToXL(string format)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                char c = format[i];
                int run = RunLength(format, i);
                switch (c)
                {
                    case '\'':
                    case '"':
                        int close = format.IndexOf(c, i + 1);
                        if (close < 0) { close = format.Length - 1; }
                        sb.Append('"').Append(format, i + 1, close - i - 1).Append('"');
                        i = close;
                        continue;
                    case 'M':
                    case 'm':
                        sb.Append('m', run);
                        break;
                    case 'H':
                    case 'h':
                        sb.Append('h', run);
                        break;
                    case 't':
                        sb.Append(run == 1 ? "A/P" : "AM/PM");
                        break;
                    case 'f':
                    case 'F':
                        sb.Append('0', run);
                        break;
                    default:
                        sb.Append(c, run);
                        break;
                }
                i += run - 1;
            }
            return sb.ToString();
        }

        static string Decimals(int digits)
        {
            return digits > 0 ? "." + new string('0', digits) : string.Empty;
        }

        static int RunLength(string s, int start)
        {
            int end = start;
            while (end < s.Length && char.ToLowerInvariant(s[end]) == char.ToLowerInvariant(s[start]))
            {
                end++;
            }
            return end - start;
        }

        static bool NextDatePartIsSeconds(string format, int from)
        {
            for (int i = from; i < format.Length; i++)
            {
                char c = char.ToLowerInvariant(format[i]);
                if (c == 's') { return true; }
                if (c == 'y' || c == 'd' || c == 'h' || c == 'm') { return false; }
            }
            return false;
        }
    }
}
