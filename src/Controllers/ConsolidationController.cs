/*
 * MVC controller for the consolidation dashboard pages under the "consolidation" URL prefix. Index
 * and LocationNumbers both pull dispatched-order stats from ConsolidationWorkflow.Instance and
 * render different views with that model. Statistics renders without a model and passes its
 * interval options through ViewBag. BrowserRedirect sends the browser to the landing page of a
 * controller named in route data.
 */
using Now.Business;
using Now.Entities;
using Now.Web.Models;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Routing;
using DraririxKernel.Extensions;
using DraririxKernel.Web.MVC;
using DraririxSale.Web.MVC;
using Now.Web.Services;

namespace Now.Web.Controllers
{
    [Compress]
    [HandleError]
    [HttpsRequired]
    [RoutePrefix("consolidation")]
    [ServerStamp]
    public class ConsolidationController : BaseController
    {
        [AllowAnonymous]
        public ActionResult BrowserRedirect(string returnUrl)
        {
            // The as cast yields null rather than throwing when the key is missing or not a
            // string.
            string controller = RouteData.Values["redirectToController"] as string;
            // returnUrl is carried along as a route value so the landing action can receive it.
            return
                RedirectToRoute("Default",
                    new RouteValueDictionary(new {controller, action = MvcHelper.LandingPage, returnUrl}));
        }

        [Permission(DashboardPermissions.Consolidation)]
        [Route]
        public ActionResult Index()
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "Consolidation";
            var consolidationWorkflow = ConsolidationWorkflow.Instance;
            var dispatchedOrders = consolidationWorkflow.GetDispatchedOrdersStats();
            return View("Instant", dispatchedOrders);
        }

        /// <summary>
        /// The catch-all {rangeName} route does not swallow "statistics/...": attribute routing
        /// ranks literal segments above parameters.
        /// </summary>
        [Permission(DashboardPermissions.ConsolidationLocation)]
        [Route("{rangeName}")]
        public ActionResult LocationNumbers(string rangeName)
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "Consolidation";
            ViewBag.RangeName = rangeName;
            var consolidationWorkflow = ConsolidationWorkflow.Instance;
            var dispatchedOrders = consolidationWorkflow.GetDispatchedOrdersStats();
            return View("LocationNumbers", dispatchedOrders);
        }

        [Permission(DashboardPermissions.ConsolidationStatistic)]
        [Route("statistics/{interval?}")]
        public ActionResult Statistics(string interval)
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "Consolidation";
            ViewBag.FilterOptions = new List<SwitcherModel>
            {
                new SwitcherModel("Day", "/consolidation/statistics/day", "day", true),
                new SwitcherModel("Week", "/consolidation/statistics/week", "week"),
            };
            // A missing or blank interval falls back to "day". Any other value is only lowercased,
            // so "WEEK" becomes "week".
            ViewBag.ChartTimeInterval = (interval.IsNullOrTrimEmpty()) ? "day" : interval.ToLower();
            return View("Statistics");
        }
    }
}
