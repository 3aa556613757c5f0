// Stand-in for Microsoft.AspNet.SignalR (server side, not served here): Hub, Hubs namespace, GlobalHost.ConnectionManager,
// IHubContext with Clients.All as a dynamic proxy. No browser transport: a call such as Clients.All.receiveMessage(msg)
// is handed to GlobalHost.Sent (hub name, client method, arguments) so that a host or a test can forward or observe it.
using System;
using System.Dynamic;

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>Client side of a hub: All is a dynamic proxy whose calls go to GlobalHost.Sent.</summary>
    public interface IHubConnectionContext
    {
        dynamic All { get; }
    }

    /// <summary>Dynamic proxy: every method call on it is one message to all clients.</summary>
    public class ClientProxy : DynamicObject
    {
        private readonly string hubName;
        public ClientProxy(string hubName) { this.hubName = hubName; }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            GlobalHost.Raise(hubName, binder.Name, args);
            result = null;
            return true;
        }
    }

    internal class HubConnectionContext : IHubConnectionContext
    {
        private readonly ClientProxy all;
        public HubConnectionContext(string hubName) { all = new ClientProxy(hubName); }
        public dynamic All { get { return all; } }
    }
}

namespace Microsoft.AspNet.SignalR
{
    using Microsoft.AspNet.SignalR.Hubs;

    /// <summary>Base class of a hub.</summary>
    public abstract class Hub : IDisposable
    {
        private IHubConnectionContext clients;
        public IHubConnectionContext Clients
        {
            get { return clients ?? (clients = new HubConnectionContext(GetType().Name)); }
            set { clients = value; }
        }
        public void Dispose() { }
    }

    /// <summary>A hub's context outside a hub call.</summary>
    public interface IHubContext
    {
        IHubConnectionContext Clients { get; }
    }

    /// <summary>Gives hub contexts.</summary>
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
        IHubContext GetHubContext(string hubName);
    }

    internal class HubContext : IHubContext
    {
        public HubContext(string hubName) { Clients = new HubConnectionContext(hubName); }
        public IHubConnectionContext Clients { get; private set; }
    }

    internal class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub { return new HubContext(typeof(T).Name); }
        public IHubContext GetHubContext(string hubName) { return new HubContext(hubName); }
    }

    /// <summary>Global SignalR objects.</summary>
    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();

        /// <summary>Raised for every client call: hub name, client method, arguments.</summary>
        public static event Action<string, string, object[]> Sent;

        internal static void Raise(string hub, string method, object[] args)
        {
            var h = Sent;
            if (h != null) h(hub, method, args);
        }
    }
}
