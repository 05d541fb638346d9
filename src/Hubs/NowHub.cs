/*
 * Clients connect only to receive pushes; the first connection forces the ticker to exist and
 * start pushing.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Now.Web.Tickers;

namespace Now.Web.Hubs
{
    public class NowHub : Hub
    {
        public override Task OnConnected()
        {
            // Making the ticker starts its timer.
            GC.KeepAlive(NowTicker.Instance);
            return base.OnConnected();
        }
    }
}
