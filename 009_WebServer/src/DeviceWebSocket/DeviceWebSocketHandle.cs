/*
 * Holds one shared palm-vein WebSocket server on port 9001, created by a static field initializer;
 * Init has an empty body.
 */
using AcsSystem;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Command;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;
using SuperSocket.SocketBase.Protocol;
using SuperWebSocket;
using SuperWebSocket.Command;
using System.Collections.Concurrent;
using System.Security.Policy;
using System.Web.Script.Serialization;
using WebServer.RALSATIAPalmVein;

namespace DeviceWebSocket
{
    public class DeviceWebSocketHandle
    {
        public static WebServer.RALSATIAPalmVein.RALSATIAPalmVeinWebSocket deviceWebSocketServer = new RALSATIAPalmVeinWebSocket(9001);

        public static void Init()
        {
        }
    }
}
