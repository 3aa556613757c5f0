/*
 * Runs a SuperWebSocket server on a chosen port and keeps a map from a key derived from each
 * session's request path to that live session. The constructor stores the port and then calls
 * Init, which configures the server, wires the three event handlers, sets it up and starts it, so
 * the server is listening once construction returns. The connect and close handlers both pass
 * session.Path through the virtual GetSessionID, so an override changes the key for adding and
 * removing alike. Message handling is an empty virtual hook left to subclasses.
 */
using AcsSystem;
using System;
using System.Collections.Generic;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperWebSocket;
using SuperSocket.SocketBase.Logging;
using SuperSocket.SocketBase.Protocol;
using SuperSocket.SocketBase.Command;
using System.Web.Script.Serialization;

namespace DeviceWebSocket
{
    public class DeviceWebSocketServer
    {
        private WebSocketServer ws;               // WebSocketService实例
        private readonly int intPort = 0;
        /// <summary>
        /// Keyed by GetSessionID(session.Path); both handlers touch it only inside
        /// lock(dicSession), and anything else that reads it should take the same lock.
        /// </summary>
        protected Dictionary<string, WebSocketSession> dicSession = new Dictionary<string, WebSocketSession>();


        public DeviceWebSocketServer(int Port)
        {
            intPort = Port;
            Init();
        }

        private void Init()
        {
            ws = new WebSocketServer();
            //实例化服务配置参数对象
            ServerConfig LocalServerConfig = new ServerConfig();
            LocalServerConfig.Port = intPort;
            // "Any" makes SuperSocket listen on all local interfaces.
            LocalServerConfig.Ip = "Any";
            LocalServerConfig.MaxConnectionNumber = 100;
            LocalServerConfig.MaxRequestLength = 100000;
            LocalServerConfig.Name = "AcsDeviceWebSocket";

            RootConfig LocalRootConfig = new RootConfig();
            // Turns off SuperSocket's periodic performance data collection for this server.
            LocalRootConfig.DisablePerformanceDataCollector = true; //设置禁用服务性能报告状态监听器

            ws.NewSessionConnected += new SessionHandler<WebSocketSession>(m_WebSocketServer_NewSessionConnected);
            ws.SessionClosed += new SessionHandler<WebSocketSession, CloseReason>(m_WebSocketServer_SessionClosed);
            ws.NewMessageReceived += WebSocketServer_NewMessageReceived;
            // The handlers are attached before Setup and Start, so sessions that connect as soon
            // as the server starts are still recorded.
            var bln = ws.Setup(LocalRootConfig, LocalServerConfig, null, null, new ConsoleLogFactory());
            ws.Start();
        }

        /// <summary>
        /// 会话ID提取器
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual string GetSessionID(string data)
        {
            // The default uses the path unchanged, so a client connecting on "/abc" is stored
            // under "/abc".
            return data;
        }

        /// <summary>
        /// 连接断开
        /// </summary>
        /// <param name="session"></param>
        /// <param name="reason"></param>
        protected virtual void m_WebSocketServer_SessionClosed(WebSocketSession session, CloseReason reason)
        {
            try
            {
                lock (dicSession)
                {
                    // Remove on a key that is not present returns false rather than throwing.
                    dicSession.Remove(GetSessionID(session.Path));
                }
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// 新连接
        /// </summary>
        /// <param name="session"></param>
        protected virtual void m_WebSocketServer_NewSessionConnected(WebSocketSession session)
        {
            try
            {
                lock (dicSession)
                {
                    // Indexer assignment overwrites any entry with the same key, so the most
                    // recently connected session for a path is the one kept.
                    dicSession[GetSessionID(session.Path)] = session;
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// 收到消息
        /// </summary>
        /// <param name="session"></param>
        /// <param name="e"></param>
        protected virtual void WebSocketServer_NewMessageReceived(WebSocketSession session, string e)
        {
        }

    }
}
