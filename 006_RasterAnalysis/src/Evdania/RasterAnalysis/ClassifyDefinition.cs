/*
 * Holds one reclassification rule: a lower bound, the input no-data value, the output no-data
 * code, and upper class bounds paired with target codes. The constructor sorts the mapping by key,
 * so UpperBounds is ascending and lines up index for index with TargetValues, which is what the
 * binary search in ClassifyTool needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evdania.RasterAnalysis
{
    /// <summary>
    /// Defines the mapping rules for reclassification.
    /// </summary>
    public class ClassifyDefinition<TInput> where TInput : struct, IComparable<TInput>
    {
        public TInput MinimumBound { get; }
        public TInput InputNoDataValue { get; }
        public int NoDataValue { get; }

        internal TInput[] UpperBounds { get; }
        internal int[] TargetValues { get; }

        public ClassifyDefinition(
            TInput minimumBound, 
            TInput inputNoDataValue, 
            Dictionary<TInput, int> mapping, 
            int noDataValue = -1)
        {
            if (mapping == null || mapping.Count == 0)
                throw new ArgumentException("Das Mapping darf nicht leer sein.", nameof(mapping));

            MinimumBound = minimumBound;
            InputNoDataValue = inputNoDataValue;
            NoDataValue = noDataValue;

            // Dictionary order is unspecified, so sorting is required. Keys are unique, so the
            // sorted bounds contain no duplicates.
            var orderedMapping = mapping.OrderBy(kvp => kvp.Key).ToList();

            UpperBounds = orderedMapping.Select(kvp => kvp.Key).ToArray();
            TargetValues = orderedMapping.Select(kvp => kvp.Value).ToArray();
        }
    }
}
