using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;

namespace Now.Web.Hubs
{
    /// <summary>
    /// A hub whose clients join groups and whose ticker starts when a client connects; GetGroups
    /// gives the groups of THub that have members.
    /// </summary>
    public abstract class GroupHub<THub> : Hub where THub : GroupHub<THub>
    {
        private static readonly ConcurrentDictionary<string, bool> _groups = new ConcurrentDictionary<string, bool>();

        public static IEnumerable<string> GetGroups()
        {
            return _groups.Keys.ToList();
        }

        /// <summary>
        /// The hub's ticker; making it starts its timer.
        /// </summary>
        protected abstract object Ticker { get; }

        /// <summary>
        /// Put before the name that a client joins: a statistics hub names its groups
        /// "{hub}_{interval}", as the tickers' GetInterval reads them.
        /// </summary>
        protected virtual string GroupPrefix { get { return ""; } }

        public override Task OnConnected()
        {
            GC.KeepAlive(Ticker);
            return base.OnConnected();
        }

        public Task JoinGroup(string name)
        {
            var groupName = GroupPrefix + name;
            _groups[groupName] = true;
            return Groups.Add(Context.ConnectionId, groupName);
        }
    }
}
