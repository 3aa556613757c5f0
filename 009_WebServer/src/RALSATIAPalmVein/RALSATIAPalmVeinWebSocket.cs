/*
 * Runs a WebSocket server on one port. A concurrent dictionary serves as the set of connected
 * sessions, each text message is passed to OnMessage, and SendAll broadcasts to every live
 * session. Start wires the session events before starting and does nothing once a server is
 * running. Stop shuts the server down and forgets all sessions, so Start can be called again.
 */
using SuperSocket.SocketBase.Config;
using SuperWebSocket;
using System;
using System.Collections.Concurrent;

namespace WebServer.RALSATIAPalmVein
{
    /// <summary>
    /// 掌静脉设备的 WebSocket 服务端：设备连到本机端口，按会话收发文本消息；收到的消息交给 OnMessage
    /// </summary>
    public class RALSATIAPalmVeinWebSocket
    {
        public int Port { get; private set; }
        /// <summary>
        /// 收到设备消息（会话, 文本）
        /// </summary>
        public Action<WebSocketSession, string> OnMessage;
        private readonly ConcurrentDictionary<WebSocketSession, bool> sessions = new ConcurrentDictionary<WebSocketSession, bool>();
        private WebSocketServer server;

        public RALSATIAPalmVeinWebSocket(int port)
        {
            Port = port;
        }

        /// <summary>
        /// 在所有地址上监听 Port
        /// </summary>
        public bool Start()
        {
            if (server != null) return true;
            WebSocketServer s = new WebSocketServer();
            s.NewSessionConnected += session => sessions[session] = true;
            s.SessionClosed += (session, reason) => { bool x; sessions.TryRemove(session, out x); };
            s.NewMessageReceived += (session, msg) => OnMessage?.Invoke(session, msg);
            // On failure server stays null, so a later Start call tries again with a new server.
            if (!s.Setup(new RootConfig(), new ServerConfig { Name = "RALSATIAPalmVein", Ip = "Any", Port = Port }) || !s.Start())
                return false;
            server = s;
            return true;
        }

        public void Stop()
        {
            server?.Stop();
            server = null;
            sessions.Clear();
        }

        /// <summary>
        /// 向所有已连接的设备发送文本
        /// </summary>
        public void SendAll(string message)
        {
            // Sessions that have dropped but are not yet removed are skipped by the Connected
            // check.
            foreach (var s in sessions.Keys) if (s.Connected) s.Send(message);
        }
    }
}
