using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of an interval (hour, day or week).
    /// </summary>
    public class DcPickingTimeStatisticsHub : GroupHub<DcPickingTimeStatisticsHub>
    {
        protected override object Ticker { get { return DcPickingTimeStatisticsTicker.Instance; } }

        protected override string GroupPrefix { get { return "DcPickingTimeStatistics_"; } }
    }
}
