using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of an interval (hour, day or week).
    /// </summary>
    public class DcDispatchStatisticsHub : GroupHub<DcDispatchStatisticsHub>
    {
        protected override object Ticker { get { return DcDispatchStatisticsTicker.Instance; } }

        protected override string GroupPrefix { get { return "DcDispatchStatistics_"; } }
    }
}
