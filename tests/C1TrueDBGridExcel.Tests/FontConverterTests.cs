/*
 * Tests XLFontConverter in both directions between the Excel XLFont and the System.Drawing Font.
 * Converting to Font turns the double underline into the plain Underline flag. Converting to
 * XLFont takes the colour from the second argument.
 */
using System.Drawing;
using C1.Excel;
using C1.Win.Util;
using Xunit;

namespace C1TrueDBGridExcel.Tests
{
    public class FontConverterTests
    {
        [Fact]
        public void ConvertXLFontToFont_CarriesSizeAndStylesAndMakesEveryUnderlineSingle()
        {
            XLFont xlFont = new XLFont("DejaVu Sans", 12f, true, true, true, XLFontScript.Normal, XLUnderlineStyle.Double, Color.Red, 1);

            using (Font font = XLFontConverter.ConvertXLFontToFont(xlFont))
            {
                Assert.Equal(12f, font.SizeInPoints);
                Assert.Equal(FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout | FontStyle.Underline, font.Style);
            }
        }

        [Fact]
        public void ConvertFontToXLFont_TakesNameSizeStylesAndTheGivenColor()
        {
            using (Font font = new Font("DejaVu Sans", 9f, FontStyle.Bold | FontStyle.Underline))
            {
                XLFont xlFont = XLFontConverter.ConvertFontToXLFont(font, Color.Green);

                // The expected name is font.Name, not the requested family, since the system may
                // substitute another font when DejaVu Sans is not installed.
                Assert.Equal(font.Name, xlFont.FontName);
                Assert.Equal(9f, xlFont.FontSize);
                Assert.True(xlFont.Bold);
                Assert.False(xlFont.Italic);
                Assert.Equal(XLUnderlineStyle.Single, xlFont.Underline);
                Assert.Equal(Color.Green, xlFont.ForeColor);
            }
        }
    }
}
