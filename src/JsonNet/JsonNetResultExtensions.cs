/*
 * Controller extension overloads that build a JsonNetResult. Every shorter overload forwards to
 * the six-argument one. Omitted content type and encoding become null, and an omitted request
 * behavior becomes DenyGet, so GET is refused unless a caller passes AllowGet.
 */
using System.Text;
using System.Web.Mvc;
using Newtonsoft.Json;

namespace Now.Web.JsonNet
{
    public static class JsonNetResultExtensions
    {
        /// <summary>
        /// Example: JsonNet(data) yields a compact application/json result that throws on a GET
        /// request.
        /// </summary>
        public static JsonResult JsonNet(this Controller controller, object data,
            JsonSerializerSettings settings = null)
        {
            return controller.JsonNet(data, null, null,
                JsonRequestBehavior.DenyGet, settings);
        }

        public static JsonResult JsonNet(this Controller controller, object data,
            string contentType, JsonSerializerSettings settings = null)
        {
            return controller.JsonNet(data, contentType, null,
                JsonRequestBehavior.DenyGet, settings);
        }

        public static JsonResult JsonNet(this Controller controller, object data,
            string contentType, Encoding contentEncoding, JsonSerializerSettings settings = null)
        {
            return controller.JsonNet(data, contentType, contentEncoding,
                JsonRequestBehavior.DenyGet, settings);
        }

        public static JsonResult JsonNet(this Controller controller, object data,
            JsonRequestBehavior behavior, JsonSerializerSettings settings = null)
        {
            return controller.JsonNet(data, null, null, behavior, settings);
        }

        public static JsonResult JsonNet(this Controller controller, object data,
            string contentType, JsonRequestBehavior behavior, JsonSerializerSettings settings = null)
        {
            return controller.JsonNet(data, contentType, null, behavior, settings);
        }

        /// <summary>
        /// Null settings pick the public constructor's defaults. Otherwise the given object is
        /// stored by reference, so later changes to it affect this result. At execution a null
        /// contentType becomes application/json, and a null encoding keeps the response's own
        /// encoding.
        /// </summary>
        public static JsonResult JsonNet(this Controller controller, object data, string contentType,
            Encoding contentEncoding, JsonRequestBehavior behavior, 
            JsonSerializerSettings settings = null)
        {
            return settings != null
                ? new JsonNetResult(settings)
                {
                    Data = data,
                    ContentType = contentType,
                    ContentEncoding = contentEncoding,
                    JsonRequestBehavior = behavior
                }
                : new JsonNetResult()
                {
                    Data = data,
                    ContentType = contentType,
                    ContentEncoding = contentEncoding,
                    JsonRequestBehavior = behavior
                };
        }
    }
}
