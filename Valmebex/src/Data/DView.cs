/*
 * Maps relative view ranges to fixed time spans and holds a saved view's settings. It also has an
 * in-place pass that rescales the pressure readings of its logging functions, but only when the
 * process was started with a particular switch.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    public static class DynamicRangeEnumExtensions
    {
        /// <summary>
        /// Months are taken as a flat 30 days, so LastMonth gives 30 days whatever the calendar
        /// month.
        /// </summary>
        public static TimeSpan ToTimespan(this DynamicRangeEnum rangeEnum)
        {
            switch (rangeEnum)
            {
                case DynamicRangeEnum.LastHour:
                    return new TimeSpan(hours: 1, minutes: 0, seconds: 0);

                case DynamicRangeEnum.Last24Hours:
                    return new TimeSpan(hours: 24, minutes: 0, seconds: 0);

                case DynamicRangeEnum.Last3Days:
                    return new TimeSpan(days: 3, hours: 0, minutes: 0, seconds: 0);

                case DynamicRangeEnum.LastWeek:
                    return new TimeSpan(days: 7, hours: 0, minutes: 0, seconds: 0);

                case DynamicRangeEnum.Last2Weeks:
                    return new TimeSpan(days: 14, hours: 0, minutes: 0, seconds: 0);

                case DynamicRangeEnum.LastMonth:
                    return new TimeSpan(days: 30, hours: 0, minutes: 0, seconds: 0);

                // Fixed has no relative length, so it and any value without its own case throw
                // InvalidOperationException naming the value.
                case DynamicRangeEnum.Fixed:
                default:
                    throw new InvalidOperationException("Cannot calculate timespan for this dynamic range. " +
                        rangeEnum.ToString());
            }
        }
    }

    public class DView
    {
        public long ID { get; set; }
        public string Title { get; set; }
        public DateTime Timestamp { get; set; }
        public DateTime DataStart { get; set; }
        public DateTime DataEnd { get; set; }
        public DynamicRangeEnum ViewType { get; set; }
        public bool ResolveDateRange { get; set; }
        public DateRange CustomDateRange { get; set; }
        public List<LoggingFunction> IncludedLoggingFunctions { get; set; }

        public DView()
        {
            // New views start with date-range resolution switched on; callers have to clear it
            // themselves.
            ResolveDateRange = true;
        }

        /// <summary>
        /// Rewrites each non-null pressure reading in place to kilograms per square centimetre.
        /// This runs only when the lower-cased command line contains "-all" or the environment
        /// variable taiwan equals "-all". Otherwise, or when IncludedLoggingFunctions is null,
        /// nothing changes.
        /// </summary>
        public void ConvertLoggingFunctions()
        {
            if (Environment.CommandLine.ToLowerInvariant().Contains("-all") ||
                Environment.GetEnvironmentVariable("taiwan") == "-all")
            {
                if (IncludedLoggingFunctions != null)
                {
                    foreach (LoggingFunction function in IncludedLoggingFunctions)
                    {
                        switch (function.DataTypeIndex)
                        {
                            case DataTypeEnum.Pressure:

                                for (int i = 0; i < function.DataList.Count; i++)
                                {
                                    double? curReading = function.DataList[i].Value;

                                    // Null readings are left null rather than passed to the
                                    // conversion.
                                    if (curReading != null)
                                    {
                                        double doubleCurReading = (double)curReading;
                                        function.DataList[i].Value = Unit.ConvertUnits(doubleCurReading, function.UnitsIndex, UnitsEnum.KilogramsPerCentimetreSquared);
                                    }
                                }
                                break;

                            // Readings of any other data type are not touched.
                            default:

                                break;
                        }
                    }
                }

            }
            
        }
    }
}
