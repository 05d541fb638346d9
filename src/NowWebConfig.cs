/*
 * Reads named appSettings through the given AppSettings on every call and turns them into strings,
 * a flag, a time and intervals. The parsed readers throw when their key is missing or malformed.
 */
using System;
using System.Globalization;
using DraririxKernel;

namespace Now.Web
{
    /// <summary>
    /// Readers of the site's own appSettings.
    /// </summary>
    public static class NowWebConfig
    {
        public static string TimeZone(AppSettings settings)
        {
            return settings["Now.TimeZone"];
        }

        public static bool NoCheckPermissions(AppSettings settings)
        {
            // Only "true", in any letter case, gives true; a missing key or any other text gives
            // false.
            return "true".Equals(settings["Now.NoCheckPermissions"], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sign-in cookies whose permissions were loaded before this time reload them.
        /// </summary>
        public static DateTime CookiesActualFrom(AppSettings settings)
        {
            // The value is parsed with the invariant culture, so it must be written in that format
            // whatever the server's culture.
            return DateTime.Parse(settings["Now.CookiesActualFrom"], CultureInfo.InvariantCulture);
        }

        public static string MeasureFileFolder(AppSettings settings)
        {
            return settings["Now.MeasureFileFolder"];
        }

        public static string MeasureBudgetFileName(AppSettings settings)
        {
            return settings["Now.MeasureBudgetFileName"];
        }

        public static string MeasureActualFileName(AppSettings settings)
        {
            return settings["Now.MeasureActualFileName"];
        }

        /// <summary>
        /// The folder of the data files that the repositories read.
        /// </summary>
        public static string DataFolder(AppSettings settings)
        {
            return settings.GetPath("Now.DataFolder");
        }

        public static TimeSpan DcStatisticsTicks(AppSettings settings)
        {
            // TimeSpan.Parse expects the invariant format, such as 00:00:05 for five seconds, and
            // throws on a missing or malformed value.
            return TimeSpan.Parse(settings["Now.DcStatisticsTicks"], CultureInfo.InvariantCulture);
        }

        public static TimeSpan DistributionCenterTicks(AppSettings settings)
        {
            return TimeSpan.Parse(settings["Now.DistributionCenterTicks"], CultureInfo.InvariantCulture);
        }

        public static TimeSpan NowTicks(AppSettings settings)
        {
            return TimeSpan.Parse(settings["Now.NowTicks"], CultureInfo.InvariantCulture);
        }
    }
}
