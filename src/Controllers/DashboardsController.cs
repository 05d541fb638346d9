/*
 * Serves the revenue dashboard pages under the "revenue" route prefix, and each action is gated by
 * a dashboard permission attribute. Most actions fill ViewBag entries that the views read, such as
 * default page and controller, filter switcher options and titles. They then return either an
 * empty view or a model from a singleton workflow. Historical turns a range name into a period,
 * loads data for it and derives per-hour and per-minute rates from the per-day figure.
 */
using DraririxKernel;
using DraririxKernel.Extensions;
using DraririxKernel.Web;
using DraririxKernel.Web.MVC;
using Autofac;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Now.Entities;
using Now.Web.Models;
using Now.Web.Services;
using Now.Business;


namespace Now.Web.Controllers
{
    [RoutePrefix("revenue"), HandleError, Compress, ServerStamp, HttpsRequired]
    public class DashboardsController : DraririxSale.Web.MVC.BaseController
    {

        [AllowAnonymous]
        public ActionResult BrowserRedirect(string returnUrl)
        {
            // The target controller comes from route data rather than the query string, and `as
            // string` yields null when the value is missing or is not a string.
            var controller = RouteData.Values["redirectToController"] as string;

            return new RedirectToRouteResult("Default", new RouteValueDictionary(new
            {
                controller = controller,
                action = MvcHelper.LandingPage,
                returnUrl = returnUrl
            }));
        }

        [Route("now"), Permission(DashboardPermissions.RevenueNow)]
        public ActionResult Now()
        {
            ViewBag.DefaultPage = "Revenue";
            ViewBag.DefaultController = "Dashboards";

            return View(global::Now.Business.WorkFlows.DashboardsWorkflow.Instance.GetNowModel());
        }

        [Route("invoices"), Permission(DashboardPermissions.RevenueNow)]
        public ActionResult Invoices()
        {
            ViewBag.DefaultPage = "Revenue";
            ViewBag.DefaultController = "Dashboards";

            // Each switcher takes a label, a URL into Historical's for/{rangeName} route and a
            // key. The non-breaking space keeps the two-word labels on one line.
            ViewBag.FilterOptions = new List<SwitcherModel> {
                new SwitcherModel("Today", "/revenue/for/today", "today"),
                new SwitcherModel("This" + SpecialSymbols.NBSP + "Month", "/revenue/for/thisMonth", "thisMonth"),
                new SwitcherModel("Last" + SpecialSymbols.NBSP + "Month", "/revenue/for/lastMonth", "lastMonth") };

            return View(RevenueWorkflow.Instance.GetRevenues());
        }

        /// <summary>
        /// The "~/" route ignores the prefix, so this action also answers the site root.
        /// </summary>
        [Route("sales"), Route("~/"), Permission(DashboardPermissions.RevenueSales)]
        public ActionResult Sales()
        {
            ViewBag.DefaultPage = "Revenue";
            ViewBag.DefaultController = "Dashboards";
            return View();
        }

        [Route("{country?}"), Permission(DashboardPermissions.RevenueWeekly)]
        public ActionResult Revenue(string country)
        {
            // When the optional segment is omitted, CurrentCountryID stays unset for the view.
            if (country != null)
                ViewBag.CurrentCountryID = country;
            return View();
        }

        [Route("for/{rangeName}"), Permission(DashboardPermissions.RevenueNow)]
        public ActionResult Historical(string rangeName)
        {
            var periodType = PeriodsHelper.GetPeriodTypeByRangeName(rangeName);

            ViewBag.Title = periodType.GetDisplayName();
            ViewBag.Mode = periodType.ToString();

            var period = DraririxKernel.Date.Period.GetPeriod(periodType, false);

            var data = RevenueWorkflow.Instance.GetHistorical(period);
            // Per-hour and per-minute rates divide PerDay by the period length. For example, a
            // PerDay of 4800 over 24 hours gives 200 per hour and 3.33 per minute. The length must
            // be non-zero because decimal division by zero throws.
            data.Now.PerHour = data.Now.PerDay / (decimal)period.Length.TotalHours;
            data.Now.PerMinute = data.Now.PerDay / (decimal)period.Length.TotalMinutes;

            return View(data);
        }

        [Route("overview/{period?}"), Permission(DashboardPermissions.RevenueOverview)]
        public ActionResult Overview(string period, string cohort)
        {
            ViewBag.DefaultPage = MvcHelper.LandingPage;
            ViewBag.DefaultController = MvcHelper.LandingController;
            ViewBag.Cohort = cohort ?? "";
            // A missing period falls back to "today", which matches the key of the first switcher
            // option below.
            ViewBag.Period = period ?? "today";
            ViewBag.FilterOptions = new List<SwitcherModel>{
                new SwitcherModel("Today", "/revenue/overview", "today"),
                new SwitcherModel("Yesterday", "/revenue/overview/Yesterday", "yesterday"),
                new SwitcherModel("This Month", "/revenue/overview/ThisMonth", "thismonth") };

            return View();
        }
    }

}
