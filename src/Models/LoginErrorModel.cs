/*
 * Carries a login page error as two plain strings, a message and exception text.
 */
using DraririxKernel;
using DraririxSale.Authentication;
using Newtonsoft.Json;

namespace Now.Web.Models
{
    /// <summary>
    /// Модель для ошибки странички логирования
    /// </summary>
    public class LoginErrorModel
    {
        public string Message { get; set; }

        public string Exception { get; set; }
    }
}
