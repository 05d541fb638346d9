/*
 * Drives the combined dashboard: every call sends the moment revenue to all clients, and every
 * 61st call also sends speedometer sectors plus site, sales and history summaries. Sectors are
 * loaded in the constructor and reloaded once an hour has passed since the last successful load.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Now.Business.WorkFlows;
using Now.Entities;
using Now.Web.Hubs;
using System;
using System.Collections.Generic;
using DraririxKernel;
using DraririxKernel.Date;
using DraririxKernel.Services.SignalR;

namespace Now.Web.Tickers
{
    public class NowCombinedTicker : TickerBase
    {
        protected static readonly Lazy<NowCombinedTicker> _instance = new Lazy<NowCombinedTicker>(
            () => new NowCombinedTicker(
                GlobalHost.ConnectionManager.GetHubContext<NowCombinedHub>().Clients
                ));

        public static NowCombinedTicker Instance { get { return _instance.Value; } }
        protected override TimeSpan UpdateInterval { get { return NowWebConfig.NowTicks(DraririxConfig.AppSettings); } }

        private int _counter;
        /// <summary>
        /// Sectors are keyed by hour of day and read with DateTime.Now.Hour (0 to 23). An hour with
        /// no entry sends no sectors.
        /// </summary>
        private Dictionary<int, SpeedoSectors> _speedoSectors;
        /// <summary>
        /// Stays at DateTime.MinValue if the constructor's load returned null, so the first minutes
        /// run retries the load.
        /// </summary>
        private DateTime _lastCheckTime;

        public NowCombinedTicker(IHubConnectionContext<dynamic> clients)
            : base(clients)
        {
            UpdateSectors();
        }

        protected override void GetAndSendData(object state = null)
        {
            _counter++;
            // The counter runs from 1 to 61. Starting from 0, the 61st call exceeds 60, runs the
            // minutes statistics and resets to 0, so the next run comes on call 122.
            if (_counter > 60)
            {
                RunMinutesStatistics();
                _counter = 0;
            }
            RunSecondsStatistics();
        }

        private void RunSecondsStatistics()
        {
            Clients.All.MomentRevenue(DashboardsWorkflow.Instance.GetNowMomentRevenue(PeriodTypes.Today));
        }

        private void RunMinutesStatistics()
        {
            DateTime time = DateTime.Now;
            // Refreshes once at least a full hour has passed since the last successful load.
            if ((time - _lastCheckTime).TotalHours >= 1)
            {
                UpdateSectors();
            }
            if (_speedoSectors != null && _speedoSectors.ContainsKey(time.Hour))
            {
                Clients.All.updateSpeedoSectors(_speedoSectors[time.Hour]);
            }
            Clients.All.SitesSummaries(DashboardsWorkflow.Instance.GetCachedNowSitesSummaries(PeriodTypes.Today, true));
            Clients.All.SalesSummaries(DashboardsWorkflow.Instance.GetNowSalesSummaries(PeriodTypes.Today));
            Clients.All.HistorySitesSummaries(DashboardsWorkflow.Instance.GetNowHistorySitesSummaries());
        }
        
        private void UpdateSectors()
        {
            var speedoSectors = DashboardsWorkflow.Instance.GetSectors();
            if (speedoSectors != null)
            {
                // A null result keeps the previous sectors and time, so the load is retried on the
                // next minutes run instead of an hour later.
                _speedoSectors = speedoSectors;
                _lastCheckTime = DateTime.Now;
            }
        }
    }
}
