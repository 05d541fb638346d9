// Stand-in for the MVC helpers of the maker's library DraririxKernel, which cannot be had: the
// attributes, route constraints and permission provider contract that the site uses.
using System;
using System.IO.Compression;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Routing;
using DraririxKernel.Extensions;

namespace DraririxKernel.Web.MVC
{
    public static class MvcHelper
    {
        public const string LandingController = "Dashboards";
        public const string LandingPage = "Sales";
    }

    public interface IPermissionProvider
    {
        bool Check(object permission);

        ActionResult FailAction(AuthorizationContext filterContext);
    }

    /// <summary>
    /// Sends an anonymous visitor to the sign-in page; a signed-in user passes when the container's
    /// IPermissionProvider grants the permission, and gets its FailAction otherwise. As an
    /// AuthorizeAttribute it also guards the output-cached copies of the action.
    /// </summary>
    public class PermissionAttribute : AuthorizeAttribute
    {
        private readonly object _permission;

        public PermissionAttribute(object permission)
        {
            _permission = permission;
        }

        private static IPermissionProvider Provider
        {
            get { return DependencyResolver.Current.GetService<IPermissionProvider>(); }
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            return httpContext.User.Identity.IsAuthenticated && Provider.Check(_permission);
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (!filterContext.HttpContext.User.Identity.IsAuthenticated)
            {
                base.HandleUnauthorizedRequest(filterContext);
                return;
            }
            try
            {
                filterContext.Result = Provider.FailAction(filterContext);
            }
            catch (HttpException exception)
            {
                // Under Mono, HandleErrorAttribute takes every HttpException for a 500 and answers
                // it itself, so the exception and its status are handed to the error pages here.
                filterContext.HttpContext.AddError(exception);
                filterContext.Result = new HttpStatusCodeResult(exception.GetHttpCode(), exception.Message);
            }
        }
    }

    /// <summary>
    /// Stamps each response with the name of the server that made it.
    /// </summary>
    public class ServerStampAttribute : ActionFilterAttribute
    {
        public override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            filterContext.HttpContext.Response.AppendHeader("X-Server", Environment.MachineName);
        }
    }

    /// <summary>
    /// Compresses the response with gzip or deflate when the client accepts it.
    /// </summary>
    public class CompressAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            if (filterContext.Exception != null)
                return;
            var encodings = (filterContext.HttpContext.Request.Headers["Accept-Encoding"] ?? "").ToLowerInvariant();
            var response = filterContext.HttpContext.Response;
            if (encodings.Contains("gzip"))
            {
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "gzip");
            }
            else if (encodings.Contains("deflate"))
            {
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
                response.AppendHeader("Content-Encoding", "deflate");
            }
        }
    }

    /// <summary>
    /// Sends a plain http request to the same URL over https when the UseHttps setting is on.
    /// </summary>
    public class HttpsRequiredAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var request = filterContext.HttpContext.Request;
            if (WebAppSettings.UseHttps(DraririxConfig.AppSettings) && !request.IsSecureConnection)
                filterContext.Result = new RedirectResult("https://" + request.Url.Host + request.RawUrl);
        }
    }

    /// <summary>
    /// Checks the anti-forgery tokens that a script sends in the RequestVerificationToken header
    /// as "cookieToken:formToken".
    /// </summary>
    public class AjaxValidateAntiForgeryTokenAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var tokens = (filterContext.HttpContext.Request.Headers["RequestVerificationToken"] ?? "").Split(':');
            AntiForgery.Validate(tokens[0], tokens.Length > 1 ? tokens[1] : "");
        }
    }

    /// <summary>
    /// Inline route constraint values(a|b|c): one of the listed values, in any letter case.
    /// </summary>
    public class ValuesConstraint : IRouteConstraint
    {
        private readonly string[] _values;

        public ValuesConstraint(string values)
        {
            _values = values.Split('|');
        }

        public bool Match(HttpContextBase httpContext, Route route, string parameterName, RouteValueDictionary values, RouteDirection routeDirection)
        {
            var value = Convert.ToString(values[parameterName]);
            return _values.Any(v => v.IsIgnoreCaseEqual(value));
        }
    }

    /// <summary>
    /// Inline route constraint enum(Full.Type.Name): a name of that enum, in any letter case.
    /// </summary>
    public class EnumConstraint : ValuesConstraint
    {
        public EnumConstraint(string enumTypeName)
            : base(string.Join("|", Enum.GetNames(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(enumTypeName)).First(t => t != null))))
        {
        }
    }
}
