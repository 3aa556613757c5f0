/*
 * Wraps one TcpClient with its buffer, serial and last error code, and implements a send-then-wait
 * exchange. SendAndReturn sets Busy and FisWaiting, sends under a lock on the client, then polls
 * until DoClearWait clears FisWaiting or 200+delay ms pass since StartTick. DoSend here returns
 * TcpErr_OK without writing, so every send reports success and the outcome rests on the wait.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace AcsTcp.Server
{

    public class TcpClientState
    {
        #region "接口"
        public string Serial { get; set; }
        public byte ControlType { get; set; }
        public TcpClient TcpClient { get; private set; }
        public byte[] Buffer { get; private set; }
        public NetworkStream NetworkStream
        {
            get
            {
                return TcpClient.GetStream();
            }
        }
        #endregion

        public const byte TcpErr_OK = 0;//成功
        public const byte TcpErr_NotExists = 1;//控制器不存在
        public const byte TcpErr_DataErr = 2;//数据校验错误
        public const byte TcpErr_OutTime = 3;//控制器超时
        public const byte TcpErr_UnLink = 4;//无法连接
        public const byte TcpErr_ReData = 5;//错误的返回值
        public const byte TcpErr_Working = 6;//忙碌
        public const byte TcpErr_Unknow = 7;//未知错误

        bool Busy = false;
        //完成标记
        volatile bool FisWaiting = false;
        /// <summary>
        /// Tick count at the start of the send; the wait timeout is measured from it.
        /// </summary>
        public int StartTick;
        public byte isHeartTime;
        public byte TCPLastError;

        #region 构造函数
        public TcpClientState(TcpClient tcpClient, byte[] buffer)
        {
            Serial = "";
            if (tcpClient == null)
            {
                throw new ArgumentNullException("tcpClient");
            }

            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            TcpClient = tcpClient;
            Buffer = buffer;
        }
        #endregion

        #region "启用控制程序"
        //查询当前是否忙碌
        public bool isWorking()
        {
            // Only records TcpErr_Working as the last error; the busy state itself is not changed.
            if (Busy)
            {
                TCPLastError = TcpErr_Working;
            }
            return Busy;
        }
        public void DoClearWait()
        {
            // Signals that the awaited reply has arrived, which ends WaitReturn with success.
            FisWaiting = false;
        }

        #endregion

        #region "TCP类通用动作"

        private bool WaitReturn(int delay)
        {
            #region "等待结果"
            while (FisWaiting == true)
            {
                Thread.Sleep(1);
                // Example: delay 300 stops the wait once more than 500 ms have passed since
                // StartTick. The int subtraction stays correct when TickCount wraps.
                if (Environment.TickCount - StartTick > (200 + delay))
                {
                    break;
                }
            }

            //等待完成结果
            bool Relt = !FisWaiting;
            //清除等待变量
            if (Relt == true)
            {
                FisWaiting = false;
                return Relt;
            }
            //超时
            TCPLastError = TcpErr_OutTime;
            #endregion

            // On timeout, FisWaiting stays true and TCPLastError holds TcpErr_OutTime.
            return Relt;
        }

        private void HandleDatagramWritten(IAsyncResult ar)
        {
        }

        protected byte DoSend(byte[] buff, int num)
        {
            return 0;
        }


        //写不等待
        public bool SendAndNoReturn(byte[] BufferTX, int WriteNum)
        {
            return DoSend(BufferTX, WriteNum) == 0;

        }

        //锁定写线程
        public bool SendAndReturn(byte[] BufferTX, int WriteNum, int delay)
        {
            //判断线程
            if (Busy == true)
            {
                // Returns false at once while an exchange is running, without changing
                // TCPLastError.
                return false;
            }

            #region "Send函数开始"
            byte DRV;
            bool returnval = false;
            DRV = TcpErr_OK;
            //正在繁忙使用
            StartTick = Environment.TickCount;
            Busy = true;
            // FisWaiting is raised before sending, so a reply that clears it during or just after
            // DoSend is not missed.
            try
            {
                //传输开始
                FisWaiting = true;
                var tcpdo = TcpClient;
                lock (tcpdo)
                {
                    DRV = DoSend(BufferTX, WriteNum);
                }

                TCPLastError = DRV;

                // Waits only when the send succeeded; otherwise the call returns false with the
                // send code in TCPLastError.
                if (DRV == TcpErr_OK)
                {
                    returnval = WaitReturn(delay);
                }
                Busy = false;
                return returnval;
            }
            finally
            {
                // Clears Busy even if DoSend throws, so later sends are not locked out.
                Busy = false;
            }
            #endregion
        }
        #endregion
    }
}
