/*
 * Runs two browser push servers on SuperWebSocket, one for controller status and one for access
 * events, created lazily on first use of either static property. Each server keeps a table of
 * connected sessions, each with optional filters (type, controller ID, user ID) set from the
 * connect URL query or from a register message. The send methods take a snapshot of that table and
 * deliver to each client whose filters match, where 0 means no filter. Outgoing messages are JSON
 * objects with index, cmd and value, built by BuildStrToSend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AcsSystem;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperWebSocket;

namespace WebServer
{
    /// <summary>
    /// 浏览器推送的两个 WebSocket 服务:
    /// websocket     设备状态推送 (GlobalAPConfig.WebSocket.DeviceStatePushPort, 默认 8012)
    /// websocket8013 事件推送     (GlobalAPConfig.WebSocket.EventPushPort, 默认 8013)
    /// 消息格式 {"index","cmd","value"}
    /// </summary>
    public static class WebSocketHandle
    {
        /// <summary>
        /// Start creates both fields together and Stop clears both together; a null field makes the
        /// next property read call Start.
        /// </summary>
        private static APWebSocketServer _websocket;
        private static APWebSocketServer _websocket8013;
        private static readonly object _lock = new object();

        /// <summary>
        /// 设备状态推送服务
        /// </summary>
        public static APWebSocketServer websocket
        {
            get
            {
                // This null check runs outside the lock, but Start rechecks under the lock, so
                // concurrent first reads still create each server once.
                if (_websocket == null)
                    Start();
                return _websocket;
            }
        }

        /// <summary>
        /// 事件推送服务
        /// </summary>
        public static APWebSocketServer websocket8013
        {
            get
            {
                if (_websocket8013 == null)
                    Start();
                return _websocket8013;
            }
        }

        /// <summary>
        /// 启动两个服务(已启动则忽略)
        /// </summary>
        public static void Start()
        {
            lock (_lock)
            {
                // Each server is created only when its field is null, so repeated calls leave
                // running servers alone. A server whose port failed to open is still stored, with
                // Started false.
                if (_websocket == null)
                    _websocket = new APWebSocketServer(GetPort(true, 8012), "DeviceStatePush");
                if (_websocket8013 == null)
                    _websocket8013 = new APWebSocketServer(GetPort(false, 8013), "EventPush");
            }
        }

        /// <summary>
        /// 停止两个服务
        /// </summary>
        public static void Stop()
        {
            lock (_lock)
            {
                // Servers are stopped before the fields are cleared, so a later property read
                // builds fresh instances on the configured ports.
                if (_websocket != null) _websocket.Stop();
                if (_websocket8013 != null) _websocket8013.Stop();
                _websocket = null;
                _websocket8013 = null;
            }
        }

        /// <summary>
        /// Reads the port as text from configuration and passes def to ToInt as its fallback; an
        /// exception while reading the configuration also returns def, e.g. 8013 for the event
        /// server.
        /// </summary>
        private static int GetPort(bool deviceState, int def)
        {
            try
            {
                string port = deviceState ? GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort
                                          : GlobalAPConfig.WebSocket.DataModel.EventPushPort;
                return APExternal.ToInt(port, def);
            }
            catch (Exception)
            {
                return def;
            }
        }
    }

    /// <summary>
    /// 一个浏览器推送服务(SuperWebSocket)。客户端可在地址上带 ?type=N&amp;ControlID=M&amp;UserID=U,
    /// 或发送 {"cmd":"register","type":N,"ControlID":M,"UserID":U} 只收对应的消息;
    /// 不注册即收全部。
    /// </summary>
    public class APWebSocketServer
    {
        /// <summary>
        /// 一个连接
        /// </summary>
        public class Client
        {
            /// <summary>
            /// Per-connection id: a new GUID as 32 hex digits without hyphens. It is returned in
            /// the register reply and matched by SendControlStatus.
            /// </summary>
            public string SessionID = Guid.NewGuid().ToString("N");
            public WebSocketSession Session;
            /// <summary>
            /// Type and ControlID of 0 mean not registered, which the send filters treat as
            /// accept-all.
            /// </summary>
            public int Type = 0;
            public int ControlID = 0;
            public string UserID = "";
            public DateTime LoginTime = DateTime.Now;
        }

        private WebSocketServer server;
        /// <summary>
        /// Keyed by the SuperWebSocket session. Every access locks the dictionary, because the
        /// session events and the send methods may run on different threads.
        /// </summary>
        private readonly Dictionary<WebSocketSession, Client> clients = new Dictionary<WebSocketSession, Client>();
        public int Port { get; private set; }
        public string Name { get; private set; }
        public bool Started { get; private set; }

        /// <summary>
        /// Never throws: a failed Setup or Start leaves Started false, and an exception is logged
        /// and also leaves Started false, so callers check Started. It listens on all interfaces
        /// with at most 1000 connections and requests up to 1 MB.
        /// </summary>
        public APWebSocketServer(int port, string name)
        {
            Port = port;
            Name = name;
            try
            {
                server = new WebSocketServer();
                server.NewSessionConnected += NewSessionConnected;
                server.SessionClosed += SessionClosed;
                server.NewMessageReceived += NewMessageReceived;
                ServerConfig config = new ServerConfig();
                config.Port = port;
                config.Ip = "Any";
                config.Name = name;
                config.MaxConnectionNumber = 1000;
                config.MaxRequestLength = 1024 * 1024;
                // Start is attempted only when Setup accepts the configuration; performance data
                // collection is turned off.
                if (server.Setup(new RootConfig { DisablePerformanceDataCollector = true }, config))
                    Started = server.Start();
                WebSocketLog.SetLog(name + " WebSocket port " + port + (Started ? " started" : " failed"));
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog(name + " WebSocket port " + port + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Exceptions from stopping are swallowed, so Started is reset in every case.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (server != null) server.Stop();
            }
            catch (Exception) { }
            Started = false;
        }

        private void NewSessionConnected(WebSocketSession session)
        {
            Client c = new Client();
            c.Session = session;
            // Filters from the URL query are applied before the client enters the table, so any
            // broadcast that sees the client also sees its filters.
            ApplyQuery(c, session.Path);
            lock (clients)
                clients[session] = c;
        }

        private void SessionClosed(WebSocketSession session, CloseReason reason)
        {
            lock (clients)
                clients.Remove(session);
        }

        /// <summary>
        /// Messages from sessions not in the table, and text that does not decode to a JSON object,
        /// are ignored; only register/login and ping are acted on.
        /// </summary>
        private void NewMessageReceived(WebSocketSession session, string message)
        {
            Client c;
            lock (clients)
                clients.TryGetValue(session, out c);
            if (c == null) return;
            Hashtable ht = APExternal.Decode(message) as Hashtable;
            if (ht == null) return;
            string cmd = APExternal.ToString(ht["cmd"], "");
            if (cmd == "register" || cmd == "login")
            {
                // Each field uses its current value as the fallback, so keys absent from the
                // message leave it unchanged: {"cmd":"register","type":3} sets Type 3 and keeps
                // ControlID. The reply carries the session id in value.
                c.Type = APExternal.ToInt(ht["type"], c.Type);
                c.ControlID = APExternal.ToInt(ht["ControlID"], c.ControlID);
                c.UserID = APExternal.ToString(ht["UserID"], c.UserID);
                Send(c, BuildStrToSend("", "register", c.SessionID));
            }
            else if (cmd == "ping")
            {
                // The pong echoes the ping's index so the browser can match reply to request.
                Send(c, BuildStrToSend(APExternal.ToString(ht["index"], ""), "pong", ""));
            }
        }

        /// <summary>
        /// Parses key=value pairs after the first '?'. Keys match case-sensitively, pairs without
        /// exactly one '=' are skipped, and values are URL-unescaped. For example,
        /// "/ws?type=2&amp;ControlID=5" sets Type 2 and ControlID 5, and non-numeric numbers use 0
        /// as ToInt's fallback.
        /// </summary>
        private static void ApplyQuery(Client c, string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            int q = path.IndexOf('?');
            if (q < 0) return;
            foreach (string pair in path.Substring(q + 1).Split('&'))
            {
                string[] kv = pair.Split('=');
                if (kv.Length != 2) continue;
                string v = Uri.UnescapeDataString(kv[1]);
                switch (kv[0])
                {
                    case "type": c.Type = APExternal.ToInt(v, 0); break;
                    case "ControlID": c.ControlID = APExternal.ToInt(v, 0); break;
                    case "UserID": c.UserID = v; break;
                }
            }
        }

        /// <summary>
        /// Copies the clients under the lock so sends run without holding it. A client that closes
        /// in the meantime can still be in the snapshot, which is why Send checks Connected.
        /// </summary>
        private Client[] GetClients()
        {
            lock (clients)
                return clients.Values.ToArray();
        }

        /// <summary>
        /// Closed sessions are skipped. A send failure is logged and not rethrown, so one bad
        /// client does not stop a broadcast.
        /// </summary>
        private void Send(Client c, string msg)
        {
            try
            {
                if (c.Session.Connected)
                    c.Session.Send(msg);
            }
            catch (Exception ex)
            {
                WebSocketLog.SetLog(Name + " send:" + ex.Message);
            }
        }

        /// <summary>
        /// 与浏览器约定的消息 {"index","cmd","value"}
        /// </summary>
        public string BuildStrToSend(string index, string cmd, string value)
        {
            // Null parts become empty strings, so all three keys are always present.
            Hashtable ht = new Hashtable();
            ht["index"] = index ?? "";
            ht["cmd"] = cmd ?? "";
            ht["value"] = value ?? "";
            return APExternal.Encode(ht);
        }

        /// <summary>
        /// 发给全部客户端
        /// </summary>
        public void SendAllToClient(string msg)
        {
            // Every send method drops null or empty messages.
            if (string.IsNullOrEmpty(msg)) return;
            foreach (Client c in GetClients())
                Send(c, msg);
        }

        /// <summary>
        /// 发给全部客户端; type 非 0 时只发给未注册类型或注册了该类型的客户端
        /// </summary>
        public void SendToAllClients(string msg, int type)
        {
            if (string.IsNullOrEmpty(msg)) return;
            foreach (Client c in GetClients())
            {
                // Example: with type 2, clients with Type 0 or 2 receive the message and a Type 3
                // client does not; type 0 reaches everyone.
                if (type == 0 || c.Type == 0 || c.Type == type)
                    Send(c, msg);
            }
        }

        /// <summary>
        /// 某控制器的消息:发给未注册控制器或注册了该控制器的客户端
        /// </summary>
        public void SendToAllClients(int ControllerID, string msg)
        {
            if (string.IsNullOrEmpty(msg)) return;
            foreach (Client c in GetClients())
            {
                // A client with ControlID 0 gets every controller's messages. Called with
                // ControllerID 0, only such clients receive the message.
                if (c.ControlID == 0 || c.ControlID == ControllerID)
                    Send(c, msg);
            }
        }

        /// <summary>
        /// 全部控制器状态发给一个客户端(id 为会话ID;找不到则发全部)
        /// </summary>
        public void SendControlStatus(string id, string json)
        {
            string msg = BuildStrToSend("", "ControlStatus", json);
            Client[] list = GetClients();
            // id is the SessionID from the register reply; an unknown or null id sends the status
            // to every client instead.
            Client one = list.FirstOrDefault(t => t.SessionID == id);
            if (one != null)
                Send(one, msg);
            else
                SendAllToClient(msg);
        }

        /// <summary>
        /// 局域网搜索到的控制器
        /// </summary>
        public void SendAllControl(string json)
        {
            // Broadcast to all clients, ignoring filters, under cmd SearchControl.
            SendAllToClient(BuildStrToSend("", "SearchControl", json));
        }
    }
}
