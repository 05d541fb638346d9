namespace Now.Web.Controllers
{
    using System.Web.Mvc;
    using System.Web.Routing;

    using DraririxKernel;
    using DraririxKernel.Date;
    using DraririxKernel.Web.MVC;

    using Business;
    using Entities;

    using Services;

    using DraririxSale.Web.MVC;

    /// <summary>
    /// The Distribution Center controller class</summary>
    [ServerStamp]
    [Compress]
    [HttpsRequired]
    [HandleError]
    public class DistributionCenterController : BaseController
    {
        #region REDIRECTION
        /// <summary>
        /// Method to redirect to the controller depending on device</summary>
        /// <param name="returnUrl">
        /// The return URL.</param>
        /// <returns>
        /// The <see cref="ActionResult"/>.</returns>
        [AllowAnonymous]
        public ActionResult BrowserRedirect(string returnUrl)
        {
            // The target controller comes from the route definition's "redirectToController"
            // value, not from the request. If the route does not set it, the value is null and the
            // redirect carries no controller value of its own.
            string controller = RouteData.Values["redirectToController"] as string;

            // Redirects through the "Default" route to the landing action of the chosen
            // controller. The original returnUrl is passed on unchanged so the landing page can
            // send the visitor back afterwards.
            return new RedirectToRouteResult(
                "Default", 
                new RouteValueDictionary(new { controller = controller, action = MvcHelper.LandingPage, returnUrl = returnUrl }));
        }
        #endregion
        #region RECEIVING STATISTICS
        /// <summary>
        /// The DC dispatch statistics.</summary>
        /// <param name="interval">
        /// The <see cref="string"/> interval.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcDispatchStatistics(string interval)
        {
            // Every statistics page sets "instant" as its default page under this controller. The
            // four statistics actions differ only in the view name they render.
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "DistributionCenter";
            // A null or empty interval falls back to "week", so the page always opens on a weekly
            // chart when no interval is given in the request.
            ViewBag.ChartTimeInterval = string.IsNullOrEmpty(interval) ? "week" : interval;
            return View("DcDispatchStatistics");
        }

        /// <summary>
        /// The DC Picking statistics.</summary>
        /// <param name="interval">
        /// The <see cref="string"/> interval.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcPickingStatistics(string interval)
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "DistributionCenter";
            ViewBag.ChartTimeInterval = string.IsNullOrEmpty(interval) ? "week" : interval;
            return View("DcPickingStatistics");
        }

        /// <summary>
        /// The DC Picking Durations.</summary>
        /// <param name="interval">
        /// The <see cref="string"/> interval.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcPickingTimeStatistics(string interval)
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "DistributionCenter";
            ViewBag.ChartTimeInterval = string.IsNullOrEmpty(interval) ? "week" : interval;
            return View("DcPickingTimeStatistics");
        }

        /// <summary>
        /// The DC receiving statistics.</summary>
        /// <param name="interval">
        /// The <see cref="string"/> interval.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcReceivingStatistics(string interval)
        {
            ViewBag.DefaultPage = "instant";
            ViewBag.DefaultController = "DistributionCenter";
            ViewBag.ChartTimeInterval = string.IsNullOrEmpty(interval) ? "week" : interval;
            return View("DcReceivingStatistics");
        }
        #endregion

        #region DISPATCH NOW
        /// <summary>
        /// The dc now.</summary>
        /// <param name="locationCode">
        /// The Location code.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcNow(string locationCode)
        {
            ViewBag.DefaultPage = "DcNow";
            ViewBag.DefaultController = "DistributionCenter";
            // The live view is always fixed to today's period. Only the location code varies, and
            // it is passed to the workflow as received.
            return View(DistributionCenterWorkflow.Instance.GetDistributionCenterData(PeriodTypes.Today, locationCode));
        }

        /// <summary>
        /// The Dc historical.</summary>
        /// <param name="rangeName">
        /// The range name.</param>
        /// <param name="locationCode">
        /// The location code.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcHistorical(string rangeName, string locationCode)
        {
            // The range name is mapped to a period here. The title, the mode and the data query
            // all use this same period, so the heading always matches the figures shown.
            PeriodTypes period = PeriodsHelper.GetPeriodTypeByRangeName(rangeName);
            ViewBag.Title = period.ToString();
            ViewBag.Mode = period.ToString();
            ViewBag.LocationCode = locationCode;

            // Unlike DcNow, the historical views set no DefaultPage or DefaultController. Instead
            // they expose the location code through ViewBag so the view can use it.
            DistributionCenterSummary data = DistributionCenterWorkflow.Instance.GetDistributionCenterData(period, 
                locationCode);
            return View(data);
        }

        /// <summary>
        /// Receiving dc now.</summary>
        /// <param name="locationCode">
        /// The Location code.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcReceivingNow(string locationCode)
        {
            ViewBag.DefaultPage = "DcReceivingNow";
            ViewBag.DefaultController = "DistributionCenter";
            // Same pattern as DcNow, but it fetches the receiving summary instead of the general
            // one.
            return View(DistributionCenterWorkflow.Instance.GetDistributionCenterReceivingData(PeriodTypes.Today, 
                locationCode));
        }

        /// <summary>
        /// The Dc receiving historical.</summary>
        /// <param name="rangeName">
        /// The range name.</param>
        /// <param name="locationCode">
        /// The location code.</param>
        /// <returns>
        /// The <see cref="ActionResult"/></returns>
        [Permission(DashboardPermissions.DistributionCenter)]
        public ActionResult DcReceivingHistorical(string rangeName, string locationCode)
        {
            // Same range mapping as DcHistorical, here applied to the receiving summary.
            PeriodTypes period = PeriodsHelper.GetPeriodTypeByRangeName(rangeName);
            ViewBag.Title = period.ToString();
            ViewBag.Mode = period.ToString();
            ViewBag.LocationCode = locationCode;

            DistributionCenterReceivingSummary data =
                DistributionCenterWorkflow.Instance.GetDistributionCenterReceivingData(period, locationCode);
            return View(data);
        }
        #endregion
    }
}
