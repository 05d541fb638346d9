/*
 * Drives sign-in, sign-out, permissions and error pages through Browser clients that keep their
 * own cookies and never follow redirects, so each 302 and its Location can be asserted. Form
 * sign-in scrapes the anti-forgery token from the login page, and the JSON login also sends a
 * second token from that page in a request header. The shared Site is injected so one test can
 * rewrite its permissions file, compare it with a ReloadingSite, and then restore the original.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Now.Web.Tests
{
    [Collection("Site")]
    public class SignInTests
    {
        private readonly Site _site;

        public SignInTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void StartedSiteShowsTheLoginFormAndTheErrorPages()
        {
            var browser = new Browser();
            var form = browser.Page("/login");
            Assert.Contains("name=\"txtUsername\"", form);
            Assert.Contains("name=\"txtPassword\"", form);
            Assert.Contains("name=\"__RequestVerificationToken\"", form);
            // Each error route answers with the status code it names.
            foreach (var code in new[] { 403, 404, 500 })
                Assert.Equal(code, (int)browser.Get("/errors/" + code).StatusCode);
        }

        [Fact]
        public void FormLoginRedirectsToALocalReturnUrlAndOpensThePages()
        {
            var browser = new Browser();
            // A local return URL is kept as the redirect target, and the cookie then opens the
            // page.
            var response = browser.SignIn("ann", "secret", "/revenue/now");
            Assert.Equal("/revenue/now", response.Headers.Location.OriginalString);
            Assert.Contains("<h1>Today</h1>", browser.Page("/revenue/now"));
        }

        [Fact]
        public void FormLoginAnswersTheServiceRefusalsAndIgnoresAForeignReturnUrl()
        {
            Assert.Contains("Invalid username or password", Browser.Text(new Browser().SignIn("ann", "wrong")));
            // An unknown user gets the same message as a wrong password.
            Assert.Contains("Invalid username or password", Browser.Text(new Browser().SignIn("nobody", "secret")));
            Assert.Contains("Only staff login allowed", Browser.Text(new Browser().SignIn("carl", "secret")));
            var response = new Browser().SignIn("ann", "secret", "http://elsewhere.example/");
            // A return URL on another host is dropped, and the redirect goes to the site root
            // instead.
            Assert.Equal(Site.DefaultUrl + "/", response.Headers.Location.ToString());
        }

        [Fact]
        public void OpeningLoginOrLogoutSignsOut()
        {
            var browser = Browser.SignedIn("ann");
            // Logout sends the browser to the login page, and the old cookie no longer opens
            // protected pages.
            Assert.Equal("/login", browser.Get("/logout").Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Redirect, browser.Get("/revenue/now").StatusCode);

            browser = Browser.SignedIn("ann");
            // Just opening the login page while signed in also signs the user out.
            Assert.Equal(HttpStatusCode.Redirect, browser.Get("/login").StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, browser.Get("/revenue/now").StatusCode);
        }

        [Fact]
        public void ApiLoginNeedsTheTokenHeaderAndAnswersJson()
        {
            var browser = new Browser();
            // The header token is read from a separate element of the login page, not from the
            // form's hidden field.
            var header = Browser.Field(browser.Page("/login"), "id=\"tokenHeaderValue\" value=\"([^\"]+)\"");
            JToken Login(string body, string token) => JToken.Parse(Browser.Text(browser.Send(HttpMethod.Post, "/api/users/login",
                new StringContent(body, System.Text.Encoding.UTF8, "application/json"), "RequestVerificationToken", token)));

            Assert.Equal("Invalid username or password", (string)Login("{\"UserName\":\"ann\",\"Password\":\"wrong\"}", header)["Message"]);
            // A body with no password is refused in the same way as a wrong one.
            Assert.Equal("Invalid username or password", (string)Login("{\"UserName\":\"ann\"}", header)["Message"]);
            Assert.Equal("Only staff login allowed", (string)Login("{\"UserName\":\"carl\",\"Password\":\"secret\"}", header)["Message"]);
            var refused = browser.Send(HttpMethod.Post, "/api/users/login", new StringContent("{\"UserName\":\"ann\",\"Password\":\"secret\"}",
                System.Text.Encoding.UTF8, "application/json"), "RequestVerificationToken", "forged:token");
            // A token that fails validation answers 500 and leaves the browser signed out.
            Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
            Assert.Equal(HttpStatusCode.Redirect, browser.Get("/revenue/now").StatusCode);

            // Success answers JSON with the return URL and sets the sign-in cookie in this
            // browser, which then opens the page.
            Assert.Equal("/revenue/now", (string)Login("{\"UserName\":\"ann\",\"Password\":\"secret\",\"ReturnUrl\":\"/revenue/now\"}", header)["returnUrl"]);
            Assert.Contains("<h1>Today</h1>", browser.Page("/revenue/now"));
        }

        [Fact]
        public void PermissionsSendAnonymousToLoginAndRefuseOthersWith403()
        {
            var anonymous = new Browser().Get("/revenue/now");
            // Anonymous requests go to login with the page as ReturnUrl, encoded with lowercase
            // hex.
            Assert.Equal("/login?ReturnUrl=%2frevenue%2fnow", anonymous.Headers.Location.OriginalString);

            var bob = Browser.SignedIn("bob");
            Assert.Contains("<h1>Sales</h1>", bob.Page("/revenue/sales"));
            var denied = bob.Get("/revenue/now");
            Assert.Equal(HttpStatusCode.Forbidden, denied.StatusCode);
            Assert.Contains("Permission denied", Browser.Text(denied));
            Assert.Equal(HttpStatusCode.Forbidden, bob.Get("/api/revenue/overview/countries?period=today").StatusCode);
            // With the XMLHttpRequest header, the refusal comes as a serialized exception in JSON
            // instead of a page, still with 403.
            var ajax = bob.Get("/api/revenue/overview/countries?period=today", "X-Requested-With", "XMLHttpRequest");
            Assert.Equal(HttpStatusCode.Forbidden, ajax.StatusCode);
            var error = JToken.Parse(Browser.Text(ajax));
            Assert.Equal("System.Web.HttpException", (string)error["ClassName"]);
            Assert.NotEmpty((string)error["Message"]);
        }

        [Fact]
        public void PermissionsOfACookieOlderThanCookiesActualFromAreReloaded()
        {
            var permissions = System.IO.Path.Combine(_site.Root, "App_Data", "permissions.json");
            var granted = System.IO.File.ReadAllText(permissions);
            // A second site on another port reloads permissions on every request, because its
            // CookiesActualFrom lies after every sign-in.
            using (var reloading = new ReloadingSite())
            {
                // Both sign-ins happen before the permissions change, so each cookie was issued
                // under the old grants.
                var bobs = new[] { Browser.SignedIn("bob"), Browser.SignedIn("bob", reloading.Url) };
                foreach (var site in new[] { _site, reloading })
                    site.Write("permissions.json", granted.Replace("[226]", "[226,260]"));
                Assert.Equal(HttpStatusCode.Forbidden, bobs[0].Get("/revenue/now").StatusCode);
                Assert.Contains("<h1>Today</h1>", bobs[1].Page("/revenue/now"));
            }
            // The shared site outlives this test, so its original grants are written back for the
            // other tests.
            _site.Write("permissions.json", granted);
        }

        [Fact]
        public void ErrorPagesAnswerUnknownUrlsFailingActionsAndAjax()
        {
            var browser = new Browser();
            var missing = browser.Get("/no/such/page/here");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("Not found", Browser.Text(missing));

            // Without a status code, the errors route answers 500 with the error page.
            var failing = browser.Get("/errors");
            Assert.Equal(HttpStatusCode.InternalServerError, failing.StatusCode);
            Assert.Contains("<h1>Error</h1>", Browser.Text(failing));

            var ajax = browser.Get("/no/such/page/here", "X-Requested-With", "XMLHttpRequest");
            Assert.Equal(HttpStatusCode.NotFound, ajax.StatusCode);
            Assert.Equal("System.Web.HttpException", (string)JToken.Parse(Browser.Text(ajax))["ClassName"]);

            var status = browser.Get("/errors?statusCode=418");
            Assert.Equal(418, (int)status.StatusCode);
            Assert.Contains("Error 418", Browser.Text(status));

            var denied = browser.Get("/Shared/PermissionDenied");
            Assert.Equal(HttpStatusCode.Forbidden, denied.StatusCode);
            Assert.Contains("Permission denied", Browser.Text(denied));
        }
    }
}
