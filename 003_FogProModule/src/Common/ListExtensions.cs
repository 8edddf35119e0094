/*
 * Returns every unordered pair of list positions in index order: [a, b, c] gives (a,b), (a,c),
 * (b,c). Lists with fewer than two items give an empty list.
 */
using System;
using System.Collections.Generic;

namespace FogProModule.Common;

internal static class ListExtensions
{
    public static List<Tuple<T, T>> GetAllPairs<T>(this List<T> items)
    {
        List<Tuple<T, T>> pairs = [];

        for (var i = 0; i < items.Count - 1; i++)
        {
            for (var j = i + 1; j < items.Count; j++)
            {
                var pair = Tuple.Create(items[i], items[j]);
                pairs.Add(pair);
            }
        }

        return pairs;
    }
}
