/*
 * Checks the distribution-centre pages for the current period, a named past period, receiving and
 * the statistics views, against the operations described on the class. Location and period
 * segments in the URL match whatever their case.
 */
using Xunit;

namespace Now.Web.Tests
{
    /// <summary>
    /// Today: DC1 picked 20 (10 minutes), dispatched 18, received 50; DC2 picked 5 (20 minutes),
    /// received 100. Yesterday: DC1 dispatched 7.
    /// </summary>
    [Collection("Site")]
    public class DistributionCenterTests
    {
        private readonly Browser _ann = Browser.SignedIn("ann");

        [Theory]
        [InlineData("/DC", "<dd>18</dd>", "<dd>25</dd>", "<dd>15.0</dd>")]
        [InlineData("/DC/dc1", "<dd>18</dd>", "<dd>20</dd>", "<dd>10.0</dd>")]
        public void DcNowShowsTodayForOneLocationOrAll(string url, string dispatched, string picked, string pickingTime)
        {
            // Without a location, picked units are 20 + 5 = 25 and the average picking time is (10
            // + 20) / 2 = 15.0. Dispatched stays 18 because only DC1 dispatched today.
            var page = _ann.Page(url);
            Assert.Contains("<dt>Dispatched units</dt>" + dispatched, page);
            Assert.Contains("<dt>Picked units</dt>" + picked, page);
            Assert.Contains("<dt>Average picking time</dt>" + pickingTime, page);
        }

        [Theory]
        [InlineData("/DC/Historical/yesterday/DC1", "Yesterday DC1")]
        [InlineData("/DC/Historical/Yesterday", "Yesterday ")]
        public void DcHistoricalShowsThePeriod(string url, string title)
        {
            var page = _ann.Page(url);
            // The title joins the period name and the location, keeping a trailing space when no
            // location is given. Yesterday only DC1 dispatched, 7 units, so both URLs show 7.
            Assert.Contains("<h1>Distribution centre " + title + "</h1>", page);
            Assert.Contains("<dt>Dispatched units</dt><dd>7</dd>", page);
        }

        [Theory]
        [InlineData("/DC/Receiving", "<dd>150</dd>", "<dd>2</dd>")]
        [InlineData("/DC/Receiving/DC2", "<dd>100</dd>", "<dd>1</dd>")]
        [InlineData("/DC/Receiving/Historical/today/DC1", "<dd>50</dd>", "<dd>1</dd>")]
        [InlineData("/DC/Receiving/Historical/today", "<dd>150</dd>", "<dd>2</dd>")]
        public void ReceivingShowsReceivedUnitsAndReceipts(string url, string units, string receipts)
        {
            var page = _ann.Page(url);
            // All locations receive 50 + 100 = 150 units in 2 receipts, while a single location
            // has one receipt. Historical/today gives the same figures as the current view.
            Assert.Contains("<dt>Received units</dt>" + units, page);
            Assert.Contains("<dt>Receipts</dt>" + receipts, page);
        }

        [Theory]
        [InlineData("/DC/Dispatch/Statistics", "Dispatch statistics", "week")]
        [InlineData("/DC/Sorting/Statistics?interval=day", "Picking statistics", "day")]
        [InlineData("/DC/SortingTime/Statistics", "Picking time statistics", "week")]
        [InlineData("/DC/Receiving/Statistics?interval=hour", "Receiving statistics", "hour")]
        public void StatisticsPagesShowTheirInterval(string url, string title, string interval)
        {
            var page = _ann.Page(url);
            Assert.Contains("<h1>" + title + "</h1>", page);
            // The interval defaults to week unless the query string names another.
            Assert.Contains("<span class=\"interval\">" + interval + "</span>", page);
        }
    }
}
