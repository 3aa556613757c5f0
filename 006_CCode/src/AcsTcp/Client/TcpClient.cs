/*
 * Represents one controller on top of the shared listener. It opens nothing itself and sends
 * through the channel registered under its serial in ChanneHandle. A non-empty Serial argument
 * overrides the stored serial for that call, so one instance can reach another registered
 * controller.
 */
using AcsTcp.DotNettyServer;

namespace AcsTcp.Client
{
    /// <summary>
    /// 类名：TcpClient
    /// 功能：一台控制器的TCP通讯对象。控制器连到监听服务(APTcpClient)并按首帧序列号登记后，经其通道收发
    /// </summary>
    public class TcpClient : TcpBase
    {
        private string serial;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serial">控制器序列号</param>
        /// <param name="OnDisconnect">断开连接事件函数</param>
        /// <param name="OnReceive">接收事件函数</param>
        /// <param name="enable">是否启用</param>
        public TcpClient(string serial, TOnDisconnect OnDisconnect, TOnReceive OnReceive, bool enable = true)
            : base(serial, OnDisconnect, OnReceive, enable)
        {
            this.serial = serial;
        }

        /// <summary>
        /// 监听由 APTcpClient 统一开启，这里无需再开
        /// </summary>
        public override bool Start(string ip, int port)
        {
            // This always succeeds because listening belongs to APTcpClient.
            return true;
        }

        /// <summary>
        /// 经该序列号登记的通道发送并等待回应
        /// </summary>
        public override bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay, bool fisWaiting = true)
        {
            // A missing registered channel or a null buffer returns false without sending.
            var channe = ChanneHandle.Get(string.IsNullOrEmpty(Serial) ? serial : Serial);
            if (channe == null || bufferTX == null)
            {
                return false;
            }
            byte[] tx = bufferTX;
            // Example: a 64-byte buffer with WriteNum 10 sends only its first 10 bytes. A WriteNum
            // of 0, a negative value, or one at least the buffer length sends the whole buffer.
            if (WriteNum > 0 && WriteNum < bufferTX.Length)
            {
                tx = new byte[WriteNum];
                System.Array.Copy(bufferTX, tx, WriteNum);
            }
            // The result is whatever the channel's SendData reports, with fisWaiting passed
            // through.
            return channe.SendData(tx, fisWaiting);
        }

        public override void SetSerial(string ip, string serial, string uuid)
        {
            this.serial = serial;
        }

        public override void ClearWait(string serial)
        {
            // An unregistered serial makes this a no-op.
            ChanneHandle.Get(string.IsNullOrEmpty(serial) ? this.serial : serial)?.ClearWait();
        }

        /// <summary>
        /// 断开该控制器的通道
        /// </summary>
        public override void Stop(string serial)
        {
            ChanneHandle.Disconnect(string.IsNullOrEmpty(serial) ? this.serial : serial);
        }
    }
}
