/*
 * OWIN startup that maps SignalR hubs at the default /signalr path.
 */
using Owin;

namespace Now.Web
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.MapSignalR();
        }
    }
}
