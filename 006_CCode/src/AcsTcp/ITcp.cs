/*
 * Declares the operations a TCP transport exposes to callers: starting and stopping listening,
 * sending with a wait for a reply, clearing a pending wait, restarting and swapping callbacks. It
 * also defines the delegates used to report received data and disconnected serials.
 */
using AcsTcp.DotNettyServer;

namespace AcsTcp
{
    public interface ITcp
    {
        /// <summary>
        /// 开启TCP监听器
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        bool Start(string ip, int port);

        /// <summary>
        /// 关闭指定的TCP监听
        /// </summary>
        /// <param name="serial"></param>
        void Stop(string serial);
        /// <summary>
        /// WriteNum is the number of bytes of bufferTX to send and delay is the extra wait time for
        /// a reply.
        /// </summary>
        bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay, bool fisWaiting = true);
        void SetSerial(string ip, string serial, string uuid);
        void ClearWait(string serial);
        void RestartService(string LocalIP, int listenPort);
        /// <summary>
        /// Replaces the handler that receives incoming data.
        /// </summary>
        void SetTOnReceive(TOnReceive onReceive);
        void SetTOnDisconnect(TOnDisconnect onDisconnect);
    }
    /// <summary>
    /// 断线回调
    /// </summary>
    /// <param name="serial"></param>
    public delegate void TOnDisconnect(string serial);
    /// <summary>
    /// Receives the serial, the data and its length, the remote IP, and the channel the data came
    /// on.
    /// </summary>
    public delegate void TOnReceive(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne);
}
