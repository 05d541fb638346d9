/*
 * Checks the revenue pages and APIs against the seeded orders, signed in as the user with every
 * permission. Pages are matched on fragments of their HTML and APIs on their parsed JSON, so each
 * expectation follows from the order amounts listed on the class.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Now.Web.Tests
{
    /// <summary>
    /// Today's orders: SE Web 100, SE Phone 50, NO Web 30; yesterday's: SE 2400, FI 480; last month's: NO 70; two days ago, at this hour and the next hour of the day: DK 60 each.
    /// </summary>
    [Collection("Site")]
    public class RevenueTests
    {
        private readonly Browser _ann = Browser.SignedIn("ann");

        [Theory]
        [InlineData("/revenue/now", "<h1>Today</h1>", "180.00")]
        [InlineData("/revenue/invoices", "<td>Today</td><td>180.00</td>", "href=\"/revenue/for/today\"")]
        [InlineData("/revenue/sales", "<h1>Sales</h1>")]
        [InlineData("/", "<h1>Sales</h1>")]
        [InlineData("/revenue", "<h1>Revenue </h1>")]
        [InlineData("/revenue/SE", "<h1>Revenue SE</h1>")]
        [InlineData("/revenue/overview", "Period: <span class=\"period\">today</span>", "href=\"/revenue/overview/Yesterday\"")]
        [InlineData("/revenue/overview/Yesterday?cohort=new", "Cohort: <span class=\"cohort\">new</span>")]
        public void PagesShowTheirFigures(string url, params string[] expected)
        {
            var page = _ann.Page(url);
            foreach (var text in expected)
                Assert.Contains(text, page);
        }

        [Fact]
        public void HistoricalShowsThePeriodWithItsRatesPerHourAndMinute()
        {
            // The range name is matched in any letter case.
            var page = _ann.Page("/revenue/for/YESTERDAY");
            Assert.Contains("<title>Yesterday - Now</title>", page);
            Assert.Contains("<dd>2,880.00</dd>", page);
            // Yesterday's 2400 + 480 = 2880 spread over 24 hours gives 120 an hour, and 120 / 60
            // gives 2 a minute.
            Assert.Contains("<dt>Per hour</dt><dd>120.00</dd>", page);
            Assert.Contains("<dt>Per minute</dt><dd>2.00</dd>", page);
            Assert.Contains("<td>FI</td><td>1</td><td>480.00</td>", page);
        }

        [Fact]
        public void ApiRevenueWeeksGivesRevenueByWeekForOneCountryOrAll()
        {
            // NO's weeks come oldest first: last month's 70, then today's 30.
            Assert.Equal(new[] { 70m, 30m }, _ann.Json("/api/revenue/weeks/NO").Select(w => (decimal)w["Amount"]));
            // All orders sum to 100 + 50 + 30 + 2400 + 480 + 70 + 60 + 60 = 3250, so no order is
            // left out of the weeks.
            Assert.Equal(3250m, _ann.Json("/api/revenue/weeks").Sum(w => (decimal)w["Amount"]));
        }

        [Fact]
        public void ApiOverviewAndSalesGiveThePeriodByCountryAndSale()
        {
            var countries = _ann.Json("/api/revenue/overview/countries?period=yesterday");
            Assert.Equal("[{\"Country\":\"SE\",\"Orders\":1,\"Amount\":2400.0},{\"Country\":\"FI\",\"Orders\":1,\"Amount\":480.0}]", countries.ToString(Newtonsoft.Json.Formatting.None));
            foreach (var url in new[] { "/api/revenue/overview/sales?period=Today", "/api/revenue/sales?period=today" })
                Assert.Equal(new[] { "Web:2:130", "Phone:1:50" }, _ann.Json(url).Select(s => s["Sale"] + ":" + s["Orders"] + ":" + (decimal)s["Amount"]));
        }

        [Fact]
        public void ApiMenusComeFromTheMenuSettings()
        {
            var main = _ann.Json("/api/mainmenu");
            Assert.Equal("Revenue", (string)main[0]["Name"]);
            Assert.True((bool)main.Last["Hidden"]);
            Assert.Equal(new[] { "Summary", "Flash" }, _ann.Json("/api/leftmenu/Measure/Summary").Select(m => (string)m["Name"]));
            Assert.Empty(_ann.Json("/api/leftmenu/no/menu"));
        }

        [Fact]
        public void BrowserRedirectSendsToTheLandingPageWithTheReturnUrl()
        {
            // The return URL comes back percent-encoded in the query of the redirect.
            Assert.Equal("/?returnUrl=%2Fx", new Browser().Get("/BrowserRedirect?returnUrl=/x").Headers.Location.OriginalString);
        }
    }
}
