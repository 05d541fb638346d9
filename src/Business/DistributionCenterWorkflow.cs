/*
 * Answers distribution-centre figures from the warehouse operations in DataRepository, told apart
 * by the Operation strings "Picked", "Dispatched" and "Received". The current-period summaries go
 * through GetOperations, which narrows to a period and optionally a location. The interval
 * statistics go through GetStatistics, which spans all operations of one kind. The four statistics
 * methods only pick the kind: picking time reuses the "Picked" rows, and the caller reads
 * PickingTime instead of Units. Nothing is kept between calls.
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
    /// Distribution-centre figures from the warehouse operation data.
    /// </summary>
    public class DistributionCenterWorkflow
    {
        private static readonly Lazy<DistributionCenterWorkflow> _instance = new Lazy<DistributionCenterWorkflow>(() => new DistributionCenterWorkflow());

        public static DistributionCenterWorkflow Instance { get { return _instance.Value; } }

        /// <summary>
        /// The period's operations at the location (the tickers call it a product flag), or at all
        /// locations where it is null.
        /// </summary>
        private static List<WarehouseOperation> GetOperations(PeriodTypes periodType, string location)
        {
            var period = Period.GetPeriod(periodType, false);
            return DataRepository.GetWarehouseOperations()
                .Where(o => period.Contains(o.Time) && (location == null || o.Location.IsIgnoreCaseEqual(location))).ToList();
        }

        public DistributionCenterSummary GetDistributionCenterData(PeriodTypes periodType, string location)
        {
            var operations = GetOperations(periodType, location);
            // Operation kinds compare exactly, so a value in the data with different casing falls
            // out of every figure.
            var picked = operations.Where(o => o.Operation == "Picked").ToList();
            return new DistributionCenterSummary
            {
                DispatchedUnits = operations.Where(o => o.Operation == "Dispatched").Sum(o => o.Units),
                PickedUnits = picked.Sum(o => o.Units),
                AveragePickingTime = picked.Count == 0 ? 0 : picked.Average(o => o.PickingTime)
            };
        }

        public DistributionCenterReceivingSummary GetDistributionCenterReceivingData(PeriodTypes periodType, string location)
        {
            var received = GetOperations(periodType, location).Where(o => o.Operation == "Received").ToList();
            // Receipts counts rows, not units: one row of 50 and one of 100 give 150 units and 2
            // receipts.
            return new DistributionCenterReceivingSummary { ReceivedUnits = received.Sum(o => o.Units), Receipts = received.Count };
        }

        public IEnumerable<DcIntervalStatistics> GetDispatchedUnitsStatistics(string interval)
        {
            return GetStatistics("Dispatched", interval);
        }

        public IEnumerable<DcIntervalStatistics> GetPickedUnitsStatistics(string interval)
        {
            return GetStatistics("Picked", interval);
        }

        public IEnumerable<DcIntervalStatistics> GetPickingTimeStatistics(string interval)
        {
            // This is the same query as GetPickedUnitsStatistics; only the field the caller reads
            // differs.
            return GetStatistics("Picked", interval);
        }

        public IEnumerable<DcIntervalStatistics> GetReceivedUnitsStatistics(string interval)
        {
            return GetStatistics("Received", interval);
        }

        /// <summary>
        /// The operations of one kind grouped by hour, day or week.
        /// </summary>
        private static IEnumerable<DcIntervalStatistics> GetStatistics(string operation, string interval)
        {
            // The result is not materialized, so the query runs, and reads the repository, each
            // time it is enumerated. Every group holds at least one row, so Average never sees an
            // empty group.
            return DataRepository.GetWarehouseOperations().Where(o => o.Operation == operation)
                .GroupBy(o => PeriodsHelper.GetIntervalStart(o.Time, interval))
                .OrderBy(g => g.Key)
                .Select(g => new DcIntervalStatistics
                {
                    Date = g.Key,
                    Operations = g.Count(),
                    Units = g.Sum(o => o.Units),
                    PickingTime = g.Average(o => o.PickingTime)
                });
        }
    }
}
