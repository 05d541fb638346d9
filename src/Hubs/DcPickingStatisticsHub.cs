using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of an interval (hour, day or week).
    /// </summary>
    public class DcPickingStatisticsHub : GroupHub<DcPickingStatisticsHub>
    {
        protected override object Ticker { get { return DcPickingStatisticsTicker.Instance; } }

        protected override string GroupPrefix { get { return "DcPickingStatistics_"; } }
    }
}
