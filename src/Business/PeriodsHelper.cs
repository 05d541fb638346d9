using System;
using System.Linq;
using DraririxKernel.Date;
using DraririxKernel.Extensions;

namespace Now.Business
{
    public static class PeriodsHelper
    {
        /// <summary>
        /// The period type that a range name of the links (today, yesterday, thisMonth, lastMonth,
        /// in any letter case) stands for; today where none is given.
        /// </summary>
        public static PeriodTypes GetPeriodTypeByRangeName(string rangeName)
        {
            if (rangeName.IsNullOrTrimEmpty())
                return PeriodTypes.Today;
            var name = Enum.GetNames(typeof(PeriodTypes)).FirstOrDefault(n => n.IsIgnoreCaseEqual(rangeName));
            if (name == null)
                throw new ArgumentException("Unknown range name: " + rangeName, "rangeName");
            return (PeriodTypes)Enum.Parse(typeof(PeriodTypes), name);
        }

        /// <summary>
        /// The start of the hour, day or week (from Monday) that holds the time.
        /// </summary>
        public static DateTime GetIntervalStart(DateTime time, string interval)
        {
            switch ((interval ?? "").ToLowerInvariant())
            {
                case "hour":
                    return time.Date.AddHours(time.Hour);
                case "day":
                    return time.Date;
                case "week":
                    return time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7));
                default:
                    throw new ArgumentException("Unknown interval: " + interval, "interval");
            }
        }
    }
}
