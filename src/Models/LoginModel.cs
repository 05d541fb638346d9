/*
 * Login form input: validation fails when UserName or Password is missing, while ReturnUrl is
 * optional.
 */
using System.ComponentModel.DataAnnotations;

namespace Now.Web.Models
{
    /// <summary>
    /// Модель для страницы логирования
    /// </summary>
    public class LoginModel
    {
        [Required]
        public string UserName { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        public string ReturnUrl { get; set; }
    }

}
