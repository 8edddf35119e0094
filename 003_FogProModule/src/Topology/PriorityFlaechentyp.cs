/*
 * Fixed ordering of four area types, Palette first and Streifen last; each access builds a new
 * list, so callers may modify their copy.
 */
using System.Collections.Generic;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Topology;

internal static class PriorityFlaechentyp
{
    public static List<EFlaechentyp> PriorityList => new()
    {
        EFlaechentyp.Palette,
        EFlaechentyp.Versickerungsflaeche,
        EFlaechentyp.Abflussflaeche,
        EFlaechentyp.Streifen
    };
}
