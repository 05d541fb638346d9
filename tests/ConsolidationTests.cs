/*
 * End-to-end checks of the consolidation pages and JSON API against the shared site of the "Site"
 * collection, using the dispatch data described on the class. Each test signs in as ann and
 * asserts on rendered HTML or parsed JSON.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;

namespace Now.Web.Tests
{
    /// <summary>
    /// Today's dispatches: SE 10 orders costing 100, NO 5 costing 40; yesterday's SE 7 (70); eight days ago FI 3 (30).
    /// </summary>
    [Collection("Site")]
    public class ConsolidationTests
    {
        /// <summary>
        /// xUnit makes a new class instance for every test, so each test gets its own browser.
        /// </summary>
        private readonly Browser _ann = Browser.SignedIn("ann");

        [Fact]
        public void InstantShowsDispatchedOrdersAndDeliveryCostsByPeriod()
        {
            var page = _ann.Page("/consolidation");
            // Today sums both locations: 10 + 5 orders and 100 + 40 cost.
            Assert.Contains("<td>Today</td><td>15</td><td>140.00</td>", page);
            Assert.Contains("<td>Yesterday</td><td>7</td><td>70.00</td>", page);
        }

        [Fact]
        public void LocationNumbersShowsTheSameStatsWithTheRangeName()
        {
            var page = _ann.Page("/consolidation/thisMonth");
            Assert.Contains("<span class=\"range\">thisMonth</span>", page);
            Assert.Contains("<td>Today</td><td>15</td><td>140.00</td>", page);
        }

        [Theory]
        [InlineData("/consolidation/statistics", "day")]
        [InlineData("/consolidation/statistics/Week", "week")]
        [InlineData("/consolidation/statistics/month", "month")]
        public void StatisticsShowsItsIntervalAndLinks(string url, string interval)
        {
            var page = _ann.Page(url);
            // The shown interval is lower-cased and defaults to day. The link to the week view
            // appears whatever interval is shown.
            Assert.Contains("<span class=\"interval\">" + interval + "</span>", page);
            Assert.Contains("href=\"/consolidation/statistics/week\"", page);
        }

        [Fact]
        public void ApiCountsDispatchedOrdersPerDayOrPerWeek()
        {
            var days = _ann.Json("/api/consolidation/dispatchedOrders/day");
            Assert.Equal(new[] { Site.Today.AddDays(-8), Site.Today.AddDays(-1), Site.Today }, days.Select(d => (DateTime)d["Date"]));
            Assert.Equal(new[] { 3, 7, 15 }, days.Select(d => (int)d["Orders"]));
            var weeks = _ann.Json("/api/consolidation/dispatchedOrders");
            Assert.All(weeks, w => Assert.Equal(DayOfWeek.Monday, ((DateTime)w["Date"]).DayOfWeek));
            // Every dispatch falls in some week, so the week counts add up to 3 + 7 + 15 = 25.
            Assert.Equal(25, weeks.Sum(w => (int)w["Orders"]));
            // The statistics page above renders a month interval, but the API rejects it and
            // answers with a server error.
            Assert.Equal(HttpStatusCode.InternalServerError, _ann.Get("/api/consolidation/dispatchedOrders/month").StatusCode);
        }
    }
}
