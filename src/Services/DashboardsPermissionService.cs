/*
 * Decides whether the current user holds a numeric permission, using a permission list cached in
 * the forms authentication ticket. Check reads the list from the cookie. When the list is missing
 * or older than the configured cutoff, Check reloads it through LoadCurrentUserPermissions and the
 * warehouse client, then rewrites the cookie. FailAction turns a denial into an HTTP 403.
 */
using DraririxKernel;
using DraririxKernel.Authentication;
using DraririxKernel.Extensions;
using DraririxKernel.Web.MVC;
using DraririxSale.Authentication;
using Now.Business.Clients;
using Now.Entities;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace Now.Web.Services
{
    public class DashboardsPermissionService : IPermissionProvider
    {
        private readonly ILoginService _loginService;
        private readonly IWarehouseServiceClient _warehouseServiceClient;

        public DashboardsPermissionService(ILoginService loginService, IWarehouseServiceClient warehouseServiceClient)
        {
            _loginService = loginService;
            _warehouseServiceClient = warehouseServiceClient;
        }

        public bool Check(object permission)
        {
            // In development, with permission checks switched off in settings, every permission
            // passes.
            if (DraririxConfig.AppSettings.IsDevelopment && NowWebConfig.NoCheckPermissions(DraririxConfig.AppSettings))
                return true;

            // The permission must convert to Int32; for example, the string "5" becomes 5.
            var id = Convert.ToInt32(permission);
            var authCookie = HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];
            
            if (authCookie != null)
            {
                var authTicket = FormsAuthentication.Decrypt(authCookie.Value);

                if (authTicket != null && !string.IsNullOrEmpty(authTicket.UserData))
                {
                    var userData = authTicket.UserData.DeserializeFromJson<DashboardsUserLoginData>();
                    // A reload happens when no permissions are stored, no logged time is stored,
                    // or the logged time is before NowWebConfig.CookiesActualFrom.
                    if (userData.Permissions == null || !userData.LoggedTime.HasValue ||
                        userData.LoggedTime.Value < NowWebConfig.CookiesActualFrom(DraririxConfig.AppSettings))
                    {
                        
                        var loggedTime = DateTime.Now;
                        userData.Permissions = LoadCurrentUserPermissions();
                        userData.LoggedTime = loggedTime;
                        // The cookie and the stored expiry move to one month from now. The new
                        // ticket keeps every other field of the old one, including its own
                        // Expiration.
                        userData.ExpiredTime = authCookie.Expires = loggedTime.AddMonths(1);
                        var serializedUserData = userData.SerializeToJson();
                        var newAuthTicket = new FormsAuthenticationTicket(authTicket.Version,
                            authTicket.Name,
                            authTicket.IssueDate,
                            authTicket.Expiration,
                            authTicket.IsPersistent,
                            serializedUserData,
                            authTicket.CookiePath);
                        var encodedTicket = FormsAuthentication.Encrypt(newAuthTicket);
                        authCookie.Value = encodedTicket;
                        // Adding the cookie to the response sends the refreshed list to the
                        // browser for later requests.
                        HttpContext.Current.Response.Cookies.Add(authCookie);
                    }
                    return userData.Permissions != null && userData.Permissions.Contains(id);
                }
            }

            // A missing cookie, a null ticket or empty user data denies the permission.
            return false;
        }

        public object[] LoadPermissions(Guid userID)
        {
            var result = _warehouseServiceClient.GetUserPermissions(new Business.WarehouseService.GetUserPermissionsParameters { UserId = userID });
            var permissions = result.Permissions.Select(d => d.Id).Cast<object>().ToArray();

            return permissions;
        }

        public int[] LoadCurrentUserPermissions()
        {
            // Cast<int> unboxes, so this works only while the service returns int Ids.
            return LoadPermissions(_loginService.CurrentUserID).Cast<int>().ToArray();
            
        }

        public ActionResult FailAction(AuthorizationContext filterContext)
        {
            // Always throws, with the 403 status carried by the HttpException.
            throw new HttpException(403, "You have no permission for this action.");
        }
    }
}
