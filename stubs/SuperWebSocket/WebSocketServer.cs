// Stand-in for SuperWebSocket (the SuperSocket 1.6 WebSocket server, not served here): the members that
// 009_WebServer and 010_demo call, handing the WebSocket work to websocket-sharp (NuGet WebSocketSharp-netstandard 1.0.1).
// websocket-sharp routes by path: this server answers on the path "/" only.
using System;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperWebSocket
{
    /// <summary>
    /// WebSocket 服务
    /// </summary>
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;

        /// <summary>
        /// 配置服务(Ip "Any" 为所有地址)
        /// </summary>
        public bool Setup(RootConfig rootConfig, ServerConfig config, object socketServerFactory = null, object receiveFilterFactory = null, ConsoleLogFactory logFactory = null)
        {
            try
            {
                // MaxConnectionNumber, MaxRequestLength and the factory arguments are ignored
                // here, whereas SuperSocket enforces the connection and request-length limits.
                IPAddress ip = string.IsNullOrEmpty(config.Ip) || config.Ip == "Any" ? IPAddress.Any : config.Ip == "IPv6Any" ? IPAddress.IPv6Any : IPAddress.Parse(config.Ip);
                server = new WebSocketSharp.Server.WebSocketServer(ip, config.Port);
                server.AddWebSocketService<Behavior>("/", () => new Behavior(this));
                return true;
            }
            catch (Exception ex)
            {
                logFactory?.Error(config.Name + " " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public bool Start()
        {
            if (server == null)
            {
                return false;
            }
            server.Start();
            return server.IsListening;
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void Stop()
        {
            if (server != null && server.IsListening)
            {
                server.Stop();
            }
        }

        /// <summary>
        /// 一个连接: websocket-sharp 的会话
        /// </summary>
        internal class Behavior : WebSocketBehavior
        {
            private readonly WebSocketServer owner;
            private WebSocketSession session;

            public Behavior(WebSocketServer owner)
            {
                this.owner = owner;
            }

            internal void SendText(string message)
            {
                Send(message);
            }

            protected override void OnOpen()
            {
                session = new WebSocketSession(this);
                owner.NewSessionConnected?.Invoke(session);
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                // Binary frames are dropped here; SuperWebSocket passes them to its
                // NewDataReceived event, which this stub does not have.
                if (e.IsText)
                {
                    owner.NewMessageReceived?.Invoke(session, e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                // Every close maps to ClientClosing or SocketError, so the other reasons
                // SuperSocket reports, such as ServerShutdown or TimeOut, never reach
                // SessionClosed here.
                owner.SessionClosed?.Invoke(session, e.Code == (ushort)CloseStatusCode.Normal || e.Code == (ushort)CloseStatusCode.Away ? CloseReason.ClientClosing : CloseReason.SocketError);
            }
        }
    }

    /// <summary>
    /// WebSocket 会话
    /// </summary>
    public class WebSocketSession
    {
        private readonly WebSocketServer.Behavior behavior;

        internal WebSocketSession(WebSocketServer.Behavior behavior)
        {
            this.behavior = behavior;
            Path = behavior.Context.RequestUri.PathAndQuery;
        }

        /// <summary>
        /// 请求路径
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 是否连接中
        /// </summary>
        public bool Connected
        {
            get { return behavior.State == WebSocketState.Open; }
        }

        /// <summary>
        /// 发送文本
        /// </summary>
        public void Send(string message)
        {
            behavior.SendText(message);
        }
    }
}
