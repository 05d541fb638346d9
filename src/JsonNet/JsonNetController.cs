/*
 * Gives derived controllers a set of JsonNet overloads that build a JsonNetResult holding the
 * data, content type, encoding and GET behavior. Five overloads fill their missing arguments with
 * null and pass the call on to the full overload, which builds the result. Any overload that takes
 * no behavior picks DenyGet, except the data-only one, which picks AllowGet. Serializer settings
 * reach the JsonNetResult constructor only when they are given.
 */
using Newtonsoft.Json;
using System.Text;
using System.Web.Mvc;

namespace Now.Web.JsonNet
{
    public abstract class JsonNetController : DraririxSale.Web.MVC.BaseController
    {
        /// <summary>
        /// This overload, which the API's GET actions use, allows GET; the other overloads without
        /// a behavior argument use DenyGet.
        /// </summary>
        protected internal JsonResult JsonNet(object data, JsonSerializerSettings settings = null)
        {
            return JsonNet(data, null, null, JsonRequestBehavior.AllowGet, settings);
        }

        protected internal JsonResult JsonNet(object data, string contentType, JsonSerializerSettings settings = null)
        {
            // Passing a content type switches the result to DenyGet, unlike the data-only overload
            // above.
            return JsonNet(data, contentType, null, JsonRequestBehavior.DenyGet, settings);
        }

        protected internal virtual JsonResult JsonNet(object data, string contentType, Encoding contentEncoding, JsonSerializerSettings settings = null)
        {
            return JsonNet(data, contentType, contentEncoding, JsonRequestBehavior.DenyGet, settings);
        }

        protected internal JsonResult JsonNet(object data, JsonRequestBehavior behavior, JsonSerializerSettings settings = null)
        {
            return JsonNet(data, null, null, behavior, settings);
        }

        protected internal JsonResult JsonNet(object data, string contentType, JsonRequestBehavior behavior, JsonSerializerSettings settings = null)
        {
            return JsonNet(data, contentType, null, behavior, settings);
        }

        /// <summary>
        /// Every other overload ends here, including the virtual three-argument one, so overriding
        /// this method changes the result that all of them build.
        /// </summary>
        protected internal virtual JsonResult JsonNet(object data, string contentType, Encoding contentEncoding, JsonRequestBehavior behavior, JsonSerializerSettings settings = null)
        {
            // Null settings select the parameterless JsonNetResult constructor, so the settings
            // constructor is never called with null.
            if (settings != null)
            {
                return new JsonNetResult(settings)
                {
                    Data = data,
                    ContentType = contentType,
                    ContentEncoding = contentEncoding,
                    JsonRequestBehavior = behavior
                };
            }
            else
            {
                return new JsonNetResult()
                {
                    Data = data,
                    ContentType = contentType,
                    ContentEncoding = contentEncoding,
                    JsonRequestBehavior = behavior
                };
            }
        }
    }
}
