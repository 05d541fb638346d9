/*
 * Passes a period's country and sale overviews straight through to RevenueWorkflow's shared
 * instance, adding no logic of its own.
 */
using System;
using System.Collections.Generic;
using DraririxKernel.Date;
using Now.Entities;

namespace Now.Business
{
    /// <summary>
    /// The revenue overview of a period by country and by sale.
    /// </summary>
    public class RevenueServiceWorkflow
    {
        private static readonly Lazy<RevenueServiceWorkflow> _instance = new Lazy<RevenueServiceWorkflow>(() => new RevenueServiceWorkflow());

        public static RevenueServiceWorkflow Instance { get { return _instance.Value; } }

        public IEnumerable<CountrySummary> GetCountriesOverall(Period period)
        {
            // The list RevenueWorkflow returns, in its order, reaches the caller unchanged.
            return RevenueWorkflow.Instance.GetCountriesStatistics(period);
        }

        public IEnumerable<SaleSummary> GetSalesOverall(Period period)
        {
            return RevenueWorkflow.Instance.GetSalesStatistics(period);
        }
    }
}
