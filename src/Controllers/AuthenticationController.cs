/*
 * Handles sign-in and sign-out with forms authentication. The GET login page signs out anyone
 * already authenticated and shows the form. The POST checks the credentials through the login
 * service and issues a persistent auth cookie. Before sending it, it rewrites the ticket's user
 * data with JSON holding the user's name, ID, times and permission codes, then redirects. Logout
 * clears the cookie and returns to the login page.
 */
using System;
using System.Web.Mvc;
using System.Web.Security;
using DraririxKernel;
using DraririxKernel.Authentication;
using DraririxKernel.Extensions;
using DraririxKernel.Web;
using DraririxKernel.Web.MVC;
using DraririxSale.Web.MVC;
using Now.Entities;
using System.Linq;
using Now.Web.Services;

namespace Now.Web.Controllers
{
    [Compress]
    [ServerStamp]
    [HttpsRequired]
    [RoutePrefix("auth")]
    public class AuthenticationController : BaseController
    {
        private readonly ILoginService _loginService;
        private readonly IPermissionProvider _permissionProvider;

        /// <summary>
        /// FormLogin casts the permission provider to DashboardsPermissionService, so any other
        /// implementation throws there; the catch block turns that into the generic error view.
        /// </summary>
        public AuthenticationController(ILoginService loginService, IPermissionProvider userPermissionService)
            : base()
        {
            _loginService = loginService;
            _permissionProvider = userPermissionService;
        }

        [Route("~/login")]
        [AllowAnonymous]
        public ActionResult Index(string returnUrl)
        {
            // The redirect lands on this same action as an anonymous request, which then renders
            // the form; returnUrl is not carried through the redirect.
            if (User.Identity.IsAuthenticated)
            {
                FormsAuthentication.SignOut();
                return RedirectToAction("Index", "Authentication");
            }

            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        [Route("~/login")]
        [AllowAnonymous]
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult FormLogin(FormCollection collection)
        {
            try
            {
                var userName = collection["txtUsername"];
                var password = collection["txtPassword"];
                var returnUrl = collection["returnUrl"];

                // On failure, status.Message is read below; a null message throws and ends in the
                // generic "Exception occured" view.
                var status = _loginService.Login(userName, password);
                if (status.Success)
                {
                    DateTime now = DateTime.Now;
                    // SetAuthCookie writes a cookie right away, so a login still succeeds even if
                    // the ticket below cannot be decrypted; that cookie then has no user data.
                    FormsAuthentication.SetAuthCookie(userName, true);
                    var cookie = FormsAuthentication.GetAuthCookie(userName, true);
                    // The expiry is one calendar month after the login time, and ExpiredTime
                    // records that same value.
                    cookie.Expires = now.AddMonths(1);
                    var decryptTicket = FormsAuthentication.Decrypt(cookie.Value);

                    var userId = status.UserID.ToString("D");

                    var userLoginData = new DashboardsUserLoginData();
                    userLoginData.Fullname = status.FullName;
                    userLoginData.Login = userName;
                    userLoginData.LoggedTime = now;
                    userLoginData.ExpiredTime = cookie.Expires;
                    userLoginData.UserID = userId;
                    userLoginData.Permissions = ((DashboardsPermissionService)_permissionProvider).LoadPermissions(new Guid(userId)).Cast<int>().ToArray();

                    var serializedUserData = userLoginData.SerializeToJson();
                    if (decryptTicket != null)
                    {
                        // Copies every field of the issued ticket except UserData, which becomes
                        // the JSON. The ticket keeps its own Expiration rather than the cookie's
                        // one-month Expires.
                        var ticket = new FormsAuthenticationTicket(decryptTicket.Version, decryptTicket.Name,
                                                                   decryptTicket.IssueDate, decryptTicket.Expiration,
                                                                   decryptTicket.IsPersistent, serializedUserData,
                                                                   decryptTicket.CookiePath);

                        var encTicket = FormsAuthentication.Encrypt(ticket);
                        cookie.Value = encTicket;

                        System.Web.HttpContext.Current.Response.Cookies.Add(cookie);
                    }
                    // IsLocalUrl is false for null, empty or absolute external URLs, so those fall
                    // through to the landing page instead of leaving the site.
                    if (Url.IsLocalUrl(returnUrl))
                    {
                        return Redirect(returnUrl);
                    }
                    // The scheme comes from configuration: "https" when UseHttps is true,
                    // otherwise "http".
                    return RedirectToActionWithProtocol(MvcHelper.LandingPage, MvcHelper.LandingController, "http" + (WebAppSettings.UseHttps(DraririxConfig.AppSettings) ? "s" : ""));
                }

                // Only the two recognised service messages reach the user; any other failure text
                // is shown as "Login failed".
                var errorMessage = "Login failed";
                if (status.Message.Contains("Only staff login allowed"))
                    errorMessage = "Only staff login allowed";
                else if (status.Message.Contains("Invalid username or password"))
                    errorMessage = "Invalid username or password";
                ViewBag.Error = errorMessage;
                return View("Index");
            }
            catch (Exception)
            {
                ViewBag.Error = "Exception occured";
                return View("Index");
            }
        }

        [Route("~/logout")]
        public ActionResult LogOff()
        {
            if (User.Identity.IsAuthenticated)
                FormsAuthentication.SignOut();
            return RedirectToAction("Index", controllerName: "Authentication");
        }

        private ActionResult RedirectToActionWithProtocol(string action, string controller, string protocol)
        {
            var urlHelper = new UrlHelper(ControllerContext.RequestContext);
            // Passing a protocol makes UrlHelper.Action build an absolute URL, so the redirect can
            // change scheme as well as path.
            return Redirect(urlHelper.Action(action, controller, null, protocol));
        }
    }
}
