/*
 * Groups a set of area ids by their area type. It reads the "Flaeche" feature class once, filtered
 * to the given ids, and buckets each matching row's id under its type. Ids with no matching row do
 * not appear in any bucket.
 */
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using FogProModule.Common;
using Evdania.Extran.Data.DataObjects;

namespace FogProModule.Topology;

internal static class FlaechenTypHelper
{
    public static Dictionary<EFlaechentyp, HashSet<int>> GetIdsByFlaechenTyp(HashSet<int> ids, Geodatabase geodatabase)
    {
        var idsByFlaechenTyp = new Dictionary<EFlaechentyp, HashSet<int>>();
        // With no ids, an empty dictionary is returned and neither the table nor an empty id list
        // is ever queried.
        if (!ids.Any())
        {
            return idsByFlaechenTyp;
        }

        using var flaechenTable = geodatabase.OpenDataset<FeatureClass>("Flaeche");
        var query = new QueryFilter { WhereClause = QueryHelper.CreateIdInListQuery(ids) };
        using var cursor = flaechenTable.Search(query, true);
        while (cursor.MoveNext())
        {
            int id = System.Convert.ToInt32(cursor.Current["Id"]);
            // The stored integer is cast straight to the enum, so a value with no named member
            // still becomes its own key.
            var flaechenTyp = (EFlaechentyp) System.Convert.ToInt32(cursor.Current["Flaechentyp"]);
            if (!idsByFlaechenTyp.ContainsKey(flaechenTyp))
            {
                idsByFlaechenTyp[flaechenTyp] = new HashSet<int>();
            }

            idsByFlaechenTyp[flaechenTyp].Add(id);
        }

        return idsByFlaechenTyp;
    }
}
