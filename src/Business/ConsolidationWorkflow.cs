/*
 * Answers the consolidation figures by reading every dispatch from DataRepository and then
 * filtering, summing or grouping them in memory on each call. GetDispatches narrows the list to
 * one period from Period.GetPeriod. The period stats, today's total and the per-location list all
 * build on it, while the per-date counts span every dispatch read. One shared instance serves all
 * callers and keeps nothing between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraririxKernel.Date;
using DraririxKernel.Extensions;
using Now.Entities;
using Now.Repositories;

namespace Now.Business
{
    /// <summary>
    /// Dispatched orders and their delivery costs, from the dispatch data.
    /// </summary>
    public class ConsolidationWorkflow
    {
        /// <summary>
        /// Lazy builds the one instance on first use, and its default mode lets only one thread run
        /// the factory.
        /// </summary>
        private static readonly Lazy<ConsolidationWorkflow> _instance = new Lazy<ConsolidationWorkflow>(() => new ConsolidationWorkflow());

        public static ConsolidationWorkflow Instance { get { return _instance.Value; } }

        private static List<Dispatch> GetDispatches(PeriodTypes periodType)
        {
            var period = Period.GetPeriod(periodType, false);
            // Each call reads the repository afresh, so the four periods below read it four times.
            return DataRepository.GetDispatches().Where(d => period.Contains(d.Time)).ToList();
        }

        /// <summary>
        /// Today's, yesterday's, this month's and last month's dispatched orders and delivery costs.
        /// </summary>
        public IEnumerable<DispatchedOrdersForPeriod> GetDispatchedOrdersStats()
        {
            // The fixed array sets both which periods appear and their order in the answer. With
            // today's dispatches of 10 and 5 orders costing 100 and 40, the Today row holds 15
            // orders and 140.
            return new[] { PeriodTypes.Today, PeriodTypes.Yesterday, PeriodTypes.ThisMonth, PeriodTypes.LastMonth }
                .Select(t => new { Type = t, Dispatches = GetDispatches(t) })
                .Select(p => new DispatchedOrdersForPeriod
                {
                    Period = p.Type.GetDisplayName(),
                    Orders = p.Dispatches.Sum(d => d.Orders),
                    DeliveryCost = p.Dispatches.Sum(d => d.DeliveryCost)
                }).ToList();
        }

        public TotalDeliveryCosts GetTotalDeliveryCosts()
        {
            var dispatches = GetDispatches(PeriodTypes.Today);
            // These are the same sums as the Today row of GetDispatchedOrdersStats, without the
            // period name.
            return new TotalDeliveryCosts { Orders = dispatches.Sum(d => d.Orders), DeliveryCost = dispatches.Sum(d => d.DeliveryCost) };
        }

        /// <summary>
        /// Today's dispatched orders and delivery costs by location.
        /// </summary>
        public IEnumerable<ConsolidationLocationSummary> GetDeliveryCostCountriesStatistics()
        {
            // The largest delivery cost comes first: SE with 100 comes before NO with 40.
            return GetDispatches(PeriodTypes.Today).GroupBy(d => d.Location)
                .Select(g => new ConsolidationLocationSummary { Location = g.Key, Orders = g.Sum(d => d.Orders), DeliveryCost = g.Sum(d => d.DeliveryCost) })
                .OrderByDescending(s => s.DeliveryCost).ToList();
        }

        /// <summary>
        /// Dispatched orders counted per "day" or per "week"; another interval is an ArgumentException.
        /// </summary>
        public IEnumerable<DispatchedOrdersForDate> GetDispatchedOrdersByDate(string interval)
        {
            // Unlike the other methods, this spans all dispatches. Groups are ascending by
            // interval start, so the day counts for dispatches eight days ago, yesterday and today
            // read 3, 7, 15.
            return DataRepository.GetDispatches().GroupBy(d => PeriodsHelper.GetIntervalStart(d.Time, interval))
                .OrderBy(g => g.Key)
                .Select(g => new DispatchedOrdersForDate { Date = g.Key, Orders = g.Sum(d => d.Orders) }).ToList();
        }
    }
}
