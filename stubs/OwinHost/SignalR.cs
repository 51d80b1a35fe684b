// Stand-in for the Microsoft.AspNet.SignalR server: hubs under /signalr over the long-polling
// transport (negotiate, connect, start, send, poll, abort, ping), far enough for the .NET and
// jQuery clients to call hub methods and receive Clients.All calls.
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Microsoft.AspNet.SignalR
{
    public abstract class Hub
    {
        public HubClients Clients { get; internal set; }
    }

    public class HubClients
    {
        public dynamic All { get; internal set; }
    }

    /// <summary>
    /// Clients.All: a call by any name goes to every connection of the hub.
    /// </summary>
    internal class AllClients : System.Dynamic.DynamicObject
    {
        internal string Hub;

        public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
        {
            var message = JObject.FromObject(new { H = Hub, M = binder.Name, A = args });
            foreach (var connection in global::Owin.OwinExtensions.Connections.Values.Where(c => c.Hubs.Contains(Hub.ToLower())))
            {
                connection.Messages.Enqueue(message);
                connection.Signal.Release();
            }
            result = Task.FromResult(0);
            return true;
        }
    }
}

namespace Owin
{
    public static class OwinExtensions
    {
        internal class Connection
        {
            public string[] Hubs;
            public long MessageId;
            public ConcurrentQueue<JObject> Messages = new ConcurrentQueue<JObject>();
            public SemaphoreSlim Signal = new SemaphoreSlim(0);
        }

        internal static readonly ConcurrentDictionary<string, Connection> Connections = new ConcurrentDictionary<string, Connection>();

        public static void MapSignalR(this IAppBuilder app)
        {
            app.Use(async (context, next) =>
            {
                string path = context.Request.Url.AbsolutePath.ToLower();
                if (!path.StartsWith("/signalr/"))
                {
                    await next();
                    return;
                }
                object answer = await Answer(path.Substring("/signalr/".Length), context.Request);
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                context.Response.ContentType = "application/json; charset=UTF-8";
                context.Response.AppendHeader("Cache-Control", "no-cache");
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
            });
        }

        private static async Task<object> Answer(string action, HttpListenerRequest request)
        {
            string token = request.QueryString["connectionToken"];
            Connection connection = null;
            if (token != null)
                Connections.TryGetValue(token, out connection);
            switch (action)
            {
                case "negotiate":
                    string id = Guid.NewGuid().ToString();
                    var hubs = JArray.Parse(request.QueryString["connectionData"] ?? "[]");
                    Connections[id] = new Connection { Hubs = hubs.Select(h => ((string)(h["name"] ?? h["Name"])).ToLower()).ToArray() };
                    // KeepAliveTimeout null tells clients that no keep-alives come, and
                    // TryWebSockets false keeps them on long polling; the real server announces a
                    // keep-alive by default and offers WebSockets where the host supports them.
                    return new
                    {
                        Url = "/signalr",
                        ConnectionToken = id,
                        ConnectionId = id,
                        KeepAliveTimeout = (double?)null,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = request.QueryString["clientProtocol"],
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0
                    };
                case "connect":
                    return new { C = (connection.MessageId++).ToString(), S = 1, M = new JObject[0] };
                case "start":
                    return new { Response = "started" };
                case "ping":
                    return new { Response = "pong" };
                case "abort":
                    // Ends the connection's pending poll.
                    if (Connections.TryRemove(token, out connection))
                        connection.Signal.Release();
                    return new { };
                case "send":
                    string data = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd())["data"];
                    return Invoke(JObject.Parse(data));
                default:
                    // poll and reconnect: wait for a message, then hand on all that are queued.
                    if (connection == null)
                        return new { C = "0", D = 1, M = new JObject[0] };
                    await connection.Signal.WaitAsync(20000);
                    var messages = new System.Collections.Generic.List<JObject>();
                    while (connection.Messages.TryDequeue(out JObject message))
                        messages.Add(message);
                    return new { C = (connection.MessageId++).ToString(), M = messages };
            }
        }

        /// <summary>
        /// Calls the hub method named in the invocation on a new hub instance.
        /// </summary>
        private static object Invoke(JObject invocation)
        {
            string hubName = (string)invocation["H"];
            var args = (JArray)invocation["A"] ?? new JArray();
            try
            {
                // Hubs are found by class name alone, here and for Clients.All; real SignalR also
                // honours a [HubName] attribute.
                Type hubType = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return new Type[0]; } })
                    .First(t => typeof(Hub).IsAssignableFrom(t) && t.Name.Equals(hubName, StringComparison.OrdinalIgnoreCase));
                MethodInfo method = hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .First(m => m.Name.Equals((string)invocation["M"], StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Count);
                var hub = (Hub)Activator.CreateInstance(hubType);
                hub.Clients = new HubClients { All = new AllClients { Hub = hubType.Name } };
                object result = method.Invoke(hub, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
                if (result is Task task)
                {
                    // A returned Task is waited on and its value dropped, so a Task<T> method
                    // answers null here; real SignalR sends the task's result.
                    task.Wait();
                    result = null;
                }
                return new { I = invocation["I"], R = result };
            }
            catch (Exception ex)
            {
                // The exception's message goes to the caller as it is; real SignalR sends a
                // generic error unless detailed errors are switched on.
                return new { I = invocation["I"], E = (ex.InnerException ?? ex).Message };
            }
        }
    }
}
