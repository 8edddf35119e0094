// Stand-in for C1.Win.TrueDBGrid.Util.NumberFormat: the grid's named number formats.
namespace C1.Win.TrueDBGrid.Util
{
    public static class NumberFormat
    {
        /// <summary>Maps a named grid format to a .NET format string; anything else (a .NET format,
        /// "Edit Mask", "FormatText Event") is returned unchanged.</summary>
        public static string MapFormat(string format)
        {
            switch (format)
            {
                case "General Number": return "G";
                case "Standard": return "N2";
                case "Currency": return "C";
                case "Percent": return "P";
                case "Fixed": return "F2";
                case "Scientific": return "E";
                case "Short Date": return "d";
                case "Medium Date": return "dd-MMM-yy";
                case "Long Date": return "D";
                case "Short Time": return "HH:mm";
                case "Medium Time": return "hh:mm tt";
                case "Long Time": return "T";
                case "General Date": return "G";
                default: return format;
            }
        }
    }
}
