/*
 * Sends a message to every connected EventHub client's receiveMessage handler, either when a
 * client calls SendMessage or when server code calls BroadcastToAll.
 */
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace AcsBS.BLL.SignalR
{
    public class EventHub : Hub
    {
        public void SendMessage(string message)
        {
            Clients.All.receiveMessage(message);
        }

        public static void BroadcastToAll(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            // A static method has no instance Clients property, so it gets the hub context from
            // the global connection manager.
            IHubContext context = GlobalHost.ConnectionManager.GetHubContext<EventHub>();
            context.Clients.All.receiveMessage(message);
        }
    }
}
