/*
 * Sends today's distribution-center receiving data to each group of the receiving hub, through one
 * lazily created instance bound to that hub's clients. The refresh period comes from the same
 * configuration setting that DistributionCenterTicker uses.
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

namespace Now.Web.Tickers
{
    public class DistributionCenterReceivingTicker : TickerBase
    {
        // Singleton instance
        private static readonly Lazy<DistributionCenterReceivingTicker> _instance =
            new Lazy<DistributionCenterReceivingTicker>(() => new DistributionCenterReceivingTicker(GlobalHost.ConnectionManager.GetHubContext<DistributionCenterReceivingHub>().Clients));

        // Constructor
        public DistributionCenterReceivingTicker(IHubConnectionContext<dynamic> clients) : base(clients) { }
        // Availability
        public static DistributionCenterReceivingTicker Instance { get { return _instance.Value; } }

        protected override void GetAndSendData(object state = null)
        {
            var groups = DistributionCenterReceivingHub.GetGroups();

            if (groups != null)
            {
                foreach (var prodFlag in groups)
                {
                    // Each group name is used as the filter, except "All", which is passed as
                    // null, and the period is always today. Nothing is sent when the hub returns
                    // no group list.
                    Clients.Group(prodFlag).updateDistributionReceivingData(
                        DistributionCenterWorkflow.Instance.GetDistributionCenterReceivingData(PeriodTypes.Today, (prodFlag == "All" ? null : prodFlag)));
                }
            }
        }

        protected override TimeSpan UpdateInterval
        {
            get { return NowWebConfig.DistributionCenterTicks(DraririxConfig.AppSettings); }
        }
    }
}
