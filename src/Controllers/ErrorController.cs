/*
 * Serves error pages under the "errors" prefix: the 403, 404 and 500 actions set that HTTP status
 * and render their own view, while the bare prefix takes any status code and exception and passes
 * the exception to the view as its model.
 */
namespace Now.Web.Controllers
{
    using DraririxKernel.Web.MVC;

    using System;
    using System.Web;
    using System.Web.Mvc;

    [Compress, ServerStamp, HttpsRequired, RoutePrefix("errors")]
    public class ErrorController : Controller
    {
        /// <summary>
        /// The second route starts with ~, so it skips the errors prefix and also answers at
        /// Shared/PermissionDenied.
        /// </summary>
        [Route("403")]
        [Route("~/Shared/PermissionDenied")]
        public ActionResult PermissionDenied()
        {
            Response.StatusCode = 403;
            return View();
        }

        [Route("404")]
        public ActionResult NotFound()
        {
            Response.StatusCode = 404;
            return View();
        }

        [Route("500")]
        public ActionResult InternalError()
        {
            Response.StatusCode = 500;
            return View();
        }

        [Route]
        public ActionResult Error(int statusCode, Exception exception)
        {
            Response.StatusCode = statusCode;
            return View(exception);
        }
    }
}
