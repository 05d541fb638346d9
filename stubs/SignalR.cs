// Stand-in for SignalR and its OWIN host, whose packages are not served. Only the members that the
// hubs, tickers and Startup use, and a plain transport instead of SignalR's own:
//   POST /signalr/{hub}/{method}  body {"connectionId": "...", "args": [...]} calls a hub method
//                                 (a connection's first call to a hub runs its OnConnected, and the
//                                 method "connect" does only that);
//   GET  /signalr/poll?connectionId=...  answers the calls sent to that connection since its last
//                                 poll, as [{"hub": ..., "method": ..., "args": [...]}].
// SignalRModule (registered in Web.config) does the OWIN host's part: it runs the start class that
// the setting owin:AppStartup names once, and serves the path that MapSignalR maps.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Owin
{
    public interface IAppBuilder
    {
    }

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder app)
        {
            SignalRModule.Path = "/signalr";
            return app;
        }
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHubConnectionContext<T>
    {
        T All { get; }

        T Group(string groupName);
    }
}

namespace Microsoft.AspNet.SignalR
{
    public static class GlobalHost
    {
        private static readonly ConnectionManager _connectionManager = new ConnectionManager();

        public static ConnectionManager ConnectionManager { get { return _connectionManager; } }
    }

    public class ConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub
        {
            // Only the class name names the hub in this stub; SignalR also honours a HubName
            // attribute on the hub class.
            return new HubContext(typeof(T).Name);
        }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IGroupManager
    {
        Task Add(string connectionId, string groupName);
    }

    public class HubCallerContext
    {
        public HubCallerContext(string connectionId)
        {
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; private set; }
    }

    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public IGroupManager Groups { get; set; }

        public virtual Task OnConnected()
        {
            return Task.FromResult(0);
        }
    }

    /// <summary>
    /// The connections of each hub and group, and the calls queued for each connection.
    /// </summary>
    internal class HubContext : IHubContext, IHubConnectionContext<object>, IGroupManager
    {
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, bool>> _members =
            new ConcurrentDictionary<string, ConcurrentDictionary<string, bool>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly ConcurrentDictionary<string, ConcurrentQueue<object>> Queues =
            new ConcurrentDictionary<string, ConcurrentQueue<object>>();

        private readonly string _hub;

        public HubContext(string hub)
        {
            _hub = hub;
        }

        private static ConcurrentDictionary<string, bool> Members(string key)
        {
            return _members.GetOrAdd(key, k => new ConcurrentDictionary<string, bool>());
        }

        /// <summary>
        /// Adds a connection to the hub; true when it is new there.
        /// </summary>
        public bool Connect(string connectionId)
        {
            Queues.GetOrAdd(connectionId, id => new ConcurrentQueue<object>());
            // This stub never removes a connection from a hub or group, so All and every group
            // keep each connection ever made; SignalR drops a connection once it disconnects.
            return Members(_hub).TryAdd(connectionId, true);
        }

        public IHubConnectionContext<dynamic> Clients { get { return this; } }

        public object All { get { return new ClientProxy(_hub, Members(_hub).Keys); } }

        public object Group(string groupName)
        {
            return new ClientProxy(_hub, Members(_hub + "/" + groupName).Keys);
        }

        public Task Add(string connectionId, string groupName)
        {
            Members(_hub + "/" + groupName)[connectionId] = true;
            return Task.FromResult(0);
        }

        private class ClientProxy : DynamicObject
        {
            private readonly string _hub;
            private readonly IEnumerable<string> _connections;

            public ClientProxy(string hub, IEnumerable<string> connections)
            {
                _hub = hub;
                _connections = connections;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                foreach (var connection in _connections)
                {
                    var queue = Queues[connection];
                    queue.Enqueue(new { hub = _hub, method = binder.Name, args });
                    // A connection that stops polling keeps only its latest calls.
                    object dropped;
                    while (queue.Count > 1000 && queue.TryDequeue(out dropped))
                    {
                    }
                }
                result = Task.FromResult(0);
                return true;
            }
        }
    }

    public class SignalRModule : IHttpModule
    {
        private static readonly object _startLock = new object();
        private static Assembly _appAssembly;

        internal static string Path { get; set; }

        public void Init(HttpApplication application)
        {
            lock (_startLock)
            {
                if (_appAssembly == null)
                {
                    var startup = Type.GetType(ConfigurationManager.AppSettings["owin:AppStartup"], true);
                    startup.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup), new object[] { new AppBuilder() });
                    _appAssembly = startup.Assembly;
                }
            }
            application.BeginRequest += (sender, e) =>
            {
                var context = application.Context;
                if (Path != null && context.Request.Path.StartsWith(Path + "/", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.ContentType = "application/json";
                    context.Response.Write(JsonConvert.SerializeObject(Process(context.Request)));
                    application.CompleteRequest();
                }
            };
        }

        private static object Process(HttpRequest request)
        {
            var parts = request.Path.Substring(Path.Length + 1).Split('/');
            if (parts.Length == 1 && parts[0] == "poll")
            {
                ConcurrentQueue<object> queue;
                var calls = new List<object>();
                object call;
                if (HubContext.Queues.TryGetValue(request.QueryString["connectionId"] ?? "", out queue))
                    while (queue.TryDequeue(out call))
                        calls.Add(call);
                return calls;
            }

            var body = JObject.Parse(new StreamReader(request.InputStream).ReadToEnd());
            var connectionId = (string)body["connectionId"];
            var args = (JArray)body["args"] ?? new JArray();
            var hubType = _appAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(Hub)) && string.Equals(t.Name, parts[0], StringComparison.OrdinalIgnoreCase));
            var context = new HubContext(hubType.Name);
            var hub = (Hub)Activator.CreateInstance(hubType);
            hub.Context = new HubCallerContext(connectionId);
            hub.Groups = context;
            if (context.Connect(connectionId))
                hub.OnConnected().Wait();
            if (parts[1] == "connect")
                return new { result = (object)null };
            var method = hubType.GetMethods().First(m => string.Equals(m.Name, parts[1], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
            var result = method.Invoke(hub, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
            var task = result as Task;
            if (task != null)
            {
                task.Wait();
                result = null;
            }
            return new { result };
        }

        private class AppBuilder : Owin.IAppBuilder
        {
        }

        public void Dispose()
        {
        }
    }
}
