/*
 * Sends received-units statistics to each group of the receiving-statistics hub, through one
 * lazily created instance bound to that hub's clients. Each group's name carries the statistics
 * interval after its first underscore, and the refresh period is read from configuration.
 */
using System;
using System.Linq;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Now.Business;
using Now.Entities;
using Now.Web.Hubs;
using DraririxKernel;
using DraririxKernel.Services.SignalR;

namespace Now.Web.Tickers
{
    public class DcReceivingStatisticsTicker : TickerBase
    {
        // Singleton instance
        private static readonly Lazy<DcReceivingStatisticsTicker> _instance =
            new Lazy<DcReceivingStatisticsTicker>(() => new DcReceivingStatisticsTicker(GlobalHost.ConnectionManager.GetHubContext<DcReceivingStatisticsHub>().Clients));

        // Constructor
        public DcReceivingStatisticsTicker(IHubConnectionContext<dynamic> clients) : base(clients) { }
        // Availability
        public static DcReceivingStatisticsTicker Instance { get { return _instance.Value; } }

        // Privates
        private string GetInterval(string groupName)
        {
            // Returns the text after the first underscore, so "dc_15" gives "15". With no
            // underscore, IndexOf gives -1, the start index becomes 0 and the whole name is
            // returned.
            return groupName.Substring(groupName.IndexOf('_') + 1);
        }

        /// <summary>
        /// Основная информация об объеме поступления и количестве поступлений
        /// сгрупированная по интервалам
        /// </summary>
        /// <param name="state"></param>
        protected override void GetAndSendData(object state = null)
        {
            var groups = DcReceivingStatisticsHub.GetGroups();

            if (groups != null && Clients != null)
            {
                foreach (var groupName in groups)
                {
                    // ToList materializes the statistics before they are handed to the client
                    // call, and each call of this method runs one query per group.
                    Clients.Group(groupName).updateCharts(
                        DistributionCenterWorkflow.Instance.GetReceivedUnitsStatistics(GetInterval(groupName)).ToList());
                }
            }
        }

        protected override TimeSpan UpdateInterval
        {
            get { return NowWebConfig.DcStatisticsTicks(DraririxConfig.AppSettings); }
        }
    }
}
