/*
 * Runs the web application as an external process on a private copy of its files, seeds it with
 * data, and gives tests cookie-keeping HTTP clients for it. The constructor copies the source tree
 * to a fresh temp folder, shortens the timings in Web.config, writes users, permissions and data
 * dated from now, launches run.sh, and waits until login answers 200. xUnit creates one Site for
 * the collection and disposes it at the end, which kills the process and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Now.Web.Tests
{
    /// <summary>
    /// A copy of the built web root with the tests' own users and data (dated from now), started
    /// with run.sh serve as the README's start command does.
    /// </summary>
    public class Site : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:18080";
        private readonly Process _process;

        public Site()
            : this(18080, null)
        {
        }

        /// <summary>
        /// A site on the port; cookiesActualFrom, where given, replaces the setting.
        /// </summary>
        protected Site(int port, string cookiesActualFrom)
        {
            Url = "http://127.0.0.1:" + port;
            var repo = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the folder of the test binaries until it reaches the folder that holds
            // run.sh.
            while (!File.Exists(Path.Combine(repo, "run.sh")))
                repo = Path.GetDirectoryName(repo);
            // Each instance gets a fresh folder, so two sites never share files.
            Root = Path.Combine(Path.GetTempPath(), "now-site-" + Guid.NewGuid().ToString("N"));
            foreach (var file in Directory.GetFiles(Path.Combine(repo, "src"), "*", SearchOption.AllDirectories))
            {
                // Cutting the repository path plus the four characters of "/src" leaves the path
                // below src, so src/App_Data/x lands at Root/App_Data/x.
                var target = Root + file.Substring(repo.Length + 4);
                if (target.Contains("/obj/"))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var config = Path.Combine(Root, "Web.config");
            // Every timing of the form "00:00:ss" becomes one second. The NowTicks replacement
            // then matches only because the first step already set that value to "00:00:01", and
            // it lowers it to 0.2 seconds.
            var settings = Regex.Replace(File.ReadAllText(config), "\"00:00:\\d\\d\"", "\"00:00:01\"").Replace("NowTicks\" value=\"00:00:01", "NowTicks\" value=\"00:00:00.2");
            // The CookiesActualFrom setting is replaced only when a value is given, and the ${1}
            // group keeps the text in front of the value.
            File.WriteAllText(config, cookiesActualFrom == null ? settings : Regex.Replace(settings, "(CookiesActualFrom\" value=\")[^\"]+", "${1}" + cookiesActualFrom));
            WriteData();
            // The process starts without a shell, so _process.Id is the bash process that Dispose
            // signals.
            _process = Process.Start(new ProcessStartInfo("bash", "run.sh serve " + port + " " + Root) { WorkingDirectory = repo, UseShellExecute = false });
            var client = new HttpClient();
            // Polls every half second. A refused connection surfaces from .Result as an
            // AggregateException and is ignored, and three minutes without a 200 fails the
            // fixture.
            for (var start = DateTime.Now; ; Thread.Sleep(500))
            {
                Assert.True(DateTime.Now - start < TimeSpan.FromMinutes(3), "The site did not start.");
                try
                {
                    if (client.GetAsync(Url + "/login").Result.StatusCode == HttpStatusCode.OK)
                        break;
                }
                catch (AggregateException)
                {
                }
            }
        }

        public string Root { get; private set; }

        public string Url { get; private set; }

        /// <summary>
        /// Local midnight is the base of every seeded date.
        /// </summary>
        public static DateTime Today { get { return DateTime.Today; } }

        /// <summary>
        /// A time earlier today, the fraction of the way from midnight to now.
        /// </summary>
        public static string EarlierToday(double fraction)
        {
            // At 10:00 with a fraction of 0.5 this gives 05:00, so today's rows always lie before
            // the moment of seeding.
            return Time(Today.AddTicks((long)((DateTime.Now - Today).Ticks * fraction)));
        }

        public static string Time(DateTime time)
        {
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces the data file whole (written beside it, then moved over it), so that the site's
        /// tickers never read it half written.
        /// </summary>
        public void Write(string fileName, params string[] lines)
        {
            var path = Path.Combine(Root, "App_Data", fileName);
            File.WriteAllLines(path + ".new", lines);
            File.Replace(path + ".new", path, null);
        }

        /// <summary>
        /// ann has every permission, bob only RevenueSales, carl is not staff; every password is "secret".
        /// </summary>
        private void WriteData()
        {
            var secret = "2bb1b87d13acad6621975845e70f331de99e587ba9d7a8235e210fccde5a0411";
            // Each "name|n|staff" entry gives the user name, the last digit of the UserID and the
            // Staff flag, and all three users share one password hash.
            Write("users.json", "[" + string.Join(",", new[] { "ann|1|true", "bob|2|true", "carl|3|false" }.Select(u => u.Split('|')).Select(u =>
                "{\"UserName\":\"" + u[0] + "\",\"PasswordSha256\":\"" + secret + "\",\"UserID\":\"00000000-0000-0000-0000-00000000000" + u[1] +
                "\",\"FullName\":\"" + u[0] + "\",\"Staff\":" + u[2] + "}")) + "]");
            // The first UserID gets every value of DashboardPermissions; the second gets only 226.
            Write("permissions.json", "{\"00000000-0000-0000-0000-000000000001\":[" +
                  string.Join(",", Enum.GetValues(typeof(Services.DashboardPermissions)).Cast<int>()) +
                  "],\"00000000-0000-0000-0000-000000000002\":[226]}");
            var yesterday = Today.AddDays(-1);
            // Starts from the first day of this month, goes back a month, then adds one day, which
            // gives the second day of last month.
            var lastMonth = Today.AddDays(1 - Today.Day).AddMonths(-1).AddDays(1);
            var speedometerDay = Today.AddDays(-2);
            // The two rows from two days back sit at this hour and the next. At hour 23, (23 + 1)
            // % 24 = 0 puts the second row at the midnight that starts that same day.
            Write("orders.csv", "Time,Country,Site,Sale,Amount",
                  EarlierToday(0.5) + ",SE,shop-se,Web,100", EarlierToday(0.6) + ",SE,shop-se,Phone,50", EarlierToday(0.7) + ",NO,shop-no,Web,30",
                  Time(yesterday.AddHours(10)) + ",SE,shop-se,Web,2400", Time(yesterday.AddHours(10.5)) + ",FI,shop-fi,Web,480",
                  Time(lastMonth.AddHours(12)) + ",NO,shop-no,Phone,70", Time(speedometerDay.AddHours(DateTime.Now.Hour)) + ",DK,shop-dk,Web,60", Time(speedometerDay.AddHours((DateTime.Now.Hour + 1) % 24)) + ",DK,shop-dk,Web,60");
            Write("dispatches.csv", "Time,Location,Orders,DeliveryCost",
                  EarlierToday(0.5) + ",SE,10,100", EarlierToday(0.6) + ",NO,5,40", Time(yesterday.AddHours(9)) + ",SE,7,70",
                  Time(Today.AddDays(-8).AddHours(9)) + ",FI,3,30");
            Write("warehouse-operations.csv", "Time,Location,Operation,Units,PickingTime",
                  EarlierToday(0.5) + ",DC1,Picked,20,10", EarlierToday(0.55) + ",DC1,Dispatched,18,0", EarlierToday(0.6) + ",DC2,Picked,5,20",
                  EarlierToday(0.65) + ",DC2,Received,100,0", EarlierToday(0.7) + ",DC1,Received,50,0", Time(yesterday.AddHours(9)) + ",DC1,Dispatched,7,0");
            // Each live measure file gets today's row with its value and a year-old row of 1,
            // which the week and day summaries leave out.
            foreach (var measure in new[] { "actual|100", "budget-DraririxSale|80", "budget-BuyersBoard|120" }.Select(m => m.Split('|')))
                Write("measure-live-" + measure[0] + ".csv", "Date,Region,Site,StockLocation,StockType,Team,TeamCountry,Value",
                      Time(Today) + ",North,shop-se,DC1,Stock,Team A,SE," + measure[1], Time(Today.AddYears(-1)) + ",North,shop-se,DC1,Stock,Team A,SE,1");
            Write("recommendation-consumers.csv", "Consumer,Enabled,Algorithm,MaxItems", "basket,true,similar-items,4");
            Write("recommendations.csv", "Date,Consumer,Shown,Clicked,Ordered", Time(Today) + ",basket,700,35,9");
        }

        public void Dispose()
        {
            // TERM goes to the bash process, and waiting up to 20 seconds gives it time to stop
            // before its files are deleted.
            Process.Start("kill", "-TERM " + _process.Id).WaitForExit();
            _process.WaitForExit(20000);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// A site whose CookiesActualFrom is later than every sign-in, so that each request reloads the
    /// user's permissions.
    /// </summary>
    public sealed class ReloadingSite : Site
    {
        /// <summary>
        /// Its own port keeps it from clashing with the shared site, and the far-future
        /// CookiesActualFrom is later than the sign-in of any cookie.
        /// </summary>
        public ReloadingSite()
            : base(18090, "2100-01-01T00:00:00")
        {
        }
    }

    /// <summary>
    /// One Site serves every class marked [Collection("Site")], and xUnit runs those classes one
    /// after another.
    /// </summary>
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    /// <summary>
    /// A client of the site with its own cookies, as one person's browser.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient _client;

        public Browser(string url = Site.DefaultUrl)
        {
            // Each Browser has its own cookie store, and redirects are not followed, so tests see
            // each 302 and its Location.
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.GZip };
            _client = new HttpClient(handler) { BaseAddress = new Uri(url) };
        }

        public static Browser SignedIn(string user, string url = Site.DefaultUrl)
        {
            var browser = new Browser(url);
            // A successful sign-in answers with a redirect; anything else fails the test at this
            // point.
            Assert.Equal(HttpStatusCode.Redirect, browser.SignIn(user, "secret").StatusCode);
            return browser;
        }

        public HttpResponseMessage Send(HttpMethod method, string url, HttpContent content = null, params string[] headers)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            for (var i = 0; i < headers.Length; i += 2)
                request.Headers.Add(headers[i], headers[i + 1]);
            return _client.SendAsync(request).Result;
        }

        public HttpResponseMessage Get(string url, params string[] headers)
        {
            return Send(HttpMethod.Get, url, null, headers);
        }

        public HttpResponseMessage Post(string url, params string[] form)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < form.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(form[i], form[i + 1]));
            return Send(HttpMethod.Post, url, new FormUrlEncodedContent(fields));
        }

        /// <summary>
        /// The page's text; it must answer 200.
        /// </summary>
        public string Page(string url)
        {
            var response = Get(url);
            var text = response.Content.ReadAsStringAsync().Result;
            // The body goes into the failure message, so a wrong status shows what the site
            // answered.
            Assert.True(response.StatusCode == HttpStatusCode.OK, url + " answered " + response.StatusCode + ": " + text);
            return text;
        }

        public JToken Json(string url)
        {
            return JToken.Parse(Page(url));
        }

        public static string Field(string page, string pattern)
        {
            return Regex.Match(page, pattern).Groups[1].Value;
        }

        public HttpResponseMessage SignIn(string user, string password, string returnUrl = "")
        {
            // Opening the login page stores the anti-forgery cookie in this browser and yields the
            // matching hidden token, which is posted with the form.
            var token = Field(Page("/login"), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            return Post("/login", "__RequestVerificationToken", token, "txtUsername", user, "txtPassword", password, "returnUrl", returnUrl);
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }
    }
}
