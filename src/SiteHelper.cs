/*
 * View helpers that return a CSS class for a margin value and an antiforgery token pair.
 */
using System.Web.Helpers;

namespace Now.Web
{
    public static class SiteHelper
    {
        public static string GetMarginColor(int margin)
        {
            if (margin >= 30)
                return "st-table-cell__green";

            // 30 and above is green, 15 to 29 is yellow, and anything lower, negatives included,
            // is red.
            if (margin < 30 && margin >= 15)
                {
                    return "st-table-cell__yellow";
                }
                return "st-table-cell__red";
            
        }

        public static string TokenHeaderValue() {
		    string cookieToken, formToken;
		    // A null old cookie token makes GetTokens issue a fresh pair, which is joined as
		    // cookie:form.
		    AntiForgery.GetTokens(null, out cookieToken, out formToken);
		    return cookieToken + ":" + formToken;
	    }
    }
}
