/*
 * Pushes live revenue figures for the current day to every client connected to NowHub, through one
 * lazily created shared instance. On each tick, GetAndSendData first passes the latest total
 * revenue through CheckTotalRevenue. Only when the total has changed enough does it go on to
 * refresh and send the speedometer sectors, the total, the TTLM and TTLY revenues, and the country
 * and sales summaries. The Check methods keep the last value they sent in volatile fields and
 * return null to suppress a repeat. The Broadcast methods skip null values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using DraririxKernel;
using DraririxKernel.Date;
using DraririxKernel.Services.SignalR;
using Now.Business;
using Now.Entities;
using Now.Web.Hubs;
using DraririxKernel.Extensions;

namespace Now.Web.Tickers
{
    public class NowTicker : TickerBase
    {
        /// <summary>
        /// Lazy builds the single instance on first access to Instance, bound to the NowHub client
        /// set.
        /// </summary>
        protected static readonly Lazy<NowTicker> _instance = new Lazy<NowTicker>(() =>  new NowTicker(GlobalHost.ConnectionManager.GetHubContext<NowHub>().Clients));
        private volatile RevenueNow _prevRevenueNow;
        private volatile IEnumerable<SaleSummary> _prevSalesSummary;
        private volatile IEnumerable<CountrySummary> _prevCountriesSummary;
        private volatile Dictionary<int, SpeedoSectors> _speedoSectors;
        /// <summary>
        /// Stays at its default when the constructor's load returns null, so the first tick retries
        /// at once.
        /// </summary>
        private DateTime _lastCheckTime;

        public NowTicker(IHubConnectionContext<dynamic> clients)
            : base(clients)
        {
            UpdateSectors();
        }

        public static NowTicker Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        protected override TimeSpan UpdateInterval
        {
            get
            {
                return NowWebConfig.NowTicks(DraririxConfig.AppSettings);
            }
        }

        /// <summary>
        /// A null result keeps the previous sectors and time, so clients keep getting the last good
        /// data.
        /// </summary>
        private void UpdateSectors()
        {
            var speedoSectors = RevenueWorkflow.Instance.GetSectors();
            if (speedoSectors != null)
            {
                _speedoSectors = speedoSectors;
                _lastCheckTime = DateTime.Now;
            }
        }

        protected override void GetAndSendData(object state = null)
        {
            // A null here means nothing at all is sent this tick, including sectors and summaries.
            var revenueNow = CheckTotalRevenue(RevenueWorkflow.Instance.GetRevenueNow(Period.Today, true));
            if (revenueNow != null)
            {
                var now = DateTime.Now;
                // Sectors reload once at least a full hour has passed since the last successful
                // load; a failed load leaves the old time and retries next tick.
                if ((now - _lastCheckTime).TotalHours >= 1)
                {
                    UpdateSectors();
                }

                // Sectors are looked up by the current hour (0–23) and resent on every tick that
                // passes the total check. A missing hour sends nothing.
                if (_speedoSectors != null && _speedoSectors.ContainsKey(now.Hour))
                    BroadcastSpeedoSectors(_speedoSectors[now.Hour]);

                BroadcastTotalRevenue(revenueNow);

                // TTL revenue is not compared with earlier values, so it goes out on every tick
                // that passes the total check.
                BroadcastTTLRevenue(CheckTTLTotalRevenue(GetTTL()));

                BroadcastCountriesSummary(CheckCountriesSummary(RevenueWorkflow.Instance.GetCountriesStatistics(Period.Today)));

                BroadcastSalesSummary(CheckSalesSummary(RevenueWorkflow.Instance.GetSalesStatistics(Period.Today)));
            }
        }

        private Dictionary<string, RevenueNow> CheckTTLTotalRevenue(Dictionary<string, RevenueNow> data)
        {
            return data;
        }

        /// <summary>
        /// Keys are the PeriodTypes names. The values can be null, but the dictionary itself never
        /// is.
        /// </summary>
        private Dictionary<string, RevenueNow> GetTTL()
        {
            var result = new Dictionary<string, RevenueNow>()
            {
                { PeriodTypes.TTLM.ToString(), RevenueWorkflow.Instance.GetRevenueNow(Period.TTLM, false) },
                { PeriodTypes.TTLY.ToString(), RevenueWorkflow.Instance.GetRevenueNow(Period.TTLY, false) }
            };
            return result;
        }

        private IEnumerable<CountrySummary> CheckCountriesSummary(IEnumerable<CountrySummary> countriesSummary)
        {
            // The first call returns its input, even if it is empty or null. Later calls suppress
            // lists that are element-wise equal to the last one or are empty. A null input clears
            // the stored list.
            if (_prevCountriesSummary != null && countriesSummary != null
                    && (countriesSummary.SequenceEqual(_prevCountriesSummary) || countriesSummary.IsEmpty()))
                return null;
            _prevCountriesSummary = countriesSummary;
            return countriesSummary;
        }
        
        private IEnumerable<SaleSummary> CheckSalesSummary(IEnumerable<SaleSummary> salesSummary)
        {
            if (_prevSalesSummary != null && salesSummary != null
                    && (salesSummary.SequenceEqual(_prevSalesSummary) || salesSummary.IsEmpty()))
                return null;
            _prevSalesSummary = salesSummary;
            return salesSummary;
        }
        private RevenueNow CheckTotalRevenue(RevenueNow revenueNow)
        {
            if (_prevRevenueNow != null)
            {
                // Suppression compares with the last sent value, not the last fetched one. For
                // example, with 100 stored, 105 and 109 are dropped, 111 is sent and stored. A
                // zero PerDay is also dropped.
                if (revenueNow == null || _prevRevenueNow == revenueNow || Math.Abs(revenueNow.PerMinute - _prevRevenueNow.PerMinute) < 10 ||
                    revenueNow.PerDay == 0)
                    return null;
            }
            _prevRevenueNow = revenueNow;
            return revenueNow;
        }
        /// <summary>
        /// The dynamic member names must match the handlers registered by the clients.
        /// </summary>
        private void BroadcastSalesSummary(IEnumerable<SaleSummary> summary)
        {
            if (summary != null)
            {
                Clients.All.updateSalesSummary(summary);
            }
        }
        private void BroadcastCountriesSummary(IEnumerable<CountrySummary> summary)
        {
            if (summary != null)
            {
                Clients.All.updateCountriesSummary(summary);
            }
        }
        private void BroadcastTotalRevenue(RevenueNow revenue)
        {
            if (revenue != null)
            {
                Clients.All.updateTotalRevenue(revenue);
            }
        }
        private void BroadcastTTLRevenue(Dictionary<string, RevenueNow> revenues)
        {
            if (revenues != null)
            {
                Clients.All.updateTTLMTotalRevenue(revenues);
            }
        }
        private void BroadcastSpeedoSectors(SpeedoSectors speedoSectors)
        {
            Clients.All.updateSpeedoSectors(speedoSectors);
        }
    }
}
