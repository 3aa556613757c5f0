/*
 * Handles one accepted DotNetty connection and exposes it through ITcp. Each read copies the
 * readable bytes into a reusable buffer. While no context is stored, the message is treated as
 * identification: FirstHeartbeat must yield a serial and accept the match before the channel is
 * registered with ChanneHandle. Every later message is delivered directly. Delivery goes to
 * OnReceive when it is bound and otherwise to TCPDataCallback with a trimmed copy. SendData can
 * block by polling FisWaiting until ClearWait clears it or about two seconds pass. Exceptions,
 * removal, inactivity and Disconnect all drop the stored context, which makes SendData return
 * false.
 */
using AcsTcp;
using DotNetty.Buffers;
using DotNetty.Transport.Channels;
using System;
using System.Linq;
using System.Text;
using System.Threading;


namespace DotNettyServer
{
    // 服务器接收器
    public class ControllerChanne :

        SimpleChannelInboundHandler<object>,
        ITcp
    {
        /// <summary>
        /// Stays empty until an identification message yields a serial, and is also set by
        /// SetSerial.
        /// </summary>
        private string serial = "";
        private string ChanneUUID = "";
        /// <summary>
        /// Reused receive buffer that grows to fit a larger message and is not shrunk, so bytes
        /// past the current message's length can remain from earlier reads.
        /// </summary>
        byte[] data = new byte[2048];
        AcsTcp.Server.NewBaseLog newBaseLog =
            new AcsTcp.Server.NewBaseLog("TestTCP",2);
        /// <summary>
        /// Time of the latest received message, used by HeartbeatTask to detect silence longer than
        /// 10 seconds.
        /// </summary>
        DateTime RTime = System.DateTime.Now;

        // 接收事件
        protected event TOnReceive OnReceive;
        // 断开连接事件
        protected event TOnDisconnect OnDisconnect;

     
        // 设置序号
            public void SetSerial(string _Serial)
        {
            serial = _Serial;
        }
        // 读取完成
        public override void ChannelReadComplete(IChannelHandlerContext context)
        {
           
            // Sends any writes still queued on the channel once the current batch of reads is
            // done.
            context.Flush();
        }

        // 是否在等待
        private volatile bool FisWaiting = false;
        // 是否为主动发送后的接收
        private bool ISPD;

        // 通道
        IChannelHandlerContext ChannelCtx=null;
        protected override void ChannelRead0(IChannelHandlerContext context, object message)
        {
            if (message == null)
            {
                return;
            }
            // 被动接收模式
            var buffer = message as IByteBuffer;

            int TotalLength = buffer.ReadableBytes;
            // Example: a 3000-byte message replaces the 2048-byte buffer with a 3000-byte one
            // before copying.
            if (TotalLength > data.Length)
            {
                data = new byte[TotalLength];
            }
            buffer.ReadBytes(data, 0, TotalLength);

            RTime = System.DateTime.Now;
            // A null context marks a connection that is not yet identified, so this message must
            // carry the serial.
            if (ChannelCtx == null)
            {
                ISPD = false;
                ChannelCtx = context;
                string Serial1 = AcsTcp.DotNettyServer.FirstHeartbeat.CheckData(data);
                if (string.IsNullOrEmpty(Serial1))
                {

                    AcsTcp.Server.TCPLog.SetLog("解析数据的Serial异常");
                    // Clearing the context makes the next message count as a new identification
                    // attempt.
                    ChannelCtx = null;
                    return;
                }
                else
                {
                    AcsTcp.Server.TCPLog.SetLog("接收到序号号" + Serial1 + "的数据");
                }
                if (AcsTcp.DotNettyServer.FirstHeartbeat.MateChannel(Serial1, this))
                {
                    AcsTcp.DotNettyServer.ChanneHandle.AddControllerChanne(Serial1, this);
                    this.serial = Serial1;
                    if (OnReceive != null)
                    {
                        // OnReceive gets the whole shared buffer plus the byte count, so handlers
                        // must read only the first TotalLength bytes; the fallback path below gets
                        // a trimmed copy.
                        OnReceive(this.serial, data, TotalLength, "", this);
                    }
                    else TCPDataCallback.DataCallback(this, this.serial, data.Take(TotalLength).ToArray());
                }
                else ChannelCtx = null;
            }
            else
            {
                // 主动发送
                ISPD = true;
                // The context is refreshed on every read, so sends go through the latest one.
                ChannelCtx = context;
                if (OnReceive != null)
                {
                    OnReceive(this.serial, data, TotalLength, "", this);
                }
                else TCPDataCallback.DataCallback(this, this.serial, data.Take(TotalLength).ToArray());
            }
        }

        string ByteArrayToHexString(byte[] bytes)
        {
            StringBuilder hexString = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                hexString.Append(b.ToString("X2"));
            }
            return hexString.ToString();
        }
        // 发送
        public bool SendData(byte[] data,bool fisWaiting=true)
        {

            // The flag is set before the write, so a ClearWait prompted by a fast reply cannot
            // come first and then be overwritten.
            FisWaiting = fisWaiting;
            // 发送
            if (ChannelCtx != null)
            {
                var returnBuffer = Unpooled.Buffer(data.Length);
                returnBuffer.WriteBytes(data);
                // The write is not awaited, so a true result without waiting means the data was
                // queued, not delivered.
                ChannelCtx.WriteAndFlushAsync(returnBuffer);
            }
            else
            {
                // There is no context when the controller is not yet identified or the channel was
                // dropped.
                return false;
            }

            if (fisWaiting)
            {
                return WaitReturn();
            }
          return true;
        }
        
