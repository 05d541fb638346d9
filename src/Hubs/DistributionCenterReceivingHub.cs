using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    /// <summary>
    /// Clients join the group of a product flag, or "All".
    /// </summary>
    public class DistributionCenterReceivingHub : GroupHub<DistributionCenterReceivingHub>
    {
        protected override object Ticker { get { return DistributionCenterReceivingTicker.Instance; } }
    }
}
