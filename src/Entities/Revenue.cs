using System;
using System.Collections.Generic;

namespace Now.Entities
{
    /// <summary>
    /// One order of the order data.
    /// </summary>
    public class Order
    {
        public DateTime Time { get; set; }

        public string Country { get; set; }

        public string Site { get; set; }

        public string Sale { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// A period's revenue (PerDay) and its average per hour and per minute.
    /// </summary>
    public class RevenueNow : ValueEntity
    {
        public decimal PerDay { get; set; }

        public decimal PerHour { get; set; }

        public decimal PerMinute { get; set; }
    }

    public class RevenueSummary
    {
        public RevenueNow Now { get; set; }

        public IEnumerable<CountrySummary> Countries { get; set; }

        public IEnumerable<SaleSummary> Sales { get; set; }
    }

    public class CountrySummary : ValueEntity
    {
        public string Country { get; set; }

        public int Orders { get; set; }

        public decimal Amount { get; set; }
    }

    public class SaleSummary : ValueEntity
    {
        public string Sale { get; set; }

        public int Orders { get; set; }

        public decimal Amount { get; set; }
    }

    public class SiteSummary : ValueEntity
    {
        public string Site { get; set; }

        public int Orders { get; set; }

        public decimal Amount { get; set; }
    }

    public class WeekRevenue
    {
        public DateTime WeekStart { get; set; }

        public int Week { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// The speedometer's scale for one hour of the day: the lowest, average and highest revenue
    /// per minute that earlier days had in that hour.
    /// </summary>
    public class SpeedoSectors
    {
        public decimal Min { get; set; }

        public decimal Average { get; set; }

        public decimal Max { get; set; }
    }
}
