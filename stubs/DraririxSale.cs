// Stand-in for the maker's library DraririxSale, which cannot be had. The sign-in service is not
// rebuilt: LoginService checks users against a small users file whose path is the setting
// DraririxSale.UsersFile (see README).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using DraririxKernel;
using DraririxKernel.Authentication;
using DraririxKernel.Extensions;

namespace DraririxSale.Web.MVC
{
    public abstract class BaseController : Controller
    {
    }
}

namespace DraririxSale.Authentication
{
    public class LoginService : ILoginService
    {
        /// <summary>
        /// One entry of the users file; the password is kept as its SHA-256 in hex.
        /// </summary>
        private class User
        {
            public string UserName { get; set; }

            public string PasswordSha256 { get; set; }

            public Guid UserID { get; set; }

            public string FullName { get; set; }

            public bool Staff { get; set; }
        }

        private static User[] ReadUsers()
        {
            return File.ReadAllText(DraririxConfig.AppSettings.GetPath("DraririxSale.UsersFile")).DeserializeFromJson<User[]>();
        }

        private static User FindUser(string userName)
        {
            return ReadUsers().FirstOrDefault(u => u.UserName.IsIgnoreCaseEqual(userName));
        }

        public LoginStatus Login(string userName, string password)
        {
            var user = FindUser(userName);
            if (user == null || password == null || !user.PasswordSha256.IsIgnoreCaseEqual(Sha256(password)))
                return new LoginStatus { Message = "Invalid username or password" };
            if (!user.Staff)
                return new LoginStatus { Message = "Only staff login allowed" };
            return new LoginStatus { Success = true, UserID = user.UserID, FullName = user.FullName };
        }

        public Guid CurrentUserID
        {
            get { return FindUser(HttpContext.Current.User.Identity.Name).UserID; }
        }

        private static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }
    }
}
