/*
 * Serializes an MVC action's Data with Json.NET and writes it straight to the response. Either
 * constructor fixes the serializer settings. ExecuteResult then applies the GET rule, the content
 * headers and the formatting choice, in that order, before writing.
 */
using System;
using System.Web;
using System.Web.Mvc;
using DraririxKernel;
using Newtonsoft.Json;

namespace Now.Web.JsonNet
{
    public class JsonNetResult : JsonResult
    {
        public JsonNetResult()
        {
            // With these defaults a reference cycle in Data throws instead of being skipped, and
            // the output is compact.
            Settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Error,
                Formatting = Formatting.None
            };
        }

        internal JsonNetResult(JsonSerializerSettings settings)
        {
            Settings = settings;
        }

        public JsonSerializerSettings Settings { get; private set; }

        public override void ExecuteResult(ControllerContext context)
        {
            Ensure.Argument.NotNull(context, "context");

            // Under DenyGet a GET, matched case-insensitively, is refused before any header is
            // set.
            if (JsonRequestBehavior == JsonRequestBehavior.DenyGet &&
                string.Equals(context.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("JSON GET is not allowed");

            var response = context.HttpContext.Response;

            response.ContentType = string.IsNullOrEmpty(ContentType)
                ? "application/json" : ContentType;

            if (ContentEncoding != null)
                response.ContentEncoding = ContentEncoding;

            // Null Data leaves the headers set and writes an empty body.
            if (Data == null)
                return;

            // When debugging is enabled for the application, the output is indented whatever
            // Settings says. This value overrides Settings.Formatting in the call below.
            var formatting = System.Web.HttpContext.Current != null &&
                System.Web.HttpContext.Current.IsDebuggingEnabled
                    ? Formatting.Indented : Settings.Formatting;

            response.Write(JsonConvert.SerializeObject(Data, formatting, Settings));
        }
    }
}
