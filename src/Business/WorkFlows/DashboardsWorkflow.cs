using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel.Date;
using Now.Entities;

namespace Now.Business.WorkFlows
{
    /// <summary>
    /// The figures of the Now dashboards, from the order data.
    /// </summary>
    public class DashboardsWorkflow
    {
        private static readonly Lazy<DashboardsWorkflow> _instance = new Lazy<DashboardsWorkflow>(() => new DashboardsWorkflow());

        private readonly ConcurrentDictionary<PeriodTypes, IEnumerable<SiteSummary>> _sitesSummaries =
            new ConcurrentDictionary<PeriodTypes, IEnumerable<SiteSummary>>();

        public static DashboardsWorkflow Instance { get { return _instance.Value; } }

        /// <summary>
        /// Today's revenue, by country and by sale.
        /// </summary>
        public RevenueSummary GetNowModel()
        {
            return RevenueWorkflow.Instance.GetHistorical(Period.Today);
        }

        public RevenueNow GetNowMomentRevenue(PeriodTypes periodType)
        {
            return RevenueWorkflow.Instance.GetRevenueNow(Period.GetPeriod(periodType, false), true);
        }

        /// <summary>
        /// The revenue by site, computed again when refresh is asked for or none is cached yet.
        /// </summary>
        public IEnumerable<SiteSummary> GetCachedNowSitesSummaries(PeriodTypes periodType, bool refresh)
        {
            if (refresh)
                return _sitesSummaries[periodType] = GetSitesSummaries(Period.GetPeriod(periodType, false));
            return _sitesSummaries.GetOrAdd(periodType, t => GetSitesSummaries(Period.GetPeriod(t, false)));
        }

        public IEnumerable<SaleSummary> GetNowSalesSummaries(PeriodTypes periodType)
        {
            return RevenueWorkflow.Instance.GetSalesStatistics(Period.GetPeriod(periodType, false));
        }

        /// <summary>
        /// Yesterday's revenue by site, to set beside today's.
        /// </summary>
        public IEnumerable<SiteSummary> GetNowHistorySitesSummaries()
        {
            return GetSitesSummaries(Period.GetPeriod(PeriodTypes.Yesterday, false));
        }

        public Dictionary<int, SpeedoSectors> GetSectors()
        {
            return RevenueWorkflow.Instance.GetSectors();
        }

        private static IEnumerable<SiteSummary> GetSitesSummaries(Period period)
        {
            return RevenueWorkflow.GetOrders(period).GroupBy(o => o.Site)
                .Select(g => new SiteSummary { Site = g.Key, Orders = g.Count(), Amount = g.Sum(o => o.Amount) })
                .OrderByDescending(s => s.Amount).ToList();
        }
    }
}
