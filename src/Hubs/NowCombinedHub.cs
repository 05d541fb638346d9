/*
 * Clients connect only to receive pushes; connecting forces the combined ticker to exist and start
 * pushing.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    public class NowCombinedHub : Hub
    {
        public override Task OnConnected()
        {
            // Making the ticker starts its timer.
            GC.KeepAlive(NowCombinedTicker.Instance);
            return base.OnConnected();
        }
    }
}
