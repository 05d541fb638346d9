/*
 * Serves the measure dashboard pages under the "measure" route prefix. Each action fills ViewBag
 * with menu, filter, link and period-switcher settings, then renders a view. The Live and Buyers
 * summary actions share one method and reuse the "Summary" view. The three flash actions reuse the
 * "Flash" view and build their previous, current and next week links through GetPeriodsFilter,
 * which also writes the selected week and year into ViewBag.
 */
using DraririxKernel;
using DraririxKernel.Extensions;
using DraririxKernel.Globalization;
using DraririxKernel.Web;
using DraririxKernel.Web.MVC;
using DraririxSale.Authentication;
using DraririxSale.Web.MVC;
using Now.Entities;
using Now.Entities.Measure;
using Now.Web.Models;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Now.Web.Services;
using DraririxKernel.Services;
using DraririxKernel.Services.SignalR;

namespace Now.Web.Controllers
{
    [ServerStamp]
    [HandleError]
    [HttpsRequired]
    [Compress]
    [RoutePrefix("measure")]
    public class MeasureController : BaseController
    {
        [Route("summary/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)?}")]
        [Permission(DashboardPermissions.MeasureSummary)]
        public ActionResult Summary(MeasureSummaryPeriods? period)
        {
            // The period route segment is optional, so a request to measure/summary with no period
            // shows the weekly summary.
            period = period ?? MeasureSummaryPeriods.Week;
            ViewBag.CurrentPeriod = period;

            ViewBag.LeftMenuType = "summary";
            ViewBag.FilterType = "filter";

            ViewBag.ContentType = "summary/";
            ViewBag.LinkType = "summary";
            ViewBag.UrlParceRegex = @"\/*measure\/summary\/*";

            ViewBag.PeriodSwitcherFilter = "{2}";

            ViewBag.IsCsv = true;

            return View();
        }

        [Route("summary/live/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)?}")]
        [Permission(DashboardPermissions.MeasureSummaryLive)]
        public ActionResult SummaryCommonLive(MeasureSummaryPeriods? period)
        {
            return SummaryCommon(MeasureSummaryType.Live, period);
        }
        [Route("summary/buyers/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)?}")]
        [Permission(DashboardPermissions.MeasureSummaryBuyers)]
        public ActionResult SummaryCommonBuyers(MeasureSummaryPeriods? period)
        {
            return SummaryCommon(MeasureSummaryType.Buyers, period);
        }


        /// <summary>
        /// Used by both the live and buyers summary actions. It renders the same "Summary" view as
        /// Summary but with the "summaryCommon" menu and the common filter. Any viewType other than
        /// Live or Buyers leaves ContentType, LinkType and UrlParceRegex unset.
        /// </summary>
        private ActionResult SummaryCommon(MeasureSummaryType viewType, MeasureSummaryPeriods? period)
        {
            ViewBag.LeftMenuType = "summaryCommon";

            ViewBag.FilterType = "filter/common";

            // Uses "{3}" where Summary uses "{2}", and these URLs have one more path segment
            // (summary/live or summary/buyers).
            ViewBag.PeriodSwitcherFilter = "{3}";

            if (viewType == MeasureSummaryType.Live)
            {
                ViewBag.ContentType = "summary/common/live/";
                ViewBag.LinkType = "summary/live";
                ViewBag.UrlParceRegex = @"\/*measure\/summary\/live\/*";
            }
            else if (viewType == MeasureSummaryType.Buyers)
            {
                ViewBag.ContentType = "summary/common/buyers/";
                ViewBag.LinkType = "summary/buyers";
                ViewBag.UrlParceRegex = @"\/*measure\/summary\/buyers\/*";

            }

            // Defaults the same way as Summary: a missing period becomes Week.
            ViewBag.CurrentPeriod = period ?? MeasureSummaryPeriods.Week;


            // The view is named explicitly because View() with no name would look for a view named
            // after the calling action, such as SummaryCommonLive.
            return View("Summary");
        }


