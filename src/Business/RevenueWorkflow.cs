using System;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel.Date;
using DraririxKernel.Globalization;
using Now.Entities;
using Now.Repositories;

namespace Now.Business
{
    /// <summary>
    /// Revenue figures computed from the order data.
    /// </summary>
    public class RevenueWorkflow
    {
        private static readonly Lazy<RevenueWorkflow> _instance = new Lazy<RevenueWorkflow>(() => new RevenueWorkflow());

        public static RevenueWorkflow Instance { get { return _instance.Value; } }

        internal static List<Order> GetOrders(Period period)
        {
            return DataRepository.GetOrders().Where(o => period.Contains(o.Time)).ToList();
        }

        /// <summary>
        /// The period's revenue; with rates, also its average per hour and per minute of the period.
        /// </summary>
        public RevenueNow GetRevenueNow(Period period, bool withRates)
        {
            var total = GetOrders(period).Sum(o => o.Amount);
            var minutes = (decimal)Math.Max(period.Length.TotalMinutes, 1);
            return withRates
                ? new RevenueNow { PerDay = total, PerHour = total * 60 / minutes, PerMinute = total / minutes }
                : new RevenueNow { PerDay = total };
        }

        public IEnumerable<CountrySummary> GetCountriesStatistics(Period period)
        {
            return GetOrders(period).GroupBy(o => o.Country)
                .Select(g => new CountrySummary { Country = g.Key, Orders = g.Count(), Amount = g.Sum(o => o.Amount) })
                .OrderByDescending(s => s.Amount).ToList();
        }

        public IEnumerable<SaleSummary> GetSalesStatistics(Period period)
        {
            return GetOrders(period).GroupBy(o => o.Sale)
                .Select(g => new SaleSummary { Sale = g.Key, Orders = g.Count(), Amount = g.Sum(o => o.Amount) })
                .OrderByDescending(s => s.Amount).ToList();
        }

        public RevenueSummary GetHistorical(Period period)
        {
            return new RevenueSummary
            {
                Now = GetRevenueNow(period, true),
                Countries = GetCountriesStatistics(period),
                Sales = GetSalesStatistics(period)
            };
        }

        /// <summary>
        /// Today's, this month's and last month's revenue: the three periods that the Invoices
        /// page links to.
        /// </summary>
        public Dictionary<PeriodTypes, RevenueNow> GetRevenues()
        {
            return new[] { PeriodTypes.Today, PeriodTypes.ThisMonth, PeriodTypes.LastMonth }
                .ToDictionary(t => t, t => GetRevenueNow(Period.GetPeriod(t, false), true));
        }

        /// <summary>
        /// Revenue by week (from Monday), for one country or, with none, all.
        /// </summary>
        public IEnumerable<WeekRevenue> GetRevenueSeries(string countryID)
        {
            return DataRepository.GetOrders()
                .Where(o => string.IsNullOrEmpty(countryID) || string.Equals(o.Country, countryID, StringComparison.OrdinalIgnoreCase))
                .GroupBy(o => PeriodsHelper.GetIntervalStart(o.Time, "week"))
                .OrderBy(g => g.Key)
                .Select(g => new WeekRevenue { WeekStart = g.Key, Week = g.Key.GetWeekOfYear(), Amount = g.Sum(o => o.Amount) })
                .ToList();
        }

        /// <summary>
        /// For each hour of the day, the lowest, average and highest revenue per minute that the
        /// days before today had in that hour.
        /// </summary>
        public Dictionary<int, SpeedoSectors> GetSectors()
        {
            return DataRepository.GetOrders().Where(o => o.Time < DateTime.Today)
                .GroupBy(o => o.Time.Date.AddHours(o.Time.Hour), o => o.Amount / 60)
                .GroupBy(hour => hour.Key.Hour, hour => hour.Sum())
                .ToDictionary(g => g.Key, g => new SpeedoSectors { Min = g.Min(), Average = g.Average(), Max = g.Max() });
        }
    }
}
