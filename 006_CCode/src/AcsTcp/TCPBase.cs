/*
 * Provides a base for the TCP transports behind the ITcp interface. It stores the receive and
 * disconnect callbacks passed to the constructor, which SetTOnReceive and SetTOnDisconnect can
 * later replace, and raises them through the protected Disconnect and ReceiveEvent helpers.
 * ReceiveEvent calls the receive handler first and then logs the payload as spaced hex text
 * through Debug, so nothing is logged when no handler is bound. The transport members Start,
 * SendAndReturn, Stop, RestartService, SetSerial and ClearWait are virtual, and their base
 * versions do nothing or return false, so a derived class supplies the connection behaviour. Debug
 * and Error build one pipe-separated line and pass it to the shared logger instance.
 */
using System.Text;
using AcsTcp;


namespace AcsTcp
{
    /// <summary>
    /// 类名：TcpBase
    /// 功能：Tcp基类
    /// </summary>
    public class TcpBase: ITcp
    {
        /// <summary>
        /// 返回给客户端数据
        /// </summary>
        /// <param name="Serial"> 控制器序号</param>
        /// <param name="bufferTX">发送数据</param>
        /// <param name="WriteNum">发送数据的个数</param>
        /// <param name="delay">等待时间 ms</param>
        /// <returns></returns>
        public virtual bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay,bool fisWaiting=true)
        {
            // The base version reports failure without sending, so any sending has to come from an
            // override.
            return false;
        }

        /// <summary>
        /// 断开连接事件
        /// </summary>
        protected event TOnDisconnect OnDisconnect;

        /// <summary>
        /// 接收事件
        /// </summary>
        protected event TOnReceive OnReceive;

        protected int StartTick;

        /// <summary>
        /// Per-instance buffer sizes in bytes: 8000 for receiving and 2048 for sending, allocated
        /// once when the object is built.
        /// </summary>
        protected const int BufferRX_Len = 8000;
        protected const int BufferTX_Len = 2048;
        protected byte[] BufferRX = new byte[BufferRX_Len];

        protected byte[] BufferTX = new byte[BufferTX_Len];



        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serial"> 序列号</param>
        /// <param name="OnDisconnect">  断开连接事件函数</param>
        /// <param name="OnReceive">接收事件函数</param>
        /// <param name="enable">是否启用 </param>
        public TcpBase(string serial, TOnDisconnect OnDisconnect, TOnReceive OnReceive, bool enable = true)
        {
            // 断开连接事件函数
            this.OnDisconnect = OnDisconnect;
            // 接收事件函数
            this.OnReceive = OnReceive;
    
        }

        // 增加一个可以被测试的连接断开事件触发函数，仅供测试用...
        protected virtual void Disconnect(string serial = "")
        {
            // 触发事件
            if (OnDisconnect != null)
                OnDisconnect(serial);
        }

        // 增加一个可以被测试的接收事件触发函数，仅供测试用...
        protected virtual void ReceiveEvent(string serial, byte[] buffRX, int len, string remoteip,ITcp controllerTCPChanne)
        {

            // 触发事件
            if (OnReceive != null)
            {

                // The handler runs before the hex dump is built, so if the handler throws, the log
                // line is skipped.
                OnReceive(serial, buffRX, len, remoteip,controllerTCPChanne);
                string tcpRXStr = ToHexString(buffRX, len);
               this.Debug("Tcp", "Info", "ReceiveEvent", "serial=" + serial + " buffRX=" + tcpRXStr);
            }


        }

        /// <summary>
        /// 开启服务
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        /// <returns></returns>
        public virtual bool Start(string ip, int port)
        {
            return false;
        }

        public virtual void RestartService(string LocalIP,int listenPort)
        {
        }
        public virtual void SetSerial(string ip,string serial,string uuid)
        {
          
        }
        public virtual void ClearWait(string serial)
        {
            
        }

        // 关闭
        public virtual void Stop(string serial)
        {
          
        }

        public virtual void Debug(string ClassName, string type, string func, string data)
        {
            // The type argument is not part of the line; the call from ReceiveEvent produces
            // "Tcp|Tcp|ReceiveEvent|serial=..." followed by the hex dump.
            string log = "Tcp" + "|" + ClassName + "|" + func + "|" + data;
            NorleVo.Logger.Instance.Debug(log);
        }
        /// <summary>
        /// Error日志
        /// </summary>
        /// <param name="type"></param>
        /// <param name="func"></param>
        /// <param name="data"></param>
        public virtual void Error(string ClassName, string type, string func, string data)
        {
            string log = "Tcp" + "|" + ClassName + "|" + func + "|" + data;
            NorleVo.Logger.Instance.Error(log);
        }
        // 关键函数，转发函数
        public void SetTOnReceive(TOnReceive onReceive)
        {
            // Assigning the event from inside the class replaces every handler set earlier,
            // including the one from the constructor, rather than adding to it.
            OnReceive = onReceive;
        }
        public void SetTOnDisconnect(TOnDisconnect onDisconnect)
        {
            OnDisconnect = onDisconnect;
        }
        /// <summary>
        /// Writes the first len bytes as uppercase two-digit hex, each followed by a space, then
        /// appends the length; for {0x0A, 0xFF} with len 2 the result is "0A FF  len=2". A null
        /// array yields only " len=" and the number.
        /// </summary>
        private string ToHexString(byte[] bytes, int len)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < len; i++)
                {
                    strB.Append(bytes[i].ToString("X2"));
                    strB.Append(" ");                  // 修改为十六进制文本可读的方式
                }

                hexString = strB.ToString();
            }
          
            return hexString+" len="+ len;
        }

       
    }
}
