using System.Collections.Generic;
using System.Linq;

namespace Evdania.Extran.Data.ExtranIoConcepts
{
    /// <summary>Filter expressions for tables and grids.</summary>
    public static class HelperClass
    {
        /// <summary>
        /// "column IN ('a', 'b')" for the values; quotes inside a value are doubled.
        /// </summary>
        public static string GetGridFilterAusdruck(List<string> werte, string spalte)
        {
            string liste = string.Join(", ", werte.Select(w => "'" + (w ?? string.Empty).Replace("'", "''") + "'"));
            return $"{spalte} IN ({liste})";
        }
    }
}
