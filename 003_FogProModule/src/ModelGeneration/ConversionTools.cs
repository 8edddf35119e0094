/*
 * Static helpers that turn text into nullable values and format numbers as fixed-decimal text.
 */
using System.Globalization;

namespace FogProModule.ModelGeneration
{
    internal static class ConversionTools
    {
        /// <summary>
        /// Returns null for null or empty text and for any text Convert.ChangeType rejects, e.g.
        /// "abc" as int. Otherwise it returns the converted value, parsed with the current culture.
        /// </summary>
        public static T? ConvertStringToNullable<T>(string valueAsString) where T : struct
        {
            T value;
            if (string.IsNullOrEmpty(valueAsString))
            {
                return null;
            }
            try
            {
                value = (T)System.Convert.ChangeType(valueAsString, typeof(T));
            }
            catch
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Fixed n decimals (three unless given) with an invariant dot, e.g. (3.14159, 2) gives
        /// "3.14" and n = 0 gives "3".
        /// </summary>
        public static string FormatDouble(double d, uint n = 3)
        {
            string format = "0";
            if (n > 0) { format += "."; }
            for (int i = 0; i < n; i++) { format += "0"; }
            return d.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
