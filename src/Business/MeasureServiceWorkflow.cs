using System;
using System.Collections.Generic;
using System.Linq;
using Now.Entities.Measure;
using Now.Repositories;

namespace Now.Business
{
    /// <summary>
    /// The measure summary and flash on the live measure data of the data folder: the actuals, and
    /// the budget of each MeasureBudgetTypes.
    /// </summary>
    public class MeasureServiceWorkflow
    {
        private static readonly Lazy<MeasureServiceWorkflow> _instance = new Lazy<MeasureServiceWorkflow>(() => new MeasureServiceWorkflow());

        public static MeasureServiceWorkflow Instance { get { return _instance.Value; } }

        public IEnumerable<MeasureSummaryRow> GetSummary(MeasureSummaryPeriods period, string filter, DateTime date,
                                                         MeasureObjectFilter columns, MeasureBudgetTypes budgetType)
        {
            return MeasureWorkflow.Summarize(DataRepository.GetLiveMeasures(budgetType), DataRepository.GetLiveMeasures(null),
                                             MeasureWorkflow.GetPeriodStart(period, date), date.Date.AddDays(1), filter, columns);
        }

        /// <summary>
        /// The values that each column holds in the actuals and the budgets.
        /// </summary>
        public Dictionary<string, string[]> GetFilters()
        {
            return MeasureWorkflow.GetFilters(Enum.GetValues(typeof(MeasureBudgetTypes)).Cast<MeasureBudgetTypes?>().Concat(new MeasureBudgetTypes?[] { null })
                                                  .SelectMany(DataRepository.GetLiveMeasures));
        }

        /// <summary>
        /// The summary of the week of the year up to the date.
        /// </summary>
        public IEnumerable<MeasureSummaryRow> GetFlash(int year, int week, string filter, DateTime date,
                                                       MeasureObjectFilter columns, MeasureBudgetTypes budgetType)
        {
            var start = MeasureWorkflow.GetWeekStart(year, week);
            var end = start.AddDays(7) < date.Date.AddDays(1) ? start.AddDays(7) : date.Date.AddDays(1);
            return MeasureWorkflow.Summarize(DataRepository.GetLiveMeasures(budgetType), DataRepository.GetLiveMeasures(null),
                                             start, end, filter, columns);
        }
    }
}
