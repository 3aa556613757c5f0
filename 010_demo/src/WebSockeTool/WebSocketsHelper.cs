/*
 * Hosts a SuperWebSocket server on a caller-chosen port and answers every incoming text message
 * with JSON produced by FillIDCardData.GetJsonInfo and JsonHelper.Encode, whatever the message
 * says. The constructor sets up the server and then starts it. Setup1 attaches the session
 * handlers, applies the configuration and only then stores the server in the WebSocketServer
 * property. So Setup must run before StartServer or StopServer, since both go through that
 * property.
 */
using System;
using System.Collections.Generic;
using SuperWebSocket;
using SuperSocket.SocketBase.Config;
using System.Windows.Forms;
using System.Collections;

namespace WebSockeTool
{
    public class WebSocketsHelper
    {
        public delegate void TOnConnecHandler(string SessionID);
        public List<UserSesson> Users;

        private WebSocketServer _WebSocketServer;
        /// <summary>
        /// Only Setup1 assigns this property. Until it has run, StartServer and StopServer
        /// dereference a null server.
        /// </summary>
        protected WebSocketServer WebSocketServer
        {
            get { return _WebSocketServer; }
            private set { _WebSocketServer = value; }
        }

        /// <summary>
        /// Any exception from Setup or StartServer, such as a port that cannot be bound, is logged
        /// and not rethrown. The caller then gets an instance whose server may be unset or not
        /// running.
        /// </summary>
        public WebSocketsHelper(int port)
        {
            try
            {
                Users = new List<UserSesson>();
                Setup(port);
                StartServer();
            }
            catch (Exception ex)
            {
                VideoToolLog.SetLog("初始化WebSockets" + ex.Message);
            }
        }

        /// <summary>
        /// 建立连接
        /// </summary>
        public void Setup(int port)
        {
            Setup1(new WebSocketServer(), c =>
            {
                c.Port = port;
                // In SuperSocket, "Any" means the server listens on every local network interface.
                c.Ip = "Any";
                c.MaxConnectionNumber = 100;
                c.MaxRequestLength = 100000;
                c.Name = "SuperWebSocket ServerImg";
            });
        }
        /// <summary>
        /// 启动服务
        /// </summary>
        public void StartServer()
        {
            WebSocketServer.Start();
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void StopServer()
        {
            WebSocketServer.Stop();
        }
        /// <summary>
        /// 创建连接的方法
        /// </summary>
        /// <param name="websocketServer">服务对象</param>
        /// <param name="configurator">端口，ip配置</param>
        public void Setup1(WebSocketServer websocketServer, Action<ServerConfig> configurator)
        {
            var rootConfig = new RootConfig
            {
                DisablePerformanceDataCollector = true
            };

            // The handlers are attached before Setup and Start, so no session or message event can
            // arrive before they are in place.
            websocketServer.NewSessionConnected += new SuperSocket.SocketBase.SessionHandler<WebSocketSession>(NewSessionConnected);
            websocketServer.SessionClosed += new SuperSocket.SocketBase.SessionHandler<WebSocketSession, SuperSocket.SocketBase.CloseReason>(SessionClosed);
            websocketServer.NewMessageReceived += new SuperSocket.SocketBase.SessionHandler<WebSocketSession, string>(NewMessageReceived);

            var serverConfig = new ServerConfig();

            // The configurator fills in port, IP, limits and name before websocketServer.Setup
            // reads serverConfig.
            configurator(serverConfig);
            bool result = websocketServer.Setup(rootConfig, serverConfig);
            WebSocketServer = websocketServer;
        }


        /// <summary>
        /// 处理接收消息
        /// </summary>
        /// <param name="session"></param>
        /// <param name="e"></param>
        protected void NewMessageReceived(WebSocketSession session, string e)
        {
            // The received text e is not read. Each message gets a fresh reply built from whatever
            // GetJsonInfo returns at that moment.
            JsonInfo responseData = FillIDCardData.GetJsonInfo();
            session.Send(JsonHelper.Encode(responseData));

        }

        /// <summary>
        /// 生成与客户侧约定的字符串协议
        /// </summary>
        public string BuildStrToSend(string index, string cmd, string value)
        {
            Hashtable messageHT = new Hashtable();
            messageHT["index"] = index;
            messageHT["cmd"] = cmd;
            messageHT["value"] = value;

            // The values are concatenated as they are. For example, index "1", cmd "open" and
            // value "x" give {"index":"1","cmd":"open","value":"x"}.
            string buildstr = "{\"index\":\"" + index + "\",\"cmd\":\"" + cmd + "\",\"value\":\"" + value + "\"}";

            return buildstr;

        }
        /// <summary>
        /// 连接上
        /// </summary>
        /// <param name="session"></param>
        private void NewSessionConnected(WebSocketSession session)
        {
        }


        /// <summary>
        /// 关闭连接后事件
        /// </summary>
        /// <param name="session"></param>
        /// <param name="reason"></param>
        private void SessionClosed(WebSocketSession session, SuperSocket.SocketBase.CloseReason reason)
        {
        }

    }

    /// <summary>
    /// Holds a session ID, user ID and login time. The Users list is typed on this struct.
    /// </summary>
    public struct UserSesson
    {
        public String SessonID, UserID;
        public DateTime LoginTime;
    }
}
