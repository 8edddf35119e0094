// Stands in for the layer time settings of the ArcGIS Pro SDK (ArcGIS.Desktop.Mapping.TimeParameters, TimeRange, TimeIntervalType), kept as given.
using System;

namespace ArcGIS.Desktop.Mapping
{
    /// <summary>
    /// Plain holders for layer time settings; only TimeRange checks its input, and it rejects an
    /// end before its start.
    /// </summary>
    public enum TimeIntervalType
    {
        None,
        DateAndTime,
        Relative,
    }

    public class TimeRange
    {
        public TimeRange(DateTime start, DateTime end)
        {
            if (end < start)
            {
                throw new ArgumentException("The end of a time range lies before its start.");
            }
            Start = start;
            End = end;
        }

        public DateTime Start { get; }

        public DateTime End { get; }
    }

    public class TimeParameters
    {
        public TimeIntervalType TimeIntervalType { get; set; }

        public TimeSpan? TimeOffset { get; set; }

        public TimeSpan? StepInterval { get; set; }

        public string StartTimeFieldName { get; set; }

        public string EndTimeFieldName { get; set; }

        public TimeRange TimeRange { get; set; }
    }
}
