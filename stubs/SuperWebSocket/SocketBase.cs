// Stand-in for SuperSocket.SocketBase (SuperSocket 1.6, not served here): the delegates, enum and configuration
// classes that 009_WebServer and 010_demo name; see WebSocketServer.cs.
using System;

namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);

    /// <summary>
    /// 会话关闭原因
    /// </summary>
    public enum CloseReason
    {
        Unknown = 0,
        ServerShutdown = 1,
        ClientClosing = 2,
        ServerClosing = 3,
        ApplicationError = 4,
        SocketError = 5,
        TimeOut = 6,
        ProtocolError = 7,
        InternalError = 8
    }
}

namespace SuperSocket.SocketBase.Config
{
    /// <summary>
    /// 服务配置
    /// </summary>
    public class ServerConfig
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public int MaxConnectionNumber { get; set; }
        public int MaxRequestLength { get; set; }
    }

    /// <summary>
    /// 根配置
    /// </summary>
    public class RootConfig
    {
        public bool DisablePerformanceDataCollector { get; set; }
    }
}

namespace SuperSocket.SocketBase.Logging
{
    /// <summary>
    /// 控制台日志
    /// </summary>
    public class ConsoleLogFactory
    {
        internal void Error(string message)
        {
            Console.WriteLine(message);
        }
    }
}

// namespaces the callers import (using) without naming a type from them
namespace SuperSocket.SocketBase.Protocol { internal class NamespaceHolder { } }
namespace SuperSocket.SocketBase.Command { internal class NamespaceHolder { } }
namespace SuperWebSocket.Command { internal class NamespaceHolder { } }
