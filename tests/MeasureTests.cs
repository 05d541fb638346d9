/*
 * Drives the measure pages and APIs as the user with every permission, comparing budget against
 * actual figures. Upload posts a budget CSV and an actual CSV in one multipart form. Summary
 * flattens a JSON summary into short text, so each expectation fits in one string. ThisWeek gives
 * the year/week of today's rows for the flash routes. The class runs on the one shared site of the
 * Site collection, so data uploaded here stays in place for later requests.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xunit;

namespace Now.Web.Tests
{
    /// <summary>
    /// Uploaded for today: budget North/Team A 200, South/Team B 50; actual North/Team A 150, South/Team B 70.
    /// Live data for today: actual 100, DraririxSale budget 80, BuyersBoard budget 120 (and a row a year ago).
    /// </summary>
    [Collection("Site")]
    public class MeasureTests
    {
        private const string Header = "Date,Region,Site,StockLocation,StockType,Team,TeamCountry,Value\n";
        private readonly Browser _ann = Browser.SignedIn("ann");

        private HttpResponseMessage Upload(string budget, string actual)
        {
            var content = new MultipartFormDataContent();
            // Each pair holds the form field name and the CSV rows for it; a null stands for a
            // file input left empty.
            foreach (var file in new[] { new[] { "budgetFile", budget }, new[] { "actualFile", actual } })
            {
                var part = new ByteArrayContent(Encoding.UTF8.GetBytes(file[1] == null ? "" : Header + file[1]));
                // The name and file name are quoted as a browser's form quotes them, and an
                // unchosen file is sent with an empty file name.
                part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + file[0] + "\"", FileName = file[1] == null ? "\"\"" : "\"x.csv\"" };
                content.Add(part);
            }
            return _ann.Send(HttpMethod.Post, "/api/measure/csv/upload", content);
        }

        /// <summary>
        /// "year/week" of today's rows: weeks from Monday, each in the year of its Thursday (week 1 holds 4 January).
        /// </summary>
        private static string ThisWeek()
        {
            // ((int)DayOfWeek + 6) % 7 counts the days since Monday, and adding three to its
            // negative reaches that week's Thursday: a Sunday gives 6 and lands three days
            // earlier, a Monday gives 0 and lands three days later.
            var thursday = Site.Today.AddDays(3 - ((int)Site.Today.DayOfWeek + 6) % 7);
            // The Thursday's day of year, counted in sevens, is the week number: day 4 gives 3 / 7
            // + 1 = 1, and day 11 gives 2.
            return thursday.Year + "/" + ((thursday.DayOfYear - 1) / 7 + 1);
        }

        private string Summary(string url)
        {
            // Each row becomes Name:Budget/Actual and rows are joined by spaces, so an empty array
            // gives an empty string.
            return string.Join(" ", _ann.Json(url).Select(r => r["Name"] + ":" + (decimal)r["Budget"] + "/" + (decimal)r["Actual"]));
        }

        [Fact]
        public void UploadedFilesGiveTheSummaryFlashAndFilters()
        {
            Assert.Contains("action=\"/api/measure/csv/upload\"", _ann.Page("/measure/Csv"));
            var today = Site.Time(Site.Today);
            var upload = Upload(today + ",North,shop-se,DC1,Stock,Team A,SE,200\n" + today + ",South,shop-fi,DC2,Dropship,Team B,FI,50",
                                today + ",North,shop-se,DC1,Stock,Team A,SE,150\n" + today + ",South,shop-fi,DC2,Dropship,Team B,FI,70");
            Assert.Equal("/measure/summary", upload.Headers.Location.OriginalString);
            // The week total adds both regions: budget 200 + 50 = 250, actual 150 + 70 = 220.
            Assert.Equal("Total:250/220", Summary("/api/measure/summary/week"));
            Assert.Equal("Team A:200/150 Team B:50/70", Summary("/api/measure/summary/Month/team"));
            // The lowercase stockType still matches the uploaded Stock rows, which leaves only
            // Team A's North row.
            Assert.Equal("North:200/150", Summary("/api/measure/summary/year/region?team=Team%20A&stockType=stock"));
            Assert.Equal(new[] { "Team A", "Team B" }, _ann.Json("/api/measure/summary/filter")["Team"].Select(t => (string)t));
            Assert.Equal("Total:250/220", Summary("/api/measure/flash/" + ThisWeek()));
            Assert.Equal("", Summary("/api/measure/flash/2020/10"));

            // A second upload with no budget file keeps the earlier budget of 250, while its one
            // actual row replaces both earlier actual rows, so the total is 999 and not 220 + 999.
            Assert.Equal(HttpStatusCode.Redirect, Upload(null, today + ",North,shop-se,DC1,Stock,Team A,SE,999").StatusCode);
            Assert.Equal("Total:250/999", Summary("/api/measure/summary/week"));
        }

        [Fact]
        public void LiveAndBuyersSummariesUseTheirBudgets()
        {
            // Live and buyers summaries share the live actual file (100), but each takes its own
            // budget file, 80 and 120; the year-old rows with value 1 fall outside the week and
            // the day.
            Assert.Equal("Total:80/100", Summary("/api/measure/summary/common/live/week"));
            Assert.Equal("North:120/100", Summary("/api/measure/summary/common/buyers/day/region"));
            Assert.Equal(new[] { "DC1" }, _ann.Json("/api/measure/summary/filter/common")["StockLocation"].Select(t => (string)t));
            Assert.Equal("Total:80/100", Summary("/api/measure/flash/live/" + ThisWeek()));
            Assert.Equal("Total:120/100", Summary("/api/measure/flash/buyers/" + ThisWeek()));
        }

        [Theory]
        [InlineData("/measure/summary", "Week")]
        [InlineData("/measure/summary/month", "Month")]
        [InlineData("/measure/summary/live/Year", "Year")]
        [InlineData("/measure/summary/buyers", "Week")]
        public void SummaryPagesShowTheirPeriod(string url, string period)
        {
            Assert.Contains("<span class=\"period\">" + period + "</span>", _ann.Page(url));
        }

        [Theory]
        [InlineData("/measure/flash/2026/1", "/measure/flash/2025/53", "/measure/flash/2026/2")]
        [InlineData("/measure/flash/live/2026/53", "/measure/flash/live/2026/52", "/measure/flash/live/2027/1")]
        [InlineData("/measure/flash/buyers/2026/20", "/measure/flash/buyers/2026/19", "/measure/flash/buyers/2026/21")]
        public void FlashPagesLinkThePreviousAndNextWeek(string url, string previous, string next)
        {
            var page = _ann.Page(url);
            Assert.Contains("href=\"" + previous + "\"", page);
            Assert.Contains("href=\"" + next + "\"", page);
        }

        [Theory]
        [InlineData("/measure/summary/fortnight")]
        [InlineData("/measure/flash/2006/1")]
        [InlineData("/measure/flash/2026/54")]
        [InlineData("/api/measure/flash/2026/0")]
        public void RoutesRefuseUnknownPeriodsYearsAndWeeks(string url)
        {
            Assert.Equal(HttpStatusCode.NotFound, _ann.Get(url).StatusCode);
        }

        [Fact]
        public void FlashPeriodApiWrapsAtWeeksOneAndFiftyThree()
        {
            string Weeks(string url) => string.Join(" ", _ann.Json(url).Select(w => (string)w["value"]));
            // Each period list starts one week before the given week, and week 1 wraps back to
            // week 53 of the year before.
            Assert.StartsWith("2025/53 ", Weeks("/api/measure/flash/period/2026/1"));
            Assert.EndsWith(" 2027/1", Weeks("/api/measure/flash/period/2026/53"));
            Assert.StartsWith("2026/9 ", Weeks("/api/measure/flash/period/2026/10"));
        }
    }
}
