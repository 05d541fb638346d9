/*
 * Exercises the period and interval rules and the NowTicker change checks directly, with no
 * running site, so the class joins no test collection. Periods are computed from a fixed reference
 * time, which means the expected bounds never depend on the clock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using DraririxKernel.Date;
using Now.Business;
using Now.Entities;
using Now.Web.Tickers;
using Xunit;

namespace Now.Web.Tests
{
    public class RulesTests
    {
        [Fact]
        public void RangeNamesMapToPeriodTypesInAnyLetterCase()
        {
            Assert.Equal(PeriodTypes.Today, PeriodsHelper.GetPeriodTypeByRangeName("today"));
            Assert.Equal(PeriodTypes.Yesterday, PeriodsHelper.GetPeriodTypeByRangeName("YESTERDAY"));
            Assert.Equal(PeriodTypes.ThisMonth, PeriodsHelper.GetPeriodTypeByRangeName("thisMonth"));
            Assert.Equal(PeriodTypes.LastMonth, PeriodsHelper.GetPeriodTypeByRangeName("lastmonth"));
            // A missing range name falls back to today, while an unknown one throws.
            Assert.Equal(PeriodTypes.Today, PeriodsHelper.GetPeriodTypeByRangeName(null));
            Assert.Throws<ArgumentException>(() => PeriodsHelper.GetPeriodTypeByRangeName("fortnight"));
        }

        [Theory]
        [InlineData(PeriodTypes.Today, "2026-03-15 00:00", "2026-03-15 10:30")]
        [InlineData(PeriodTypes.Yesterday, "2026-03-14 00:00", "2026-03-15 00:00")]
        [InlineData(PeriodTypes.ThisMonth, "2026-03-01 00:00", "2026-03-15 10:30")]
        [InlineData(PeriodTypes.LastMonth, "2026-02-01 00:00", "2026-03-01 00:00")]
        [InlineData(PeriodTypes.TTLM, "2026-02-15 00:00", "2026-02-15 10:30")]
        [InlineData(PeriodTypes.TTLY, "2025-03-15 00:00", "2025-03-15 10:30")]
        public void PeriodsRunFromTheirStartToTheirEnd(PeriodTypes type, string start, string end)
        {
            // Every case uses the same reference time. Today and ThisMonth end at that time, while
            // Yesterday and LastMonth end at a midnight. TTLM and TTLY are the same span as Today,
            // moved back one month or one year.
            var period = Period.GetPeriod(type, DateTime.Parse("2026-03-15 10:30"));
            Assert.Equal(DateTime.Parse(start), period.Start);
            Assert.Equal(DateTime.Parse(end), period.End);
        }

        [Fact]
        public void IntervalsGroupByHourDayAndWeekFromMonday()
        {
            var sunday = DateTime.Parse("2026-12-13 15:20");
            // Hour and day drop the smaller parts of the time, and unit names match in any letter
            // case.
            Assert.Equal(DateTime.Parse("2026-12-13 15:00"), PeriodsHelper.GetIntervalStart(sunday, "Hour"));
            Assert.Equal(DateTime.Parse("2026-12-13"), PeriodsHelper.GetIntervalStart(sunday, "day"));
            // Weeks start on Monday, so a Sunday goes back six days while a Monday stays where it
            // is.
            Assert.Equal(DateTime.Parse("2026-12-07"), PeriodsHelper.GetIntervalStart(sunday, "week"));
            Assert.Equal(DateTime.Parse("2026-12-14"), PeriodsHelper.GetIntervalStart(DateTime.Parse("2026-12-14 08:00"), "week"));
            Assert.Throws<ArgumentException>(() => PeriodsHelper.GetIntervalStart(sunday, "month"));
        }

        [Fact]
        public void NowTickerWithholdsSmallRevenueChangesAndUnchangedOrEmptySummaries()
        {
            // The object is created without running a constructor, so its fields start at their
            // defaults. The private checks, invoked by reflection, see only what earlier calls in
            // this test left behind.
            var ticker = FormatterServices.GetUninitializedObject(typeof(NowTicker));
            object Check(string method, object value) =>
                typeof(NowTicker).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ticker, new[] { value });
            RevenueNow Revenue(decimal perDay, decimal perMinute) => new RevenueNow { PerDay = perDay, PerMinute = perMinute };

            // Each check returns a value to report, or null to withhold it; the calls run in order
            // on one instance, so each result depends on the ones before.
            Assert.NotNull(Check("CheckTotalRevenue", Revenue(900, 90)));
            // The test expects a move from 900 to 950 to be withheld but a move from 900 to 1000
            // to be reported, and a zero per-day figure to be withheld.
            Assert.Null(Check("CheckTotalRevenue", Revenue(950, 95)));
            Assert.Null(Check("CheckTotalRevenue", Revenue(900, 90)));
            Assert.Null(Check("CheckTotalRevenue", Revenue(0, 100)));
            Assert.NotNull(Check("CheckTotalRevenue", Revenue(1000, 100)));

            List<CountrySummary> Countries(decimal amount) => new List<CountrySummary> { new CountrySummary { Country = "SE", Orders = 1, Amount = amount } };
            // Country and sales summaries are reported when they change, and withheld when they
            // repeat or are empty.
            Assert.NotNull(Check("CheckCountriesSummary", Countries(10)));
            Assert.Null(Check("CheckCountriesSummary", Countries(10)));
            Assert.Null(Check("CheckCountriesSummary", new List<CountrySummary>()));
            Assert.NotNull(Check("CheckCountriesSummary", Countries(20)));
            Assert.NotNull(Check("CheckSalesSummary", new List<SaleSummary> { new SaleSummary { Sale = "Web" } }));
            Assert.Null(Check("CheckSalesSummary", new List<SaleSummary> { new SaleSummary { Sale = "Web" } }));
        }
    }
}
