/*
 * Converts fonts both ways between System.Drawing fonts and C1.Excel XLFont objects. On reading,
 * the bold, italic, strikeout and underline flags are combined into one FontStyle and the size is
 * taken in points. On writing, the name, size, flags and GDI character set are copied with a
 * separately passed colour and a normal script.
 */
using System;
using System.Drawing;
using C1.Excel;

namespace C1.Win.Util
{
    internal static class XLFontConverter
    {
        public static Font ConvertXLFontToFont(XLFont xlFont)
        {
            FontStyle style = FontStyle.Regular;
            if (xlFont.Bold)
            {
                style |= FontStyle.Bold;
            }
            if (xlFont.Italic)
            {
                style |= FontStyle.Italic;
            }
            if (xlFont.Strikeout)
            {
                style |= FontStyle.Strikeout;
            }
            // Any underline style other than None becomes a plain underline.
            if (xlFont.Underline != XLUnderlineStyle.None)
            {
                style |= FontStyle.Underline;
            }
            if (xlFont.Bold)
            {
                style |= FontStyle.Bold;
            }
            return new Font(xlFont.FontName, xlFont.FontSize, style, GraphicsUnit.Point);
        }

        public static XLFont ConvertFontToXLFont(Font font, Color foreColor)
        {
            // Underline is always written as Single, so a double underline that is read and
            // written again comes back single.
            return new XLFont(font.Name, font.Size, font.Bold, font.Italic, font.Strikeout, XLFontScript.Normal, font.Underline ? XLUnderlineStyle.Single : XLUnderlineStyle.None, foreColor, font.GdiCharSet);
        }
    }
}
