// Stand-in for the period types of the maker's library DraririxKernel, which cannot be had.
using System;
using System.ComponentModel.DataAnnotations;

namespace DraririxKernel.Date
{
    public enum PeriodTypes
    {
        [Display(Name = "Today")]
        Today,
        [Display(Name = "Yesterday")]
        Yesterday,
        [Display(Name = "This Month")]
        ThisMonth,
        [Display(Name = "Last Month")]
        LastMonth,
        [Display(Name = "This Time Last Month")]
        TTLM,
        [Display(Name = "This Time Last Year")]
        TTLY
    }

    /// <summary>
    /// A span of time from Start up to End. The current periods (today, this month) end now, and
    /// TTLM and TTLY are the same day a month or a year ago, up to the same time of day.
    /// </summary>
    public class Period
    {
        public Period(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public TimeSpan Length { get { return End - Start; } }

        public static Period Today { get { return GetPeriod(PeriodTypes.Today, false); } }

        public static Period TTLM { get { return GetPeriod(PeriodTypes.TTLM, false); } }

        public static Period TTLY { get { return GetPeriod(PeriodTypes.TTLY, false); } }

        public bool Contains(DateTime time)
        {
            return time >= Start && time < End;
        }

        /// <summary>
        /// The period in UTC, or in the server's local time.
        /// </summary>
        public static Period GetPeriod(PeriodTypes type, bool utc)
        {
            return GetPeriod(type, utc ? DateTime.UtcNow : DateTime.Now);
        }

        /// <summary>
        /// The period in the given time zone's clock.
        /// </summary>
        public static Period GetPeriod(PeriodTypes type, TimeZoneInfo timeZone)
        {
            return GetPeriod(type, TimeZoneInfo.ConvertTime(DateTime.UtcNow, timeZone));
        }

        public static Period GetPeriod(PeriodTypes type, DateTime now)
        {
            var today = now.Date;
            var month = today.AddDays(1 - today.Day);
            switch (type)
            {
                case PeriodTypes.Today:
                    return new Period(today, now);
                case PeriodTypes.Yesterday:
                    return new Period(today.AddDays(-1), today);
                case PeriodTypes.ThisMonth:
                    return new Period(month, now);
                case PeriodTypes.LastMonth:
                    return new Period(month.AddMonths(-1), month);
                case PeriodTypes.TTLM:
                    return new Period(today.AddMonths(-1), now.AddMonths(-1));
                case PeriodTypes.TTLY:
                    return new Period(today.AddYears(-1), now.AddYears(-1));
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }
    }
}
