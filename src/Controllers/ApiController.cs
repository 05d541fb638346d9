/*
 * Serves the dashboard's JSON endpoints under the "api" prefix: menus, measure summaries and flash
 * reports, revenue figures, consolidation statistics, recommendations, a measure CSV upload and a
 * login call. Most actions turn route or query values into a filter, date or period and pass them
 * to a singleton workflow, then serialize the result with JsonNet or, in two revenue actions, with
 * MVC's Json. Most GET actions are output-cached for a fixed period, and most actions require a
 * dashboard permission. The upload action replaces the application value "MeasureKey", the same
 * name several cached measure endpoints use as VaryByCustom. Login checks credentials through the
 * injected login service, then reissues the forms-authentication cookie with the user's details
 * and permission numbers stored as JSON in the ticket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using DraririxKernel;
using DraririxKernel.Authentication;
using DraririxKernel.Date;
using DraririxKernel.Extensions;
using DraririxKernel.Globalization;
using DraririxKernel.Web.MVC;
using Now.Business;
using Now.Business.WorkFlows;
using Now.Entities;
using Now.Entities.Measure;
using Now.Repositories.DC;
using Now.Web.JsonNet;
using Now.Web.Models;
using Now.Web.Services;
using DraririxSale.Authentication;

namespace Now.Web.Controllers
{
    /// <summary>
    /// Every route below is relative to "api", so the "mainmenu" route is reached at api/mainmenu.
    /// </summary>
    [RoutePrefix("api")]
    [ServerStamp,
     HandleError,
     HttpsRequired,
     Compress]
    public class ApiController : JsonNetController
    {
        /// <summary>
        /// Resolved once, when the class is first used, from the id in app settings, and shared by
        /// all instances; the revenue actions compute their periods in this zone, not the server's
        /// local one. An id the machine does not know makes FindSystemTimeZoneById throw, which
        /// surfaces as a type-initialization failure for the whole controller.
        /// </summary>
        private static readonly TimeZoneInfo TimeZone = TimeZoneInfo.FindSystemTimeZoneById(NowWebConfig.TimeZone(DraririxConfig.AppSettings));

        private readonly ILoginService _loginService;
        private readonly IPermissionProvider _permissionProvider;

        /// <summary>
        /// Both services come in through the constructor. Login later casts the permission provider
        /// to DashboardsPermissionService; if another implementation is supplied, that cast throws
        /// and Login answers with its exception message.
        /// </summary>
        public ApiController(ILoginService loginService,
                             IPermissionProvider userPermissionService)
        {
            _loginService = loginService;
            _permissionProvider = userPermissionService;
        }

        #region API methods

        [Route("mainmenu"), HttpGet]
        public ActionResult MainMenu()
        {
            // Unlike the left menu, this action has no OutputCache attribute, so the workflow is
            // asked on every request.
            return JsonNet(ApiWorkflow.Instance.GetMainMenu());
        }

        [Route("leftmenu/{controllerName}/{viewName}"), HttpGet,
         OutputCache(Duration = OutputCachePeriods.Week, VaryByParam = "*")]
        public ActionResult LeftMenu(string controllerName, string viewName)
        {
            // Joins the two route segments into a path such as "Measure/Summary" for the workflow;
            // the week-long cache varies on all parameters, so each controller and view pair gets
            // its own entry.
            var viewPath = controllerName + "/" + viewName;
            return JsonNet(ApiWorkflow.Instance.GetLeftMenu(viewPath));
        }

        #region Measure

        /// <summary>
        /// Besides every parameter, the cache varies on the custom key "MeasureKey", the
        /// application value UploadMeasureCsv replaces after it loads new files.
        /// </summary>
        [Route("measure/summary/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)}/{filter?}"), HttpGet,
         Permission(DashboardPermissions.MeasureSummary),
         OutputCache(Duration = OutputCachePeriods.Week, VaryByParam = "*", VaryByCustom = "MeasureKey")]
        public ActionResult GetMeasureSummary(MeasureSummaryPeriods period, string filter,
                                              string region,
                                              string site,
                                              string stockLocation,
                                              string stockType,
                                              string team,
                                              string teamCountry)
        {
            // Each value is URL-decoded once more, so one that still arrives percent-encoded, such
            // as "West%20Europe", reaches the workflow as "West Europe"; a parameter absent from
            // the request stays null.
            var columns = new MeasureObjectFilter
            {
                Region = HttpUtility.UrlDecode(region), 
                Site = HttpUtility.UrlDecode(site), 
                StockLocation = HttpUtility.UrlDecode(stockLocation),
                StockType = HttpUtility.UrlDecode(stockType), 
                Team = HttpUtility.UrlDecode(team), 
                TeamCountry = HttpUtility.UrlDecode(teamCountry)
            };
            // The summary is computed as of today, as the live and buyers summaries below are.
            return JsonNet(MeasureWorkflow.Instance.GetSummary(period, filter, DateTime.Today, columns));
        }

        [Route("measure/summary/common/live/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)}/{filter?}"),
         HttpGet,
         Permission(DashboardPermissions.MeasureSummaryLive),
         OutputCache(Duration = OutputCachePeriods.Hour, VaryByParam = "*")]
        public ActionResult GetCommonMeasureSummaryLive(MeasureSummaryPeriods period, string filter,
                                                        string region,
                                                        string site,
                                                        string stockLocation,
                                                        string stockType,
                                                        string team,
                                                        string teamCountry)
        {
            // Built the same way as in GetMeasureSummary; this action and the buyers one differ
            // only in the permission and the budget type they pass.
            var columns = new MeasureObjectFilter
                          {
                              Region = HttpUtility.UrlDecode(region),
                              Site = HttpUtility.UrlDecode(site),
                              StockLocation = HttpUtility.UrlDecode(stockLocation),
                              StockType = HttpUtility.UrlDecode(stockType),
                              Team = HttpUtility.UrlDecode(team),
                              TeamCountry = HttpUtility.UrlDecode(teamCountry)
                          };
            // Goes to MeasureServiceWorkflow rather than MeasureWorkflow and is cached for an hour
            // without the "MeasureKey" variation, so an upload does not change its cache key.
            return JsonNet(MeasureServiceWorkflow.Instance.GetSummary(period, filter, DateTime.Today, columns, MeasureBudgetTypes.DraririxSale));
        }

        [Route("measure/summary/common/buyers/{period:enum(Now.Entities.Measure.MeasureSummaryPeriods)}/{filter?}"),
         HttpGet,
         Permission(DashboardPermissions.MeasureSummaryBuyers),
         OutputCache(Duration = OutputCachePeriods.Hour, VaryByParam = "*")]
        public ActionResult GetCommonMeasureSummaryBuyers(MeasureSummaryPeriods period, string filter,
                                                          string region,
                                                          string site,
                                                          string stockLocation,
                                                          string stockType,
                                                          string team,
                                                          string teamCountry)
        {
            var columns = new MeasureObjectFilter
                          {
                              Region = HttpUtility.UrlDecode(region),
                              Site = HttpUtility.UrlDecode(site),
                              StockLocation = HttpUtility.UrlDecode(stockLocation),
                              StockType = HttpUtility.UrlDecode(stockType),
                              Team = HttpUtility.UrlDecode(team),
                              TeamCountry = HttpUtility.UrlDecode(teamCountry)
                          };
            // Same call as the live summary, with the BuyersBoard budget type instead of
            // DraririxSale.
            return JsonNet(MeasureServiceWorkflow.Instance.GetSummary(period, filter, DateTime.Today, columns, MeasureBudgetTypes.BuyersBoard));
        }

        [Route("measure/summary/filter"), HttpGet,
         OutputCache(Duration = OutputCachePeriods.Week, VaryByParam = "*", VaryByCustom = "MeasureKey")]
        public ActionResult GetMeasureSummaryFilter()
        {
            // Needs no permission attribute, and like the summary its week-long cache also varies
            // on "MeasureKey".
            return JsonNet(MeasureWorkflow.Instance.GetSummaryFilter());
        }

        [Route("measure/summary/filter/common"), HttpGet,
         OutputCache(Duration = OutputCachePeriods.Hour, VaryByParam = "*")]
        public ActionResult GetCommonMeasureSummaryFilters()
        {
            // Hourly cache with no custom key, matching the common summary endpoints that use
            // these filters.
            return JsonNet(MeasureServiceWorkflow.Instance.GetFilters());
        }

        /// <summary>
        /// The route only matches a year of 2007 or later and a week from 1 to 53; both segments
        /// are optional, and a value outside these ranges makes the route not match rather than
        /// reach the action.
        /// </summary>
        [Route("measure/flash/{year:int:min(2007)?}/{week:int:min(1):max(53)?}"), HttpGet,
         Permission(DashboardPermissions.MeasureFlash),
         OutputCache(Duration = OutputCachePeriods.Week, VaryByParam = "*", VaryByCustom = "MeasureKey")]
        public ActionResult GetMeasureFlash(int? year, int? week, string filter,
                                            string region,
                                            string site,
                                            string stockLocation,
                                            string stockType,
                                            string team,
                                            string teamCountry)
        {
            var columns = new MeasureObjectFilter
                          {
                              Region = HttpUtility.UrlDecode(region),
                              Site = HttpUtility.UrlDecode(site),
                              StockLocation = HttpUtility.UrlDecode(stockLocation),
                              StockType = HttpUtility.UrlDecode(stockType),
                              Team = HttpUtility.UrlDecode(team),
                              TeamCountry = HttpUtility.UrlDecode(teamCountry)
                          };
            var today = DateTime.Today;
            // Missing values fall back independently to today's year and the week GetWeekOfYear
            // gives for today; for example, measure/flash/2020 asks for the current week number
            // but in 2020.
            return JsonNet(MeasureWorkflow.Instance.GetFlash(year ?? today.Year, week ?? today.GetWeekOfYear(), filter, columns));
        }

        [Route("measure/flash/live/{year:int:min(2007)?}/{week:int:min(1):max(53)?}"),
         HttpGet,
         Permission(DashboardPermissions.MeasureFlashLive),
         OutputCache(Duration = OutputCachePeriods.Hour, VaryByParam = "*")]
        public ActionResult GetMeasureFlashLive(int? year, int? week, string filter,
                                                string region,
                                                string site,
                                                string stockLocation,
                                                string stockType,
                                                string team,
                                                string teamCountry
                                                )
        {
            var columns = new MeasureObjectFilter
            {
                Region = HttpUtility.UrlDecode(region),
                Site = HttpUtility.UrlDecode(site),
                StockLocation = HttpUtility.UrlDecode(stockLocation),
                StockType = HttpUtility.UrlDecode(stockType),
                Team = HttpUtility.UrlDecode(team),
                TeamCountry = HttpUtility.UrlDecode(teamCountry)
            };
            var today = DateTime.Today;
            // Unlike MeasureWorkflow.GetFlash, this call also receives today's date as a separate
            // argument, besides the resolved year and week and the DraririxSale budget type.
            return JsonNet(
                MeasureServiceWorkflow.Instance.GetFlash(year ?? today.Year, week ?? today.GetWeekOfYear(), filter,
                                                         DateTime.Today, columns, MeasureBudgetTypes.DraririxSale)
                );
        }

        [Route("measure/flash/buyers/{year:int:min(2007)?}/{week:int:min(1):max(53)?}"),
         HttpGet,
         Permission(DashboardPermissions.MeasureFlashBuyers),
         OutputCache(Duration = OutputCachePeriods.Hour, VaryByParam = "*")]
        public ActionResult GetMeasureFlashBuyers(int? year, int? week, string filter,
                                                string region,
                                                string site,
                                                string stockLocation,
                                                string stockType,
                                                string team,
                                                string teamCountry
                                                )
        {
            var columns = new MeasureObjectFilter
            {
                Region = HttpUtility.UrlDecode(region),
                Site = HttpUtility.UrlDecode(site),
                StockLocation = HttpUtility.UrlDecode(stockLocation),
                StockType = HttpUtility.UrlDecode(stockType),
                Team = HttpUtility.UrlDecode(team),
                TeamCountry = HttpUtility.UrlDecode(teamCountry)
            };
            var today = DateTime.Today;
            // Identical to GetMeasureFlashLive apart from the BuyersBoard budget type and the
            // buyers permission.
            return JsonNet(
                MeasureServiceWorkflow.Instance.GetFlash(year ?? today.Year, week ?? today.GetWeekOfYear(), filter,
                                                         DateTime.Today, columns, MeasureBudgetTypes.BuyersBoard)
                );
        }

        #endregion

        #region Revenue

        [Route("revenue/weeks/{countryID?}"), HttpGet,
         Permission(DashboardPermissions.RevenueWeekly),
         OutputCache(Duration = OutputCachePeriods.TenMinutes, VaryByParam = "*")]
        public ActionResult GetRevenueWeeks(string countryID)
        {
            // Serialized with MVC's Json rather than JsonNet; AllowGet is required because MVC's
            // Json result refuses GET requests without it. countryID is null when the optional
            // segment is left out, and the result is cached for ten minutes.
            return Json(RevenueWorkflow.Instance.GetRevenueSeries(countryID), JsonRequestBehavior.AllowGet);
        }

        [Route("revenue/overview/countries"), HttpGet,
         Permission(DashboardPermissions.RevenueOverview),
         OutputCache(Duration = OutputCachePeriods.Minute, VaryByParam = "*")]
        public ActionResult GetRevenueOverviewCountries(string period)
        {
            // The period name from the query string is mapped to a period type, then to a concrete
            // Period computed in the configured time zone; the one-minute cache keeps a
            // current-day style period at most a minute stale.
            var periodType = PeriodsHelper.GetPeriodTypeByRangeName(period);
            var selectedPeriod = Period.GetPeriod(periodType, TimeZone);

            return JsonNet(RevenueServiceWorkflow.Instance.GetCountriesOverall(selectedPeriod));
        }

        [Route("revenue/overview/sales"), HttpGet,
         Permission(DashboardPermissions.RevenueOverview),
         OutputCache(Duration = OutputCachePeriods.Minute, VaryByParam = "*")]
        public ActionResult GetRevenueOverviewSales(string period)
        {
            var periodType = PeriodsHelper.GetPeriodTypeByRangeName(period);
            var selectedPeriod = Period.GetPeriod(periodType, TimeZone);

            // Same workflow call as GetRevenueSales; the two endpoints differ only in serializer
            // (MVC Json here, JsonNet there) and permission.
            return Json(RevenueServiceWorkflow.Instance.GetSalesOverall(selectedPeriod), JsonRequestBehavior.AllowGet);
        }

        [Route("revenue/sales"), HttpGet,
         Permission(DashboardPermissions.RevenueSales),
         OutputCache(Duration = OutputCachePeriods.Minute, VaryByParam = "*")]
        public ActionResult GetRevenueSales(string period)
        {
            var periodType = PeriodsHelper.GetPeriodTypeByRangeName(period);
            var selectedPeriod = Period.GetPeriod(periodType,TimeZone);

            // Same period resolution as the two overview actions above, serialized with JsonNet.
            return JsonNet(RevenueServiceWorkflow.Instance.GetSalesOverall(selectedPeriod));
        }

        #endregion

        [Route("measure/csv/upload"), HttpPost,
         Permission(DashboardPermissions.Administration)]
        public ActionResult UploadMeasureCsv()
        {
            // The target is the configured folder mapped to disk plus a fixed file name, so each
            // budget upload overwrites the previous file at that path.
            var filename = Path.Combine(Server.MapPath(NowWebConfig.MeasureFileFolder(DraririxConfig.AppSettings)),
                                        NowWebConfig.MeasureBudgetFileName(DraririxConfig.AppSettings));
            // The form field "budgetFile" holds the budget CSV; "actualFile" below holds the
            // actuals, and either may be absent.
            var file = Request.Files["budgetFile"];
            var isLoaded = false;
            // A missing part or one whose file name is blank is skipped, so posting only the
            // actuals file still loads it on its own.
            if (file != null && file.FileName.IsNotNullOrTrimEmpty())
            {
                // The file is written first because LoadBudgetFile is given only the path and
                // reads it from disk.
                file.SaveAs(filename);
                MeasureWorkflow.Instance.LoadBudgetFile(filename);
                isLoaded = true;
            }

            // Same folder, different fixed file name, so budget and actual uploads never overwrite
            // each other.
            filename = Path.Combine(Server.MapPath(NowWebConfig.MeasureFileFolder(DraririxConfig.AppSettings)),
                                    NowWebConfig.MeasureActualFileName(DraririxConfig.AppSettings));
            file = Request.Files["actualFile"];
            if (file != null && file.FileName.IsNotNullOrTrimEmpty())
            {
                file.SaveAs(filename);
                MeasureWorkflow.Instance.LoadActualFile(filename);
                isLoaded = true;
            }

            // A fresh Guid is stored only when at least one file was loaded, giving the
            // "MeasureKey" name a new value; posting no files leaves it unchanged.
            if (isLoaded)
                HttpContext.Application["MeasureKey"] = Guid.NewGuid();
            // The redirect happens whether or not anything was uploaded, so the caller gets no
            // direct signal of which files were loaded.
            return RedirectToAction("Summary", "Measure");
        }

        #region Consolidation
   
        [Route("consolidation/dispatchedOrders/{interval?}"), HttpGet,
         Permission(DashboardPermissions.ConsolidationStatistic),
         OutputCache(Duration = OutputCachePeriods.TenMinutes, VaryByParam = "*")]
        public ActionResult GetDispatchedOrdersByDate(string interval)
        {
            // A null or empty interval becomes "week"; any other value is passed to the workflow
            // unchanged.
            interval = string.IsNullOrEmpty(interval) ? "week" : interval;
            var data = ConsolidationWorkflow.Instance.GetDispatchedOrdersByDate(interval);
            return JsonNet(data);
        }

        #endregion

        #region recommendations

        [Route("recommendations/settings"), HttpGet,
        Permission(DashboardPermissions.RecommendationsSetup),
        OutputCache(Duration = OutputCachePeriods.Minute, VaryByParam = "*")]
        public ActionResult GetRecommendationsSettings()
        {
            // A new repository is created on every uncached call; responses are cached for one
            // minute.
            var repository = new RecommendationSystemRepository();
            return JsonNet(repository.GetConsumersSetUp());
        }

        [Route("recommendations"), HttpGet,
        Permission(DashboardPermissions.Recommendations),
        OutputCache(Duration = OutputCachePeriods.Minute, VaryByParam = "*")]
        public ActionResult GetRecommendations()
        {
            var repository = new RecommendationSystemRepository();
            return JsonNet(repository.GetRecommendationData());
        }

        #endregion

        #region Flash main menu

        [Route("measure/flash/period/{year?}/{week?}"), HttpGet,
        Permission(DashboardPermissions.MeasureFlash)]
        public ActionResult GetFlashPeriodFilter(int? year, int? week)
        {

            var today = DateTime.Today;
            // Missing values default to today's week and year; this route has no range
            // constraints, unlike the flash data routes.
            week = week ?? today.GetWeekOfYear();
            year = year ?? today.Year;
            // Neighbouring weeks treat 53 as the last week of every year; for example, 2024/1
            // gives previous "2023/53" and next "2024/2", and 2024/53 gives previous "2024/52" and
            // next "2025/1".
            var prevWeek = week - 1;
            var nextWeek = week + 1;
            var prevYear = year;
            var nextYear = year;
            if (prevWeek < 1)
            {
                prevWeek = 53;
                prevYear--;
            }
            if (nextWeek > 53)
            {
                nextWeek = 1;
                nextYear++;
            }
            nextWeek = nextWeek > 53 ? 1 : nextWeek;

            ViewBag.CurrentSelectionWeek = week;
            ViewBag.CurrentSelectionYear = year;

            // The values use the "year/week" form of the flash routes' segments. The middle entry
            // always points at today's week and is marked selected whatever week was requested,
            // and the other labels are HTML-encoded, so "<" is sent as "&lt;".
            var data = new List<object>
                       {
                           new { value = prevYear + "/" + prevWeek, 
                               content = HttpUtility.HtmlEncode("<Prev Week")},
                           new { value = today.Year + "/" + today.GetWeekOfYear(), 
                               content = "Current Week", 
                               selected = true},
                           new { value = nextYear + "/" + nextWeek, 
                               content = HttpUtility.HtmlEncode("Next Week>")}
                       };
            return JsonNet(data);
        }

        #endregion

        #region Authentication 

        [Route("users/login"), HttpPost, AllowAnonymous, AjaxValidateAntiForgeryToken]
        public ActionResult Login(LoginModel loginModel)
        {
            // A model validation failure gets the same message as bad credentials, returned as a
            // JSON body rather than an error status.
            if (!ModelState.IsValid)
            {
                return JsonNet(new LoginErrorModel 
                                {Message = "Invalid username or password"});
            }

            // Everything after validation runs inside this try, so a failure in the login service,
            // the permission cast or loading, or cookie handling ends in the generic "Exception
            // occured" response.
            try
            {
                var status = _loginService.Login(loginModel.UserName, loginModel.Password);
                if (status.Success)
                {
                    DateTime lastLoginTime = DateTime.Now;

                    // SetAuthCookie writes a persistent cookie to the response; GetAuthCookie then
                    // builds a separate cookie object for the same user, which is extended below
                    // and added to the response when its ticket can be rebuilt.
                    FormsAuthentication.SetAuthCookie(loginModel.UserName, true);

                    var authCookie = FormsAuthentication.GetAuthCookie(loginModel.UserName, true);
                    // The cookie expires one month after the login time, while the ticket's own
                    // Expiration is copied unchanged from the decrypted ticket, so the two can
                    // differ.
                    authCookie.Expires = lastLoginTime.AddMonths(1);
                    var authTicket = FormsAuthentication.Decrypt(authCookie.Value);

                    // The "D" format gives 32 hex digits with hyphens; it is stored as text in the
                    // user data and parsed back into a Guid to load permissions.
                    var userId = status.UserID.ToString("D");
                    // Permissions are converted to their integer values before serialization, and
                    // ExpiredTime records the same one-month cookie expiry set above.
                    var userLoginData = new DashboardsUserLoginData
                                      {
                                          Fullname = status.FullName,
                                          Login = loginModel.UserName,
                                          LoggedTime = lastLoginTime,

                                          ExpiredTime = authCookie.Expires,
                                          UserID = userId,
                                          Permissions = ((DashboardsPermissionService) _permissionProvider).LoadPermissions(new Guid(userId)).Cast<int>().ToArray()
                                      };
                    var serializedUserData = userLoginData.SerializeToJson();

                    // When decryption yields no ticket, no user data is attached and only the
                    // cookie written by SetAuthCookie remains.
                    if (authTicket != null)
                    {
                        // The new ticket copies version, name, issue and expiry dates, persistence
                        // and cookie path from the decrypted one and replaces only the user data
                        // with the JSON built above.
                        var ticket = new FormsAuthenticationTicket(authTicket.Version,
                                                                   authTicket.Name,
                                                                   authTicket.IssueDate,
                                                                   authTicket.Expiration,
                                                                   authTicket.IsPersistent,
                                                                   serializedUserData,
                                                                   authTicket.CookiePath);
                        var encryptedTicket = FormsAuthentication.Encrypt(ticket);
                        authCookie.Value = encryptedTicket;
                        // The re-encrypted ticket replaces the cookie's value before the cookie is
                        // added to the response, after the one SetAuthCookie wrote.
                        System.Web.HttpContext.Current.Response.Cookies.Add(authCookie);
                    }

                    // Only a non-empty local URL is echoed back; an empty, missing or external
                    // address becomes the site root "/".
                    var returnUrl = !string.IsNullOrEmpty(loginModel.ReturnUrl) && Url.IsLocalUrl(loginModel.ReturnUrl)
                                        ? loginModel.ReturnUrl
                                        : "/";
                    return JsonNet(new {returnUrl = returnUrl}
                        );
                }
                // Only two known phrases in the service message are passed through; any other
                // message becomes "Login failed", and a null message throws inside the try and so
                // yields "Exception occured".
                var error = status.Message;
                return JsonNet(new LoginErrorModel
                               {
                                   Message = error.Contains("Only staff login allowed") 
                                                        ? "Only staff login allowed" :
                                             error.Contains("Invalid username or password") 
                                                        ? "Invalid username or password" :
                                             "Login failed"
                               });
            }
            catch (Exception)
            {
                return JsonNet(new LoginErrorModel {Message = "Exception occured"});
            }
        }
        #endregion

        #endregion //API methods
    }
}
