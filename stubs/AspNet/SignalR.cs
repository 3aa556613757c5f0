// Stand-in for Microsoft.AspNet.SignalR (server side, not served here): Hub, Hubs namespace, GlobalHost.ConnectionManager,
// IHubContext with Clients.All as a dynamic proxy. No browser transport: a call such as Clients.All.receiveMessage(msg)
// is accepted and goes nowhere.
using System.Dynamic;

namespace Microsoft.AspNet.SignalR.Hubs
{
    /// <summary>Client side of a hub: every method call on All is accepted.</summary>
    public class HubConnectionContext
    {
        public dynamic All { get; } = new ClientProxy();
    }

    /// <summary>Dynamic proxy: any method call on it succeeds and does nothing.</summary>
    internal class ClientProxy : DynamicObject
    {
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            return true;
        }
    }
}

namespace Microsoft.AspNet.SignalR
{
    using Microsoft.AspNet.SignalR.Hubs;

    /// <summary>Base class of a hub.</summary>
    public abstract class Hub
    {
        public HubConnectionContext Clients { get; } = new HubConnectionContext();
    }

    /// <summary>A hub's context outside a hub call.</summary>
    public interface IHubContext
    {
        HubConnectionContext Clients { get; }
    }

    /// <summary>Gives hub contexts.</summary>
    public class ConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub { return new HubContext(); }
    }

    internal class HubContext : IHubContext
    {
        public HubConnectionContext Clients { get; } = new HubConnectionContext();
    }

    /// <summary>Global SignalR objects.</summary>
    public static class GlobalHost
    {
        public static ConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }
}
