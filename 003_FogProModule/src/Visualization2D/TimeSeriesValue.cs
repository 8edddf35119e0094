/*
 * An immutable pair of a point in time and a value, one sample of a result time series.
 */
using System;

namespace FogProModule.Visualization2D
{
    public class TimeSeriesValue
    {
        public TimeSeriesValue(DateTime time, double value)
        {
            Time = time;
            Value = value;
        }

        public DateTime Time { get; }
        public double Value { get; }
    }
}
