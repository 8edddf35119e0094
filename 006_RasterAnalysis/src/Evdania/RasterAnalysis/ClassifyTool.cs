/*
 * Maps each cell of an input raster to an int class code using a ClassifyDefinition, writing into
 * a new RasterMatrix one row per parallel task. Cells equal to the input no-data value, or below
 * the minimum bound, get the output no-data code. Any other value gets the target of the first
 * upper bound that is not smaller than it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evdania.RasterAnalysis
{
    public class ClassifyTool
    {
        public IRasterValueProvider<int> Classify<TInput>(
            IRasterValueProvider<TInput> inputRaster, 
            ClassifyDefinition<TInput> definition)
            where TInput : struct, IComparable<TInput>
        {
            var result = new RasterMatrix<int>(inputRaster.Width, inputRaster.Height);

            var min = definition.MinimumBound;
            var inputNoData = definition.InputNoDataValue;
            var noData = definition.NoDataValue;
            var bounds = definition.UpperBounds;
            var targets = definition.TargetValues;

            int maxIndex = bounds.Length;
            
            var comparer = Comparer<TInput>.Default;
            var equalityComparer = EqualityComparer<TInput>.Default;

            int rows = inputRaster.Height;
            int cols = inputRaster.Width;
  
            Parallel.For(0, rows, y =>
            {	
                for (int x = 0; x < cols; x++)
                {
                    TInput val = inputRaster[x, y]; 

                    if (equalityComparer.Equals(val, inputNoData))
                    {
                        result[x, y] = noData;
                        continue;
                    }

                    if (comparer.Compare(val, min) < 0)
                    {
                        result[x, y] = noData;
                        continue;
                    }

                    // An exact match returns that bound's index, so a value equal to a bound falls
                    // in that bound's class. Otherwise the complement gives the insertion point.
                    // Example: with bounds {10, 20}, the value 15 returns ~1, which gives index 1
                    // and target[1].
                    int index = Array.BinarySearch(bounds, val);

                    if (index < 0)
                    {
                        index = ~index;
                    }

                    // A value above the largest bound gets index == bounds.Length and becomes
                    // no-data.
                    result[x, y] = index < maxIndex ? targets[index] : noData;
                }
            });

            return result;
        }
    }
}
