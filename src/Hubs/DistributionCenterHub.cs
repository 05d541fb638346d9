using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of a product flag, or "All".
    /// </summary>
    public class DistributionCenterHub : GroupHub<DistributionCenterHub>
    {
        protected override object Ticker { get { return DistributionCenterTicker.Instance; } }
    }
}