        // 清理超时等待
        public void ClearWait()
        {
            FisWaiting = false;
        }
        // 等待返回
        private bool WaitReturn()
        {
            int TimerNum = 0;
            // Sleeps 2 ms per round for at most about 1000 rounds, which is roughly two seconds
            // plus scheduler delay; the result is true only when ClearWait cleared the flag in
            // time.
            while (FisWaiting)
            {
                System.Threading.Thread.Sleep(2);
                TimerNum++;
                if (TimerNum > 1000)
                {
                    break;
                }
                if (FisWaiting == false) {
                    break;
                };

            }
            // After a timeout the flag stays set until the next SendData or ClearWait overwrites
            // it.
            bool ret=!FisWaiting;
            if (ret) FisWaiting = false;

            return ret;
        }
        public override void ExceptionCaught(IChannelHandlerContext context, Exception exception)
        {
            // Dropping the context makes SendData fail and sends the next message back through
            // identification.
            ChannelCtx = null;
            context.CloseAsync();
        }
        public override void HandlerAdded(IChannelHandlerContext context)
        { 
            base.HandlerAdded(context);
            onlineTask = false;
        }
        private void AddUUIDChanne()
        {
        }

        private void HeartbeatTask()
        {
            //心跳监测任务
            try
            {
                while (onlineTask)
                {
                    System.Threading.Thread.Sleep(10000);
                    if ((System.DateTime.Now - RTime).TotalSeconds > 10)
                    {

                        if (OnDisconnect != null)
                        {
                            OnDisconnect(this.serial);
                        }
                        onlineTask = false;
                        // On silence, the disconnect handler runs first and the channel is then
                        // removed and closed, so the handler still sees the serial.
                        base.HandlerRemoved(this.ChannelCtx);
                        this.ChannelCtx.DisconnectAsync();
                        this.ChannelCtx.CloseAsync();
                        ChannelCtx = null;

                    }
                }
            }
            catch (Exception)
            {
                ChannelCtx = null;
            }
            onlineTask = false;
        }
        // 关闭线程
        bool onlineTask = false;
        // 通道移除
        public override void HandlerRemoved(IChannelHandlerContext context)
        {
            // Clearing onlineTask ends the heartbeat loop, and the null context makes SendData
            // return false.
            onlineTask = false;
            ChannelCtx = null;
            base.HandlerRemoved(context);
            context.DisconnectAsync();
            context.CloseAsync();
        }
        // 别的地方可以关闭
        public void HandlerRemoved()
        {
            try
            {
                // Errors are swallowed, so a null or already removed context does not reach the
                // caller.
                base.HandlerRemoved(ChannelCtx);
            }
            catch (Exception)
            {
                
            }
        }
        public override void ChannelActive(IChannelHandlerContext context)
        {
            base.ChannelActive(context);
        }
        public override void ChannelInactive(IChannelHandlerContext context)
        {

            // An inactive connection is treated like removal: the heartbeat loop stops, the
            // context is dropped and the channel is closed.
            onlineTask = false;
            ChannelCtx = null;
            base.ChannelInactive(context);
            context.DisconnectAsync();
            context.CloseAsync();
        }


        // 开启TCP服务器
        public bool Start(string ip, int port)
        {
            return false;
        }
        // 停止TCP服务
        public void Stop(string serial)
        {
            
        }
        // 发送并返回
        public bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay, bool fisWaiting = true)
        {
            // Serial, WriteNum and delay are not used, because this channel itself is the target
            // and the whole array is sent.
            return this.SendData(bufferTX,fisWaiting);
        }

        public void SetSerial(string ip, string serial, string uuid)
        {
            SetSerial(serial);
        }
        public void ClearWait(string serial)
        {
            // The serial is not used; this releases whatever sender is currently waiting on this
            // channel.
            ClearWait();
        }
        public void RestartService(string LocalIP, int listenPort)
        {
        }
        // 绑定监听
        public void SetTOnReceive(TOnReceive onReceive)
        {
            OnReceive = onReceive;
        }
        public void SetTOnDisconnect(TOnDisconnect onDisconnect)
        {
            OnDisconnect = onDisconnect;
        }
        // 断开控制器
        public void Disconnect(string serial)
        {
            try
            {
                
                onlineTask = false;
                if (ChannelCtx != null)
                {
                    // The close calls run only when a context exists, but the context is cleared
                    // in both cases.
                    base.HandlerRemoved(this.ChannelCtx);
                    this.ChannelCtx.DisconnectAsync();
                    this.ChannelCtx.CloseAsync();
                }
                ChannelCtx = null;
            }
            catch
            {
                newBaseLog.SetLog(serial + "进行Disconnect异常", true);
            }
         
        }
    }
}
