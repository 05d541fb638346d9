/*
 * Pushes delivery-cost figures to every client of the consolidation hub, through one lazily
 * created instance bound to that hub's clients. A timer built in the constructor first fires 3
 * seconds after creation and then every 3 seconds, running the unforced update, while a hub
 * connection runs the forced one. Both paths fetch the total under one lock. When the total
 * changed, or the update is forced, they send three messages, the total last, and then store the
 * total for the next comparison.
 */
using System;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Now.Business;
using Now.Entities;
using Now.Web.Hubs;
using DraririxKernel;
using DraririxKernel.Date;
using DraririxKernel.Services.SignalR;
using System.Threading;

namespace Now.Web.Tickers
{
    public class ConsolidationTicker
    {
        // Singleton instance
        private static readonly Lazy<ConsolidationTicker> _instance =
            new Lazy<ConsolidationTicker>(() => new ConsolidationTicker(GlobalHost.ConnectionManager.GetHubContext<ConsolidationHub>().Clients));
        private IHubConnectionContext<dynamic> Clients { get; set; }

        /// <summary>
        /// Lock object that keeps a timer tick and a connection-triggered update from fetching,
        /// sending and storing the previous total at the same time.
        /// </summary>
        private readonly object _update = new object();
        private readonly TimeSpan _updateInterval = TimeSpan.FromMilliseconds(3000);

        /// <summary>
        /// Held in a field so the timer stays referenced for the life of the instance, because an
        /// unreferenced System.Threading.Timer can be collected and stop firing.
        /// </summary>
        private readonly Timer _timer;
        private volatile TotalDeliveryCosts _prevTotalDeliveryCosts = null;

        public ConsolidationTicker(IHubConnectionContext<dynamic> clients)
        {
            Clients = clients;
            _timer = new Timer(UpdateDeliveryCostsTimerCallback, null, _updateInterval, _updateInterval);
        }

        public static ConsolidationTicker Instance { get { return _instance.Value; } }
        
        private void UpdateDeliveryCostsTimerCallback(object state)
        {
            UpdateDeliveryCosts(false);
        }

        private void UpdateDeliveryCosts(bool force)
        {
            lock (_update)
            {
                var val = ConsolidationWorkflow.Instance.GetTotalDeliveryCosts();
                // TotalDeliveryCosts compares by value, so an unchanged total is not sent again.
                if (force || _prevTotalDeliveryCosts != val)
                {
                    BroadcastDeliveryCosts(ConsolidationWorkflow.Instance.GetDispatchedOrdersStats());
                    BroadcastCountriesSummary(ConsolidationWorkflow.Instance.GetDeliveryCostCountriesStatistics());
                    BroadcastTotalDeliveryCosts(val);
                    _prevTotalDeliveryCosts = val;
                }
            }
        }

        internal void OnConsolidationHubConnected()
        {
            // Forced so that a newly connected client gets data even when the total has not
            // changed, though the broadcast still goes to all clients.
            UpdateDeliveryCosts(true);
        }

        private void BroadcastCountriesSummary(System.Collections.Generic.IEnumerable<ConsolidationLocationSummary> summary)
        {
            if (summary != null)
            {
                Clients.All.updateDeliveryCostCountriesSummary(summary);
            }
        } 

        private void BroadcastDeliveryCosts(System.Collections.Generic.IEnumerable<DispatchedOrdersForPeriod> summary)
        {
            if (summary != null)
            {
                Clients.All.updateDeliveryCost(summary);
            }
        }
        private void BroadcastTotalDeliveryCosts(TotalDeliveryCosts summary)
        {
            if (summary != null)
            {
                Clients.All.updateTotalDeliveryCost(summary);
            }
        } 
    }
}