        /// <summary>
        /// Both segments are optional. When a year is given it must be 2007 or later, and when a
        /// week is given it must be 1 to 53, or the route does not match.
        /// </summary>
        [Route("flash/{year:int:min(2007)?}/{week:int:min(1):max(53)?}")]
        [Permission(Services.DashboardPermissions.MeasureFlash)]
        public ActionResult Flash(int? year, int? week)
        {
            ViewBag.Link = "flash/";

            ViewBag.LeftMenuType = "summary";
            ViewBag.FilterType = "filter";

            ViewBag.PeriodSwitcherFilter = "{2}/{3}";

            // The placeholders {0} and {1} in the URL template receive the year and the week, in
            // that order.
            ViewBag.FilterOptions = GetPeriodsFilter(year, week, "/measure/flash/{0}/{1}");

            return View();
        }

        [Route("flash/live/{year:int:min(2007)?}/{week:int:min(1):max(53)?}")]
        [Permission(Services.DashboardPermissions.MeasureFlashLive)]
        public ActionResult FlashLive(int? year, int? week)
        {
            ViewBag.Link = "flash/live/";

            ViewBag.LeftMenuType = "summaryCommon";
            ViewBag.FilterType = "filter/common";

            ViewBag.PeriodSwitcherFilter = "{3}/{4}";

            ViewBag.FilterOptions = GetPeriodsFilter(year, week, "/measure/flash/live/{0}/{1}");

            // Shares the Flash view with Flash. It differs only in the link prefix, the menu and
            // filter types, and a switcher format shifted one segment.
            return View("Flash");
        }

        [Route("flash/buyers/{year:int:min(2007)?}/{week:int:min(1):max(53)?}")]
        [Permission(Services.DashboardPermissions.MeasureFlashBuyers)]
        public ActionResult FlashBuyers(int? year, int? week)
        {
            ViewBag.Link = "flash/buyers/";

            ViewBag.LeftMenuType = "summaryCommon";
            ViewBag.FilterType = "filter/common";

            ViewBag.PeriodSwitcherFilter = "{3}/{4}";

            ViewBag.FilterOptions = GetPeriodsFilter(year, week, "/measure/flash/buyers/{0}/{1}");

            return View("Flash");
        }

        [Route("Csv")]
        [Permission(Services.DashboardPermissions.Administration)]
        public ActionResult Csv()
        {
            return View();
        }


        /// <summary>
        /// Fills in a missing year or week from today's date, then finds the neighbouring weeks.
        /// The week rolls over at the year boundary: with week 1 of year Y, the previous link
        /// points to week 53 of Y-1. With week 53 of Y, the next link points to week 1 of Y+1.
        /// Otherwise the year stays the same.
        /// </summary>
        private List<SwitcherModel> GetPeriodsFilter(int? year, int? week, string urlFormat)
        {
            var now = DateTime.Today;
            week = week ?? now.GetWeekOfYear();
            year = year ?? now.Year;

            int? prevWeek = week - 1;
            int? nextWeek = week + 1;

            int? prevWeekYear = year;
            int? nextWeekYear = year;

            if (prevWeek < 1)
            {
                prevWeek = 53;
                -- prevWeekYear;
            }

            if (nextWeek > 53)
            {
                nextWeek = 1;
                ++ nextWeekYear;
            }

            nextWeek = (nextWeek > 53 ? 1 : nextWeek);

   

            // Stored for the view so it can mark the selected period; the values here are after
            // defaults have been applied.
            ViewBag.CurrentSelectionWeek = week;
            ViewBag.CurrentSelectionYear = year;

            List<SwitcherModel> filterOptions = new List<SwitcherModel>();

            filterOptions.Add(new SwitcherModel("<Prev Week", urlFormat.F(prevWeekYear, prevWeek), prevWeek.ToString()));
            // The "Current Week" link is always built from today's date, whatever year and week
            // were requested.
            filterOptions.Add(new SwitcherModel("Current Week", urlFormat.F(now.Year, now.GetWeekOfYear()), now.GetWeekOfYear().ToString()));
            filterOptions.Add(new SwitcherModel("Next Week>", urlFormat.F(nextWeekYear, nextWeek), nextWeek.ToString()));

            return filterOptions;
        }

    }
}
