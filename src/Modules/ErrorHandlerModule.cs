/*
 * Serves the configured custom error pages at the end of each request when customErrors uses
 * ResponseRewrite. Init reads the customErrors section once and hooks EndRequest. The handler
 * works out a status code and looks up its page. It then serves that page in place, or for AJAX
 * requests writes the exception as JSON.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using DraririxKernel;
using Newtonsoft.Json;

namespace Now.Web.Modules
{
    public class ErrorHandlerModule : IHttpModule
    {
        private CustomErrorsSection _customErrorsSection;

        private HttpContext HttpContext
        {
            get
            {
                return HttpContext.Current;
            }
        }

        private CustomErrorsSection CustomErrors
        {
            get { return _customErrorsSection; }
            set { _customErrorsSection = value; }
        }

        public void Init(HttpApplication application)
        {
            CustomErrors =
                (CustomErrorsSection)
                    DraririxConfig.Sections.GetSection("system.web/customErrors");
      
            application.EndRequest += Application_EndRequest;
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
            // Other redirect modes, or custom errors being off for this request, leave the
            // response untouched.
            if (CustomErrors.RedirectMode != CustomErrorsRedirectMode.ResponseRewrite
                || !HttpContext.IsCustomErrorEnabled)
                return;

            // Precedence: the response code, then 500 if an error is pending, then an
            // HttpException's own code. For example, HttpException(404) gives 404 even though 500
            // was set first.
            var httpStatusCode = HttpContext.Response.StatusCode;
            var exception = HttpContext.Error;
            if (exception != null)
            {
                httpStatusCode = 500;
            }

            var exc = exception as HttpException;
            if (exc != null)
            {
                httpStatusCode = exc.GetHttpCode();
            }

            if (httpStatusCode == 200)
            {
                return;
            }

            // Rebuilt on every handled request; two configured entries with the same status code
            // make ToDictionary throw.
            var errorPages = CustomErrors.Errors.Cast<CustomError>()
                .ToDictionary(error => error.StatusCode, error => error.Redirect);

            if (!errorPages.Keys.Contains(httpStatusCode))
                return;

            var errorPageUrl = errorPages[httpStatusCode];

            // Prevents a loop when the request already targets the error page.
            if (HttpContext.Request.Url.AbsolutePath.Equals(VirtualPathUtility.ToAbsolute(errorPageUrl)))
                return;


            // Clearing the error keeps ASP.NET from rendering its own error page, and
            // TrySkipIisCustomErrors asks IIS to do the same.
            HttpContext.Response.Clear();
            HttpContext.Response.TrySkipIisCustomErrors = true;
            HttpContext.Server.ClearError();

            if(!new HttpRequestWrapper(HttpContext.Current.Request).IsAjaxRequest())
            {
                // The integrated pipeline transfers to the page and keeps form data. Classic mode
                // rewrites the path and runs the MVC handler inline.
                if (HttpRuntime.UsingIntegratedPipeline)
                {
                    HttpContext.Server.TransferRequest(errorPageUrl, true);
                }
                else
                {
                    HttpContext.RewritePath(errorPageUrl, false);
                    IHttpHandler httpHandler = new MvcHttpHandler();
                    httpHandler.ProcessRequest(HttpContext);
                }
            }
            else if (exception != null)
            {
                HttpContext.Response.ContentType = "application/json";
                HttpContext.Response.Write(JsonConvert.SerializeObject(new
                {
                    ClassName = exception.GetType().FullName,
                    Message = exception.Message
                }));
            }

            // Assigned last, so the client gets the computed code. An AJAX request without an
            // exception receives only this code and an empty body.
            HttpContext.Response.StatusCode = httpStatusCode;
        }

        public void Dispose()
        {
        }
    }
}
