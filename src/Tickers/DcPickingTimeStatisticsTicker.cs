/*
 * Sends each SignalR group of DcPickingTimeStatisticsHub the list from GetPickingTimeStatistics.
 * Each list is keyed by the part of the group name after its first underscore. One lazily built
 * instance wraps the hub's clients. The TickerBase overrides provide the per-group payload and a
 * period taken from the shared statistics setting.
 */
using DraririxKernel;
using DraririxKernel.Services.SignalR;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Now.Business;
using Now.Entities;
using Now.Web.Hubs;
using System;
using System.Linq;

namespace Now.Web.Tickers
{
    public class DcPickingTimeStatisticsTicker : TickerBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so Instance yields one shared ticker even when
        /// first read concurrently.
        /// </summary>
        private static readonly Lazy<DcPickingTimeStatisticsTicker> _instance =
            new Lazy<DcPickingTimeStatisticsTicker>(
                () =>
                    new DcPickingTimeStatisticsTicker(
                        GlobalHost.ConnectionManager.GetHubContext<DcPickingTimeStatisticsHub>()
                            .Clients));
        
        public DcPickingTimeStatisticsTicker(IHubConnectionContext<dynamic> clients)
            : base(clients)
        {
        }

        public static DcPickingTimeStatisticsTicker Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        string GetInterval(string groupName)
        {
            // Takes everything after the first '_', so "g_a_b" yields "a_b". A name without '_'
            // yields itself, because IndexOf returns -1.
            return groupName.Substring(groupName.IndexOf('_') + 1);
        }

        protected override void GetAndSendData(object state = null)
        {
            var groups = DcPickingTimeStatisticsHub.GetGroups();

            // Skips sending when there are no groups or no clients. Two groups with the same
            // suffix each trigger their own query.
            if (groups != null && Clients != null)
            {
                foreach (var group in groups)
                {
                    Clients.Group(group).updateCharts(Business.DistributionCenterWorkflow.Instance.GetPickingTimeStatistics(GetInterval(group)).ToList());
                }
            }
        }

        protected override TimeSpan UpdateInterval
        {
            get
            {
                return NowWebConfig.DcStatisticsTicks(DraririxConfig.AppSettings);
            }
        }

        
    }
}
