/*
 * Checks the recommendation settings and figures APIs against the site's seeded data files, and
 * checks that the RevenueSales-only user is refused.
 */
using System.Net;
using Xunit;

namespace Now.Web.Tests
{
    [Collection("Site")]
    public class RecommendationsTests
    {
        [Fact]
        public void ApiGivesTheConsumersSetUpAndTheFigures()
        {
            var ann = Browser.SignedIn("ann");
            Assert.Equal("[{\"Consumer\":\"basket\",\"Enabled\":true,\"Algorithm\":\"similar-items\",\"MaxItems\":4}]",
                         ann.Json("/api/recommendations/settings").ToString(Newtonsoft.Json.Formatting.None));
            var figures = ann.Json("/api/recommendations")[0];
            // The figures are today's row of the recommendations file: 700 shown, 35 clicked, 9
            // ordered.
            Assert.Equal("basket:700:35:9", figures["Consumer"] + ":" + figures["Shown"] + ":" + figures["Clicked"] + ":" + figures["Ordered"]);
            Assert.Equal(HttpStatusCode.Forbidden, Browser.SignedIn("bob").Get("/api/recommendations").StatusCode);
        }
    }
}
