/*
 * Drives the hubs through the stub SignalR transport over plain HTTP: each Call posts a hub method
 * with a new connection id, and Poll drains the calls queued for that id. WaitFor keeps polling
 * until a given pushed method shows up, and Last pulls the first argument of its latest
 * occurrence. The tests check what the tickers push on connect, on each tick and after a data file
 * changes. The Site fixture, shared across the "Site" collection, gives the site's folder and
 * rewrites its data files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Now.Web.Tests
{
    [Collection("Site")]
    public class LiveUpdatesTests
    {
        private readonly Site _site;
        private readonly Browser _client = new Browser();

        public LiveUpdatesTests(Site site)
        {
            _site = site;
        }

        /// <summary>
        /// A new connection of the client that calls the hub's method (or only connects).
        /// </summary>
        private string Call(string hub, string method, params object[] args)
        {
            // A fresh id every time makes the hub see a new connection and run OnConnected, and no
            // two calls share a queue.
            var connection = Guid.NewGuid().ToString("N");
            var body = JsonConvert.SerializeObject(new { connectionId = connection, args });
            // Fails the test on any non-success status, such as an unknown hub or a method that
            // throws.
            _client.Send(HttpMethod.Post, "/signalr/" + hub + "/" + method, new StringContent(body, Encoding.UTF8, "application/json")).EnsureSuccessStatusCode();
            return connection;
        }

        private List<JToken> Poll(string connection)
        {
            return _client.Json("/signalr/poll?connectionId=" + connection).ToList();
        }

        /// <summary>
        /// The calls sent to the connection until one of the method came, in 30 seconds at most.
        /// </summary>
        private List<JToken> WaitFor(string connection, string method)
        {
            var calls = new List<JToken>();
            // Calls are kept across polls, since each poll removes what it returns. It sleeps 200
            // ms between polls.
            for (var start = DateTime.Now; !calls.Any(c => (string)c["method"] == method); Thread.Sleep(200))
            {
                Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(30), method + " never came");
                calls.AddRange(Poll(connection));
            }
            return calls;
        }

        private static JToken Last(List<JToken> calls, string method)
        {
            // Throws when no call of that method was gathered, which fails the test.
            return calls.Last(c => (string)c["method"] == method)["args"][0];
        }

        [Fact]
        public void NowHubReceivesTodaysRevenueSummariesAndSectors()
        {
            // The later asserts read from the same gathered calls, so the other updates must
            // arrive no later than updateSalesSummary.
            var calls = WaitFor(Call("NowHub", "connect"), "updateSalesSummary");
            Assert.Equal(180m, (decimal)Last(calls, "updateTotalRevenue")["PerDay"]);
            Assert.NotNull(Last(calls, "updateTTLMTotalRevenue")["TTLY"]);
            Assert.Equal("SE", (string)Last(calls, "updateCountriesSummary")[0]["Country"]);
            Assert.Equal("Web", (string)Last(calls, "updateSalesSummary")[0]["Sale"]);
            Assert.Equal(1m, (decimal)Last(calls, "updateSpeedoSectors")["Min"]);
        }

        [Fact]
        public void NowCombinedHubSendsMomentRevenueEachTickAndSummariesEverySixtyFirst()
        {
            var calls = WaitFor(Call("nowCombinedHub", "connect"), "HistorySitesSummaries");
            // Waiting for the history summaries lets more than 30 moment updates pile up first.
            Assert.True(calls.Count(c => (string)c["method"] == "MomentRevenue") > 30);
            Assert.Equal(180m, (decimal)Last(calls, "MomentRevenue")["PerDay"]);
            Assert.Equal("shop-se", (string)Last(calls, "SitesSummaries")[0]["Site"]);
            Assert.Equal("Web", (string)Last(calls, "SalesSummaries")[0]["Sale"]);
            Assert.Equal(2400m, (decimal)Last(calls, "HistorySitesSummaries")[0]["Amount"]);
            Assert.Equal(1m, (decimal)Last(calls, "updateSpeedoSectors")["Min"]);
        }

        [Fact]
        public void ConsolidationHubSendsAtConnectAndLaterOnlyAChangedTotal()
        {
            var connection = Call("ConsolidationHub", "connect");
            // The first poll already holds the three connect-time calls in this order, because the
            // stub runs OnConnected to completion before answering the post.
            var calls = Poll(connection);
            Assert.Equal(new[] { "updateDeliveryCost", "updateDeliveryCostCountriesSummary", "updateTotalDeliveryCost" }, calls.Select(c => (string)c["method"]));
            Assert.Equal(140m, (decimal)Last(calls, "updateTotalDeliveryCost")["DeliveryCost"]);
            // 3.5 seconds with unchanged data must bring no new calls.
            Thread.Sleep(3500);
            Assert.Empty(Poll(connection));

            var dispatches = System.IO.Path.Combine(_site.Root, "App_Data", "dispatches.csv");
            var lines = System.IO.File.ReadAllLines(dispatches);
            // The added row brings 60 more delivery cost today, so the pushed total goes from 140
            // to 200.
            _site.Write("dispatches.csv", lines.Concat(new[] { Site.EarlierToday(0.9) + ",FI,1,60" }).ToArray());
            try
            {
                Assert.Equal(200m, (decimal)Last(WaitFor(connection, "updateTotalDeliveryCost"), "updateTotalDeliveryCost")["DeliveryCost"]);
            }
            finally
            {
                // Restores the original rows even when the wait fails, so other tests see the
                // described data.
                _site.Write("dispatches.csv", lines);
            }
        }

        [Fact]
        public void DistributionCenterHubsSendTheDataOfTheJoinedFlag()
        {
            // Each JoinGroup call uses its own connection, so each connection sits in one group
            // only.
            var dc1 = Call("DistributionCenterHub", "JoinGroup", "DC1");
            var all = Call("DistributionCenterHub", "JoinGroup", "All");
            var dc2 = Call("DistributionCenterReceivingHub", "JoinGroup", "DC2");
            Assert.Equal(20, (int)Last(WaitFor(dc1, "updateDistributionData"), "updateDistributionData")["PickedUnits"]);
            // The "All" group sums both locations' picked units: 20 + 5 = 25.
            Assert.Equal(25, (int)Last(WaitFor(all, "updateDistributionData"), "updateDistributionData")["PickedUnits"]);
            Assert.Equal(100, (int)Last(WaitFor(dc2, "updateDistributionReceivingData"), "updateDistributionReceivingData")["ReceivedUnits"]);
        }

        [Fact]
        public void StatisticsHubsSendTheChartsOfTheJoinedInterval()
        {
            // Each entry is a hub name, a chart field and today's expected value, split on colons.
            // With the day interval, every chart holds just today.
            foreach (var hub in new[] { "DcPickingStatisticsHub:Units:25", "DcPickingTimeStatisticsHub:PickingTime:15", "DcReceivingStatisticsHub:Units:150" }.Select(h => h.Split(':')))
            {
                var chart = Last(WaitFor(Call(hub[0], "JoinGroup", "day"), "updateCharts"), "updateCharts");
                Assert.Equal(new[] { Site.Today + " " + hub[2] }, chart.Select(s => (DateTime)s["Date"] + " " + (decimal)s[hub[1]]));
            }
            var day = Call("DcDispatchStatisticsHub", "JoinGroup", "day");
            var week = Call("DcDispatchStatisticsHub", "JoinGroup", "week");
            var days = WaitFor(day, "updateCharts").Select(c => c["args"][0]).ToList();
            // Every chart pushed while waiting must hold yesterday's and today's points, not only
            // the last chart.
            Assert.All(days, chart => Assert.Equal(new[] { Site.Today.AddDays(-1), Site.Today }, chart.Select(s => (DateTime)s["Date"])));
            var weeks = WaitFor(week, "updateCharts").Select(c => c["args"][0]).ToList();
            // Week points must fall on Mondays in every chart pushed.
            Assert.All(weeks, chart => Assert.All(chart, s => Assert.Equal(DayOfWeek.Monday, ((DateTime)s["Date"]).DayOfWeek)));
        }
    }
}
