/*
 * Durations counted in seconds, each a multiple of Minute (60); Week comes to 604800.
 */
using System.Web;

namespace Now.Web.Controllers
{
    class OutputCachePeriods
    {
        public const int Minute = 60;
        public const int TenMinutes = Minute * 10;
        public const int Hour = Minute * 60;
        public const int Day = Hour * 24;
        public const int Week = Day * 7;
    }
}
