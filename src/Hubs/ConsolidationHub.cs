/*
 * On every new connection, tells the consolidation ticker before the base handler completes the
 * connect.
 */
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    public class ConsolidationHub : Hub
    {
        public override Task OnConnected()
        {
            ConsolidationTicker.Instance.OnConsolidationHubConnected();
            return base.OnConnected();
        }
    }
}
