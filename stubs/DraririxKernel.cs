// Stand-in for the maker's library DraririxKernel, which cannot be had: only the members that the
// site calls, written from their callers.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Configuration;
using Newtonsoft.Json;

namespace DraririxKernel
{
    public static class Ensure
    {
        public static class Argument
        {
            public static void NotNull(object value, string name)
            {
                if (value == null)
                    throw new ArgumentNullException(name);
            }
        }
    }

    public static class DraririxConfig
    {
        private static readonly AppSettings _appSettings = new AppSettings();
        private static readonly ConfigSections _sections = new ConfigSections();

        public static AppSettings AppSettings { get { return _appSettings; } }

        public static ConfigSections Sections { get { return _sections; } }
    }

    /// <summary>
    /// The appSettings of the application's configuration file.
    /// </summary>
    public class AppSettings
    {
        public string this[string key] { get { return ConfigurationManager.AppSettings[key]; } }

        public bool IsDevelopment { get { return "true".Equals(this["IsDevelopment"], StringComparison.OrdinalIgnoreCase); } }

        /// <summary>
        /// A path setting, taken from the application's folder when it is relative.
        /// </summary>
        public string GetPath(string key)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this[key]);
        }
    }

    public class ConfigSections
    {
        public object GetSection(string sectionName)
        {
            return WebConfigurationManager.GetSection(sectionName);
        }
    }

    public static class SpecialSymbols
    {
        public const string NBSP = "\u00A0";
    }
}

namespace DraririxKernel.Extensions
{
    public static class Extensions
    {
        public static bool IsIgnoreCaseEqual(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsNullOrTrimEmpty(this string value)
        {
            return value == null || value.Trim().Length == 0;
        }

        public static bool IsNotNullOrTrimEmpty(this string value)
        {
            return !value.IsNullOrTrimEmpty();
        }

        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string SerializeToJson(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeFromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return !items.Any();
        }

        /// <summary>
        /// The Display name of an enum value, or the value's own name where it has none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var display = value.GetType().GetField(value.ToString()).GetCustomAttribute<DisplayAttribute>();
            return display != null ? display.Name : value.ToString();
        }
    }
}

namespace DraririxKernel.Globalization
{
    public static class DateExtensions
    {
        /// <summary>
        /// The week number with weeks from Monday and week 1 holding the year's first Thursday.
        /// </summary>
        public static int GetWeekOfYear(this DateTime date)
        {
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}

namespace DraririxKernel.Authentication
{
    public interface ILoginService
    {
        LoginStatus Login(string userName, string password);

        Guid CurrentUserID { get; }
    }

    public class LoginStatus
    {
        public bool Success { get; set; }

        public Guid UserID { get; set; }

        public string FullName { get; set; }

        public string Message { get; set; }
    }
}

namespace DraririxKernel.Web
{
    public static class WebAppSettings
    {
        public static bool UseHttps(AppSettings settings)
        {
            return "true".Equals(settings["UseHttps"], StringComparison.OrdinalIgnoreCase);
        }
    }
}
