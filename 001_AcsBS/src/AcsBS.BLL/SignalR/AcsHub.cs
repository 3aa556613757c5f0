/*
 * Sends a text message to every client connected to this hub through its receiveMessage handler,
 * and drops null or empty messages before looking up the hub context.
 */
using Microsoft.AspNet.SignalR;

namespace AcsBS.BLL.SignalR
{
    /// <summary>
    /// SignalR 门禁推送(HubSendHandle "Acs" → receiveMessage)
    /// </summary>
    public class AcsHub : Hub
    {
        public static void BroadcastToAll(string message)
        {
            if (string.IsNullOrEmpty(message))
                return;

            IHubContext context = GlobalHost.ConnectionManager.GetHubContext<AcsHub>();
            context.Clients.All.receiveMessage(message);
        }
    }
}
