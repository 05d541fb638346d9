/*
 * Sends each SignalR group of DcPickingStatisticsHub the list from GetPickedUnitsStatistics. Each
 * list is queried for the group name's suffix after its first underscore. The single instance is
 * created on first use from the hub's clients. The send period comes from the same configuration
 * setting the other statistics tickers use.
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
    public class DcPickingStatisticsTicker : TickerBase
    {
        /// <summary>
        /// Lazy&lt;T&gt; creates the value thread-safely by default, so the first concurrent reads
        /// of Instance get one shared ticker.
        /// </summary>
        private static readonly Lazy<DcPickingStatisticsTicker> _instance =
            new Lazy<DcPickingStatisticsTicker>(
            () => new DcPickingStatisticsTicker(GlobalHost.ConnectionManager.GetHubContext<DcPickingStatisticsHub>().Clients));
        
        public DcPickingStatisticsTicker(IHubConnectionContext<dynamic> clients)
            : base(clients)
        {
        }

        public static DcPickingStatisticsTicker Instance
        {
            get
            {
                return _instance.Value;
            }
        }

        string GetInterval(string groupName)
        {
            // Returns the text after the first '_': "x_1" gives "1". Without '_', IndexOf gives
            // -1, so the full name is returned.
            return groupName.Substring(groupName.IndexOf('_') + 1);
        }

        protected override void GetAndSendData(object state = null)
        {
            var groups = DcPickingStatisticsHub.GetGroups();

            // Sends nothing without groups or clients; the statistics are queried again for every
            // group on each call.
            if (groups != null && Clients != null)
            {
                foreach (var group in groups)
                {
                    Clients.Group(group).updateCharts(Business.DistributionCenterWorkflow.Instance.GetPickedUnitsStatistics(GetInterval(group)).ToList());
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
