/*
 * Provides one UDP connection with a blocking request/reply Send on top of asynchronous socket
 * calls. Open starts an async connect; its callback sets IsconnectSuccess and starts a receive
 * loop that re-arms itself after each datagram. Each datagram is copied into RXBufferData and
 * raised as the RX event. The constructor subscribes DoOnRXHandler to that event, so every
 * received datagram signals MyResetEvent. Send resets the event, starts the async send and waits
 * up to 300 ms for that signal before copying RXBufferData out as the reply.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using WebServer;

namespace UdpClass.Controller
{
    public class UdpClientClass : UdpBaseClass
    {
        private Socket sock;
        private IPEndPoint iep;
        public string remoteHost = "192.168.0.71";
        public int remotePort = 8000;
        /// <summary>
        /// Signalled by DoOnRXHandler on each received datagram and waited on by Send;
        /// AutoResetEvent clears itself after releasing one wait.
        /// </summary>
        AutoResetEvent MyResetEvent=new AutoResetEvent(false);

        public UdpClientClass()
        {
            Event_RXEventHandler += new TOnRXHandler(DoOnRXHandler);
        }

        public bool GetIsconnectSuccess()
        {
            return IsconnectSuccess;
        }

        public void Free()
        {
            MyResetEvent.Dispose();
        }

        /// <summary>
        /// Returning true only means the connect was started; whether it succeeded is known later
        /// through IsconnectSuccess, which connectedCallback sets.
        /// </summary>
        bool socket_create_connect()
        {
            if (remoteHost == "")
            {
                return false;
            }
            try
            {
                IPAddress theOne = IPAddress.Parse(remoteHost);
                int portnum = Convert.ToInt32(remotePort);
                iep = new IPEndPoint(theOne, portnum);
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                sock.SendTimeout = 500;  // 发送超时500ms
                // For a datagram socket, connecting fixes the default remote endpoint used by
                // BeginSend and BeginReceive.
                sock.BeginConnect(iep, new AsyncCallback(connectedCallback), sock);
            }
            catch (Exception ep)
            {
                SockErrorStr = ep.ToString();
                WebServerLog.SetLog(SockErrorStr);
                return false;
            }
            return true;
        }

        void connectedCallback(IAsyncResult iar)
        {
            Socket mySocket = (Socket)iar.AsyncState;
            try
            {
                // EndConnect and the first receive run only when the socket already reports
                // Connected; otherwise the connection is marked failed.
                if (sock.Connected == true)
                {
                    sock.EndConnect(iar);
                    IsconnectSuccess = true;
                    sock.BeginReceive(BufferRX, 0, BufferRX.Length,
                                      SocketFlags.None,
                                      new AsyncCallback(ReceiveCallBack),
                                      sock);
                }
                else
                {
                    IsconnectSuccess = false;
                }
            }
            catch (Exception ex)
            {
                SockErrorStr = ex.ToString();
                IsconnectSuccess = false;

            }
        }

        /// <summary>
        /// An empty ip returns false. If already connected, it returns true and keeps the current
        /// target, ignoring the new ip and port.
        /// </summary>
        public bool Open(string ip, int port)
        {
            if (ip == "")
                return false;
            if (IsconnectSuccess == true)
            {
                WebServerLog.SetLog("IsconnectSuccess:true");
                return true;
            }
            remoteHost = ip;
            remotePort = port;
            return socket_create_connect();
        }

        public bool Poll()
        {
            // Timeout is 10 microseconds; true when the socket is writable.
            return sock.Poll(10, SelectMode.SelectWrite);
        }

        public bool IsSocketConnected()
        {
            // Poll timeout is 1000 microseconds. Returns false when the socket turns readable but
            // has no bytes available, or when Connected is false.
            return (!((sock.Poll(1000, SelectMode.SelectRead) && (sock.Available == 0)) || !sock.Connected));
        }

        //主动关闭连接（这个是客户端使用的一个方法）
        public bool Close()
        {

            // The disconnected event is raised before anything else, even when there is no socket
            // or it was never connected; the method returns true in every case.
            OnConnectedEvent(this, false);

            lock (this)
            {
                if (sock != null)
                    if (IsconnectSuccess == true)
                    {
                        try
                        {
                            sock.Disconnect(false);
                            IsconnectSuccess = false;
                        }
                        catch (Exception ex)
                        {
                            SockErrorStr = ex.ToString();
                        }

                    }
            }
            return true;
        }


        void SendDataEnd(IAsyncResult iar)
        {
            Socket mySocket = (Socket)iar.AsyncState;
            int send = mySocket.EndSend(iar);
        }

        /// <summary>
        /// Result codes: 0 means the send was started, 4 means not connected and nothing was sent,
        /// 7 means an exception (kept in SockErrorStr). The public Send ignores the code.
        /// </summary>
        private byte Send(byte[] buffTX, int WriteNum)
        {
            byte Byte_Result = 0;
            StartTick = Environment.TickCount;

            try
            {
                if (IsconnectSuccess == true)
                {
                    lock (buffTX)
                    {

                        OnTXHandler(this, buffTX);
                        lock (sock)
                        {
                            sock.BeginSend(buffTX, 0, WriteNum,
                                            SocketFlags.None,
                                              new AsyncCallback(SendDataEnd),
                                              sock
                                              );
                        }
                        Byte_Result = 0;
                    }
                }
                else
                    Byte_Result = 4;

            }
            catch (Exception ex)
            {
                SockErrorStr = ex.ToString();
                Byte_Result = 7;
            }
            return Byte_Result;
        }


        /// <summary>
        /// If the data could not be sent, no reply arrives, so the wait runs out after 300 ms and
        /// false is returned with Recbuf null.
        /// </summary>
        public bool Send(byte[] bytes, out byte[] Recbuf)
        {
            //执行发送动作
            isWorking = true;
            MyResetEvent.Reset();
            Send(bytes, bytes.Length);
            // The event was reset before sending, so only a datagram received after this send can
            // release the wait.
            if (MyResetEvent.WaitOne(300))
            {
                Recbuf = new byte[RXBufferData.Length];
                Array.ConstrainedCopy(RXBufferData, 0, Recbuf, 0, RXBufferData.Length);
                isWorking = false;
                return true;
            }
            else
            {
                Recbuf = null;
                isWorking = false;
                return false;
            }
        }

        public void DoOnRXHandler(UdpClientClass controller, byte[] data)
        {
            MyResetEvent.Set();
        }


        /// <summary>
        /// Runs on a thread-pool thread; RXBufferData is replaced with a new array per datagram, so
        /// Send copies whichever datagram arrived last.
        /// </summary>
        private void ReceiveCallBack(IAsyncResult ar)
        {
            try
            {

                lock (BufferRX)
                {
                    Socket mySock = (Socket)ar.AsyncState;
                    int num = mySock.EndReceive(ar);
                    if (num > 0)
                    {
                        RXBufferData = new byte[num];
                        Array.ConstrainedCopy(BufferRX, 0, RXBufferData, 0, num);
                        OnRXHandler(this, RXBufferData);
                    }
                    else
                    {
                        // A zero-length result while the socket still reports connected returns
                        // here without re-arming, which ends the receive loop.
                        if (sock.Connected == true)
                        {
                            return;
                        }
                    }


                    sock.BeginReceive(BufferRX, 0, BufferRX.Length,
                                      SocketFlags.None,
                                      new AsyncCallback(ReceiveCallBack),
                                      sock);
                }
            }
            catch (Exception ex)
            {
                SockErrorStr = ex.ToString();
            }
        }



    }
}
