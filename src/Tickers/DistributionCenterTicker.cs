/*
 * Sends today's distribution-center data to each group of the distribution-center hub, through one
 * lazily created instance bound to that hub's clients. It shares its refresh setting with
 * DistributionCenterReceivingTicker and differs from it only in the hub, the workflow call and the
 * client method.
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
    public class DistributionCenterTicker : TickerBase
    {
        // Singleton instance
        private static readonly Lazy<DistributionCenterTicker> _instance =
            new Lazy<DistributionCenterTicker>(() => new DistributionCenterTicker(GlobalHost.ConnectionManager.GetHubContext<DistributionCenterHub>().Clients));

        // Constructor
        public DistributionCenterTicker(IHubConnectionContext<dynamic> clients) : base(clients) { }
        // Availability
        public static DistributionCenterTicker Instance { get { return _instance.Value; } }

        protected override void GetAndSendData(object state = null)
        {
            var groups = DistributionCenterHub.GetGroups();

            if (groups != null)
            {
                foreach (var prodFlag in groups)
                {
                    // Runs one query per group on each call: the group name "All" means no filter
                    // (null), and any other name is passed as it is. A null group list sends
                    // nothing.
                    Clients.Group(prodFlag).updateDistributionData(
                        DistributionCenterWorkflow.Instance.GetDistributionCenterData(PeriodTypes.Today, (prodFlag == "All" ? null : prodFlag)));
                }
            }
        }

        protected override TimeSpan UpdateInterval
        {
            get { return NowWebConfig.DistributionCenterTicks(DraririxConfig.AppSettings); }
        }
    }
}
