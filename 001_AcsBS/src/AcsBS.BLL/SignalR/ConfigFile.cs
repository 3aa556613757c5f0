/*
 * Routes a message by hub name to that hub's static BroadcastToAll once Load registers SendData as
 * the hub action on WebServer.HubSendHandle.
 */
using AcsBS.BLL.SignalR;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace AcsBS.BLL.SignalR
{
    public class HubHandle
    {
        public static void Load()
        {
            WebServer.HubSendHandle.SetHubAction(SendData);
        }

        private static void SendData(string HubName, string msg)
        {
            switch (HubName)
            {
                case "Acs":
                    AcsHub.BroadcastToAll(msg);
                    break;
                case "Event":
                    EventHub.BroadcastToAll(msg);
                    break;
                // Names other than "Acs" and "Event" are dropped silently, and matching is
                // case-sensitive.
                default:
                    break;
            }
        }
    }
}
