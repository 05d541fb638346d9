/*
 * Holds the uploaded budget and actual measure rows in memory and sums them into
 * budget-against-actual rows. The singleton's constructor loads whichever files already sit in the
 * configured folder, and the Load methods replace either list whole. The static helpers take their
 * rows as arguments, so MeasureServiceWorkflow runs them on the live data, while GetSummary,
 * GetFlash and GetSummaryFilter here pass the two in-memory lists. Summarize keeps each side's
 * rows within a half-open date range that match the column values, groups them by the chosen
 * column and pairs the groups by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Hosting;
using DraririxKernel;
using DraririxKernel.Extensions;
using Now.Entities.Measure;
using Now.Repositories;
using Now.Web;

namespace Now.Business
{
    /// <summary>
    /// Budget against actual from the uploaded measure files (rows of Date, the six
    /// MeasureObjectFilter columns and Value).
    /// </summary>
    public class MeasureWorkflow
    {
        private static readonly Lazy<MeasureWorkflow> _instance = new Lazy<MeasureWorkflow>(() => new MeasureWorkflow());

        /// <summary>
        /// The Load methods swap in a new list rather than change one in place; volatile lets other
        /// threads' reads see the new reference.
        /// </summary>
        private volatile List<MeasureRecord> _budget = new List<MeasureRecord>();
        private volatile List<MeasureRecord> _actual = new List<MeasureRecord>();

        private MeasureWorkflow()
        {
            // The files uploaded before the site started.
            var folder = HostingEnvironment.MapPath(NowWebConfig.MeasureFileFolder(DraririxConfig.AppSettings));
            // With no mapped folder, both lists stay empty.
            if (folder == null)
                return;
            var budget = Path.Combine(folder, NowWebConfig.MeasureBudgetFileName(DraririxConfig.AppSettings));
            var actual = Path.Combine(folder, NowWebConfig.MeasureActualFileName(DraririxConfig.AppSettings));
            if (File.Exists(budget))
                LoadBudgetFile(budget);
            if (File.Exists(actual))
                LoadActualFile(actual);
        }

        public static MeasureWorkflow Instance { get { return _instance.Value; } }

        public void LoadBudgetFile(string fileName)
        {
            // If reading throws, nothing is assigned and the previous list stays.
            _budget = DataRepository.ReadFile<MeasureRecord>(fileName);
        }

        public void LoadActualFile(string fileName)
        {
            _actual = DataRepository.ReadFile<MeasureRecord>(fileName);
        }

        /// <summary>
        /// Budget against actual from the start of the period that holds the date up to that date,
        /// a row for each value of the column that filter names (one Total row without it), of the
        /// rows that the column values keep.
        /// </summary>
        public IEnumerable<MeasureSummaryRow> GetSummary(MeasureSummaryPeriods period, string filter, DateTime date, MeasureObjectFilter columns)
        {
            // The end is exclusive, so the day after the date's midnight keeps the whole of that
            // date.
            return Summarize(_budget, _actual, GetPeriodStart(period, date), date.Date.AddDays(1), filter, columns);
        }

        /// <summary>
        /// The values that each column holds in the uploaded data.
        /// </summary>
        public Dictionary<string, string[]> GetSummaryFilter()
        {
            return GetFilters(_budget.Concat(_actual));
        }

        /// <summary>
        /// The summary of the whole week of the year.
        /// </summary>
        public IEnumerable<MeasureSummaryRow> GetFlash(int year, int week, string filter, MeasureObjectFilter columns)
        {
            var start = GetWeekStart(year, week);
            // Unlike the live flash, this is never cut short at today: it spans all seven days.
            return Summarize(_budget, _actual, start, start.AddDays(7), filter, columns);
        }

        internal static DateTime GetPeriodStart(MeasureSummaryPeriods period, DateTime date)
        {
            switch (period)
            {
                case MeasureSummaryPeriods.Day:
                    return date.Date;
                case MeasureSummaryPeriods.Week:
                    // Steps back to Monday; a Sunday has DayOfWeek 0, and (0 + 6) % 7 = 6 days
                    // back.
                    return PeriodsHelper.GetIntervalStart(date, "week");
                case MeasureSummaryPeriods.Month:
                    return new DateTime(date.Year, date.Month, 1);
                default:
                    // Year, and any other value, starts at 1 January.
                    return new DateTime(date.Year, 1, 1);
            }
        }

        /// <summary>
        /// The Monday of the week, where week 1 holds 4 January as GetWeekOfYear counts.
        /// </summary>
        internal static DateTime GetWeekStart(int year, int week)
        {
            // Week 3 is the Monday of the week holding 4 January plus 14 days; week 0 would fall
            // on the Monday before.
            return PeriodsHelper.GetIntervalStart(new DateTime(year, 1, 4), "week").AddDays(7 * (week - 1));
        }

        internal static IEnumerable<MeasureSummaryRow> Summarize(IEnumerable<MeasureRecord> budget, IEnumerable<MeasureRecord> actual,
                                                                DateTime from, DateTime to, string filter, MeasureObjectFilter columns)
        {
            // Without a filter, every row shares the key Total, giving a single summed row.
            Func<MeasureRecord, string> key = r => "Total";
            if (filter.IsNotNullOrTrimEmpty())
            {
                // MeasureRecord derives from MeasureObjectFilter, so this PropertyInfo can read
                // the column from records too.
                var column = typeof(MeasureObjectFilter).GetProperty(filter, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);
                if (column == null)
                    throw new ArgumentException("Unknown column: " + filter, "filter");
                key = r => (string)column.GetValue(r);
            }
            Func<IEnumerable<MeasureRecord>, ILookup<string, MeasureRecord>> select =
                records => records.Where(r => r.Date >= from && r.Date < to && Matches(r, columns)).ToLookup(key);
            var budgets = select(budget);
            var actuals = select(actual);
            // A lookup returns an empty sequence for a missing key, so a name found on one side
            // only sums to 0 on the other; budget A 10 and A 5 with actual B 3 gives A (15, 0) and
            // B (0, 3).
            return budgets.Select(g => g.Key).Union(actuals.Select(g => g.Key)).OrderBy(name => name)
                .Select(name => new MeasureSummaryRow { Name = name, Budget = budgets[name].Sum(r => r.Value), Actual = actuals[name].Sum(r => r.Value) })
                .ToList();
        }

        internal static Dictionary<string, string[]> GetFilters(IEnumerable<MeasureRecord> records)
        {
            // Materialized once, because the query runs once per column and the live caller's
            // sequence reads files.
            var list = records.ToList();
            return typeof(MeasureObjectFilter).GetProperties().ToDictionary(
                p => p.Name, p => list.Select(r => (string)p.GetValue(r)).Distinct().OrderBy(v => v).ToArray());
        }

        private static bool Matches(MeasureRecord record, MeasureObjectFilter columns)
        {
            return typeof(MeasureObjectFilter).GetProperties().All(p =>
            {
                var value = (string)p.GetValue(columns);
                // A blank filter value puts no constraint on that column.
                return value.IsNullOrTrimEmpty() || value.IsIgnoreCaseEqual((string)p.GetValue(record));
            });
        }
    }
}
