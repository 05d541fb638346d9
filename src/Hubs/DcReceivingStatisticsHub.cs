using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of an interval (hour, day or week).
    /// </summary>
    public class DcReceivingStatisticsHub : GroupHub<DcReceivingStatisticsHub>
    {
        protected override object Ticker { get { return DcReceivingStatisticsTicker.Instance; } }

        protected override string GroupPrefix { get { return "DcReceivingStatistics_"; } }
    }
}
