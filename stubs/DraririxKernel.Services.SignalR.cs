// Stand-in for the ticker base class of the maker's library DraririxKernel, which cannot be had.
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.AspNet.SignalR.Hubs;

namespace DraririxKernel.Services.SignalR
{
    /// <summary>
    /// A timer that calls GetAndSendData every UpdateInterval, the first time one interval after
    /// the ticker is made.
    /// </summary>
    public abstract class TickerBase
    {
        private readonly Timer _timer;

        protected TickerBase(IHubConnectionContext<dynamic> clients)
        {
            Clients = clients;
            _timer = new Timer(Tick, null, UpdateInterval, UpdateInterval);
        }

        protected IHubConnectionContext<dynamic> Clients { get; private set; }

        protected abstract TimeSpan UpdateInterval { get; }

        protected abstract void GetAndSendData(object state = null);

        private void Tick(object state)
        {
            // A timer thread has no caller to take an exception: it is logged, and the next tick runs.
            try
            {
                GetAndSendData(state);
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.ToString());
            }
        }
    }
}
