/*
 * Defines named dash patterns for profile lines: a plain data holder plus two shared static
 * instances, both marked Benutzerdefiniert, whose Segments list holds the pattern values.
 */
using System.Collections.Generic;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Laengsschnitt.config
{
    internal class EvdaniaLaengsschnittLineType
    {
        public string Name;
        public EEvdaniaLaengsschnittLinientyp LaengsschnittLinientyp;
        // z.B [1,2] oder [1,1]
        public List<double> Segments;
    }

    // Hier fangen die Linientypen an
    internal static class EvdaniaLaengsschnittLineTypes
    {
        /// <summary>
        /// These static fields are not readonly and share mutable instances, so a change to
        /// Segments is seen by every user of them.
        /// </summary>
        public static EvdaniaLaengsschnittLineType Punktiert = new EvdaniaLaengsschnittLineType()
        {
            Name = "ITWHLAEDOTTED",
            LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Benutzerdefiniert,
            Segments = new List<double>() { 0, 1 }
        };

        public static EvdaniaLaengsschnittLineType Strichlinie = new EvdaniaLaengsschnittLineType()
        {
            Name = "ITWHLAEULFDASHED",
            LaengsschnittLinientyp = EEvdaniaLaengsschnittLinientyp.Benutzerdefiniert,
            Segments = new List<double>() { 1, 1 }
        };
    }
}
