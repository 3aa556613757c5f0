/*
 * Owns the one shared TcpServer that listens for controller connections, and handles its start,
 * port change, restart and stop. Start and Stop run under one lock. The receive and disconnect
 * handlers are kept in static fields, so later calls can omit them and reuse the last ones. Stop
 * discards the server, so the next Start builds a fresh one.
 */
using AcsTcp;
using AcsTcp.Server;

namespace WebServer
{
    /// <summary>
    /// 类名：APTcpClient
    /// 功能：控制器TCP监听服务(DotNetty)的持有者：启动、重启、停止
    /// </summary>
    public static class APTcpClient
    {
        private static TcpServer server;
        private static TOnReceive onReceive;
        private static TOnDisconnect onDisconnect;
        private static object olock = new object();

        /// <summary>
        /// 启动监听（Web应用启动时调用一次）。控制器首帧校验通过后按序列号登记，其后每一帧交给 onReceive
        /// </summary>
        /// <param name="ip">本机IP（DotNetty 监听全部网卡）</param>
        /// <param name="port">端口，配置 Server.Port</param>
        /// <param name="OnReceive">接收事件函数，为空时沿用上次的</param>
        /// <param name="OnDisconnect">断开连接事件函数，为空时沿用上次的</param>
        public static bool Start(string ip, int port, TOnReceive OnReceive = null, TOnDisconnect OnDisconnect = null)
        {
            lock (olock)
            {
                // Null arguments keep the stored handlers. A new handler replaces the stored one
                // and is pushed to the existing server below.
                onReceive = OnReceive ?? onReceive;
                onDisconnect = OnDisconnect ?? onDisconnect;
                if (server == null)
                {
                    server = new TcpServer("", onDisconnect, onReceive);
                }
                server.SetTOnReceive(onReceive);
                server.SetTOnDisconnect(onDisconnect);
                // Example: when listening on port 9000, Start with 9000 returns true at once; with
                // 9001 the old listener is stopped and a new one is started.
                if (server.IsRunning && server.Port == port)
                {
                    return true;
                }
                if (server.IsRunning)
                    server.Stop(""); // 换端口：先停上一次的监听
                return server.Start(ip, port);
            }
        }

        /// <summary>
        /// 重启监听（修改服务器配置后、掉线检测时）；未启动则直接启动
        /// </summary>
        public static void RestartService(string ip, int port)
        {
            TcpServer running;
            lock (olock)
            {
                if (server == null)
                {
                    // The lock is reentrant, so calling Start while holding it is allowed, and the
                    // stored handlers are reused.
                    Start(ip, port);
                    return;
                }
                running = server;
            }
            // The restart runs outside the lock on the captured instance, so a slow restart does
            // not block Start or Stop.
            running.RestartService(ip, port);
        }

        /// <summary>
        /// 停止监听（Web应用退出时调用；监听线程约1秒内结束）
        /// </summary>
        public static void Stop()
        {
            lock (olock)
            {
                if (server != null)
                {
                    server.Stop("");
                    server = null;
                }
            }
        }
    }
}
