/*
 * Sends each SignalR group of DcDispatchStatisticsHub the list from GetDispatchedUnitsStatistics.
 * The key for each group is the text after the group name's first underscore. A single lazily
 * created instance holds the hub's clients. The TickerBase overrides supply the payload and an
 * interval read from configuration.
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
    public class DcDispatchStatisticsTicker : TickerBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the value thread-safely by default, so concurrent first reads of
        /// Instance share one ticker; the public constructor can still make others.
        /// </summary>
        private static readonly Lazy<DcDispatchStatisticsTicker> _instance =
            new Lazy<DcDispatchStatisticsTicker>(
            () => new DcDispatchStatisticsTicker(
                GlobalHost.ConnectionManager.GetHubContext<DcDispatchStatisticsHub>().Clients));
        
        public DcDispatchStatisticsTicker(IHubConnectionContext<dynamic> clients)
            : base(clients)
        {
        }

        public static DcDispatchStatisticsTicker Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        string GetInterval(string groupName)
        {
            // Returns the text after the first '_', so "a_b_c" gives "b_c". With no '_', IndexOf
            // returns -1 and the whole name comes back.
            return groupName.Substring(groupName.IndexOf('_') + 1);
        }

        protected override void GetAndSendData(object state = null)
        {
            var groups = DcDispatchStatisticsHub.GetGroups();

            // Sends nothing when there are no groups or no clients; otherwise each group gets its
            // own freshly queried list.
            if (groups != null && Clients != null)
            {
                foreach (var group in groups)
                {
                    Clients.Group(group).updateCharts(Business.DistributionCenterWorkflow.Instance.GetDispatchedUnitsStatistics(GetInterval(group)).ToList());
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
