/*
 * Runs a TCP server that accepts device connections, reads their data, passes each received chunk
 * to the base class's ReceiveEvent, and drops clients that go quiet. Start builds a listener
 * through BeginStart, begins asynchronous accepts and enables a one-second heartbeat timer. Each
 * accepted client gets its own buffer and a chain of BeginRead callbacks that re-arms itself after
 * each chunk. All these paths share the clients list and lock on it, and lookups by serial
 * (assigned from a remote address via SetSerial) serve sends, wait clearing and disconnects. A
 * background loop started in the constructor calls RestartService when IsNewOK is false after
 * Start has recorded an address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using AcsTcp;

namespace AcsTcp.Server
{
    public class TcpServer2 : TcpBase
    {
        //Summary:定时器 
        private System.Timers.Timer timer;
        //Summary:开启TCP监听服务 
        private TcpListener listener;
        //Summary:存储所有连接的客户端实例 
        public List<TcpClientState> clients;
        /// <summary>
        /// Set true after a successful Start and after each handled accept, and set false when an
        /// accept or a restart throws; the restart loop watches it.
        /// </summary>
        public bool IsNewOK;
        public bool IsRunning { get; private set; }
        private bool isOnlineTimerTick;
        /// <summary>
        /// Stays empty until Start stores an address, which keeps the restart loop idle until then.
        /// </summary>
        string strLocalIP = "";
        int intlistenPort = 8001;


        //Summary:获取当前TCP服务监听的端口
        public int Port { get; private set; }

        #region 构造函数
        public TcpServer2(string serial, TOnDisconnect OnDisconnect, TOnReceive OnReceive, bool enable = true) : base(serial, OnDisconnect, OnReceive, enable)
        {
            clients = new List<TcpClientState>();
            IsRunning = false;
            timer = new System.Timers.Timer();
            // The timer ticks every 1000 ms but stays disabled until Start enables it, so
            // heartbeat counting only runs while the server is started.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(timer_Tick);
            timer.Interval = 1000;
            timer.Enabled = false;
            // The restart loop never exits, so it runs for as long as the process does.
            Task.Factory.StartNew(RestartServiceTask);
        }
        #endregion


        private void OnlineTimer_Tick()
        {
            while (true)
            {
                try
                {
                    timer_Tick(null, null);
                }
                catch
                {

                }
                Thread.Sleep(1000);
            }
        }

        private void RestartServiceTask()
        {
            while (true)
            {
                // Waiting before each check means the first restart can happen no sooner than ten
                // seconds after construction.
                Thread.Sleep(10000);
                try
                {
                    if(!IsNewOK && !string.IsNullOrEmpty(strLocalIP))
                        RestartService(strLocalIP, intlistenPort);
                }
                catch(Exception E)
                {

                }
                
            }
        }

        //Summary:启动TCP服务并监听指定IP和端口
        //Param name="LocalIP">要监听的IP地址 </param>
        //Param name="listenPort">要监听的端口 </param>
        private void BeginStart(string LocalIP, int listenPort)
        {
            // A malformed address makes IPAddress.Parse throw; Start catches it, logs it and
            // returns false.
            IPAddress localAddress = IPAddress.Parse(LocalIP);
            IPEndPoint localEndPoint = new IPEndPoint(localAddress, listenPort);
            this.Port = listenPort;

            // Every start begins with a fresh, empty client list.
            clients = new List<TcpClientState>();
            listener = new TcpListener(localAddress, Port);
            listener.AllowNatTraversal(true);
            Debug("TcpServer", "Info", "BeginStart", "ip=" + LocalIP + " ListenPort=" + listenPort.ToString());
            
        }

        //Summary:启动TCP服务并监听指定IP和端口(本类特有)
        public override bool Start(string LocalIP, int listenPort)
        {
            // A second Start while running skips the body, logs a warning and returns false.
            if (!IsRunning)
            {
                try
                {
                    strLocalIP = LocalIP;
                    intlistenPort = listenPort;
                    TCPLog.SetLog("启动服务");
                    BeginStart(LocalIP, listenPort);
                    IsRunning = true;
                    listener.Start();
                    IsNewOK = true;
                    // The listener is passed as the async state so the callback can end this
                    // accept and issue the next one on the same listener.
                    listener.BeginAcceptTcpClient(new AsyncCallback(HandleTcpClientAccepted), listener);
                    timer.Enabled = true;
                    TCPLog.SetLog("启动完成");
                    return true;
                }
                catch(Exception e)
                {
                    TCPLog.SetLog(e.ToString());
                    Error("TcpServer", "Error", "Start", e.StackTrace);
                }
            }
            Debug("TcpServer", "Warn", "Start", "TcpServer is not run");
            return false;
        }

        /// <summary>
        /// Holds the clients lock for the whole restart, including the nested Start, so accept,
        /// receive and timer paths that need the lock wait until the new listener is up.
        /// </summary>
        public override void RestartService(string LocalIP,int listenPort)
        {
            try
            {
                lock (clients)
                {
                    TCPLog.SetLog("重启服务");
                    foreach (TcpClientState client in clients)
                    {
                        // Each client is first reported through Disconnect by serial, then its
                        // socket is closed; the list is cleared only after the loop, since
                        // removing inside the foreach would break the enumeration.
                        client.isHeartTime = 0;
                        RemoveClient2(client);
                        client.TcpClient.Client.Disconnect(false);
                    }
                    clients.Clear();
                    IsRunning = false;
                    listener.Stop();
                    timer.Enabled = false;

                    // Start proceeds because IsRunning was just set to false.
                    Start(LocalIP, listenPort);
                }
            }
            catch (Exception e)
            {
                // Clearing IsNewOK makes the background loop retry the restart on its next
                // ten-second check.
                IsNewOK = false;
                TCPLog.SetLog(e.ToString());
                Error("TcpServer", "Error", "Timer_Tick", e.StackTrace);
            }
        }

        //Summary:清除等待标志 
        //Param name="serial">指定序列号</param>
        public override void ClearWait(string serial)
        {
            // An unknown serial is ignored.
            TcpClientState client = GetClient(serial);
            if (client == null)
            {
                return;
            }
            client.DoClearWait();
        }

        //Summary:检查客户端是否在连接状态
        //Param name="serial">序列号</param>
        //Param name="tcpClient">返回TcpClientState对象</param>
        private bool CheckClient(string serial,out TcpClientState Client)
        {
            // Returns true only when the client exists and is not busy; when it is busy the result
            // is false but Client still holds the found instance, which SendAndReturn relies on.
            Client = GetClient(serial);
            if (Client == null)
            {
                return false;
            }
            if (Client.isWorking())
            {
                return false;
            }
            return Client != null;
        }

        #region "客户端连接管理"

        //Summary:判断与指定客户端的连接是否存在
        //Param name="s">TcpClient </param>
        public static bool IsOnline(TcpClient s)
        {
            try
            {
                if (s == null) return false;
                
                // Poll waits 1000 microseconds; a socket that reports readable with nothing
                // available means the peer closed. The non-short-circuit | evaluates both tests,
                // and the client counts as online only when neither holds.
                return !((s.Client.Poll(1000, SelectMode.SelectRead) && (s.Available == 0)) | !s.Connected);
            }
            catch
            {
                return false;
            }
        }
        //Summary:将客户端TCP接入实例客户端列表，以便监控管理连接状况 
        //Param name="internalClient">客户端TCP </param>
        private void AddOneClient(TcpClientState internalClient)
        {
            lock (clients)
            {
                clients.Add(internalClient);
            }
        }

        private void HandleTcpClientAccepted(IAsyncResult ar)
        {
            //监听进程内部异常，后续处理
            try
            {
                // Once IsRunning is false no new accept is issued, so the accept chain ends.
                if (IsRunning)
                {
                    TcpListener tmpListener = (TcpListener)ar.AsyncState;
                    //结束当前TCP接入
                    TcpClient tmpClients = tmpListener.EndAcceptTcpClient(ar);
                    //内部缓冲区
                    byte[] internalBuffer = new byte[tmpClients.ReceiveBufferSize];
                    //客户端实例
                    TcpClientState internalClient = new TcpClientState(tmpClients, internalBuffer);
                    TCPLog.SetLog("HandleTcpClientAccepted:" + internalClient.TcpClient.Client.RemoteEndPoint.ToString());
                    AddOneClient(internalClient);
                    // A client already gone right after being added is taken back out, and
                    // listening continues either way.
                    if (!IsOnline(internalClient.TcpClient))
                    {
                        lock (clients)
                        {
                            clients.Remove(internalClient);
                        }
                        //继续监听指定的端口
                        tmpListener.BeginAcceptTcpClient(new AsyncCallback(HandleTcpClientAccepted), ar.AsyncState);
                    }
                    else
                    {
                        //开始监测客户端TCP接入
                        internalClient.NetworkStream.BeginRead(internalClient.Buffer, 0, internalClient.Buffer.Length, new AsyncCallback(HandleDatagramReceived), internalClient);
                        //继续监听指定的端口
                        tmpListener.BeginAcceptTcpClient(new AsyncCallback(HandleTcpClientAccepted), ar.AsyncState);
                    }
                    IsNewOK = true;
                }
            }
            catch (Exception e)
            {
                // An exception here also skips issuing the next accept, so accepting stops until
                // the restart loop sees IsNewOK false and rebuilds the listener.
                IsNewOK = false;
                TCPLog.SetLog(e.ToString());
            }

        }

        //Summary:讲客户端从TCP列表中移除 
        //Param name="client">要移除的客户端TCP </param>
        private void RemoveClient(TcpClientState client)
        {
            lock (clients)
            {
                string serial = client.Serial;
                clients.Remove(client);
                // Disconnect is reported only for clients that have been given a serial.
                if (!string.IsNullOrEmpty(serial))
                {
                    Disconnect(client.Serial);
                }
            }
        }

        /// <summary>
        /// Reports the disconnect without removing the client from the list; RestartService clears
        /// the list itself afterwards.
        /// </summary>
        private void RemoveClient2(TcpClientState client)
        {
            lock (clients)
            {
                Disconnect(client.Serial);
            }
        }

        //Summary:处理来自TCP客户端的数据接收
        //Param name="ar">传入的异步操作状态 </param>
        private void HandleDatagramReceived(IAsyncResult ar)
        {
            // If the server has stopped, no further read is issued and this client's read chain
            // ends.
            if (IsRunning)
            {
                TcpClientState internalClient = (TcpClientState)ar.AsyncState;
                if (!IsOnline(internalClient.TcpClient))
                {
                    // A client that fails IsOnline but still reports Connected is neither removed
                    // nor read again here; the heartbeat timer evicts it later.
                    if (!internalClient.TcpClient.Connected)
                    {
                        //连接是否存在，不存在就清除
                        RemoveClient(internalClient);
                    }
                    return;
                }
                NetworkStream stream = internalClient.NetworkStream;
                int length = 0;
                try
                {
                    length = stream.EndRead(ar);
                }
                catch (Exception e)
                {
                    Error("TcpServer", "Error", "HandleDatagramReceived", e.StackTrace);
                    // A failed EndRead is treated like a zero-length read, that is, as the peer
                    // closing.
                    length = 0;
                }
                if (length == 0)
                {
                    RemoveClient(internalClient);
                    return;
                }
                try
                {
                    // The data is copied out because the same buffer is reused by the next
                    // BeginRead.
                    byte[] datagram = new byte[length];
                    Buffer.BlockCopy(internalClient.Buffer, 0, datagram, 0, length);
                    RaiseDatagramReceived(internalClient, datagram);
                    if (internalClient != null)
                    {
                        if (IsOnline(internalClient.TcpClient) && internalClient.TcpClient.Connected)
                        {
                            // Re-arming the read here keeps one outstanding read per client.
                            stream.BeginRead(internalClient.Buffer, 0, internalClient.Buffer.Length, new AsyncCallback(HandleDatagramReceived), internalClient);
                        }
                    }
                }
                catch (Exception e)
                {
                    Error("TcpServer", "Error", "HandleDatagramReceived", e.StackTrace);
                }
            }
           
        }
        #endregion
        #region "自定义数据"

        private void RaiseDatagramReceived(TcpClientState sender, byte[] datagram)
        {

            // Chunks over 512 bytes, or from a client that is no longer online, are dropped
            // without being passed on.
            if ((datagram.Length > 512 || sender == null) || !IsOnline(sender.TcpClient))
            {
                TCPLog.SetLog("test1");
                return;
            }
            //收到消息增加心跳
            sender.isHeartTime = 0;

            string s = sender.Serial;
            string sIP = "";
            // A client without a serial is passed on with its remote endpoint string, the same
            // string SetSerial matches when it assigns a serial.
            if (s == "")
            {
                sIP = sender.TcpClient.Client.RemoteEndPoint.ToString();
                Debug("TcpServer", "Info", "RaiseDatagramReceived", "ip init " + sIP);
            }
               
            ReceiveEvent(s, datagram, datagram.Length, sIP, null);
        }

        private void timer_TickNULL(object sender, ElapsedEventArgs e)
        {
        }

        //心跳时钟响应,移除掉没有响应的客户端。
        private void timer_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                lock (clients)
                {
                    foreach (TcpClientState i in clients)
                    {
                        i.isHeartTime++;
                        if (i.isHeartTime > 7)
                        {
                            i.isHeartTime = 0;
                            TCPLog.SetLog("timer_Tick-RemoveClient:" + i.Serial);
                            //超时移除连接
                            i.TcpClient.Client.Disconnect(false);
                            // RemoveClient takes the same lock again, which the re-entrant Monitor
                            // permits; the break afterwards is needed because the list changed
                            // during the foreach, so at most one client is evicted per tick.
                            RemoveClient(i);
                            break;
                        }
                    }
                }

            }
            catch (Exception exp)
            {
                Error("TcpServer", "Error", "Timer_Tick", exp.StackTrace);
                // Turns the timer back on if an exception was thrown during the tick.
                timer.Enabled = true;
            }
        }
        #endregion

        //Summary:根据IP设置设备序列号
        //Param name="ip">设备IP地址</param>
        public override void SetSerial(string ip, string serial, string uuid)
        {
            lock (clients)
            foreach (TcpClientState i in clients)
            {
                if (ip == i.TcpClient.Client.RemoteEndPoint.ToString())
                {
                    TCPLog.SetLog("serial:" + serial + "ip:" + ip);
                    i.Serial = serial;
                    break;
                }
            }
        }

        //Summary:获取TCP客户端实例
        //Param name="serial">设备序列号</param>
        private TcpClientState GetClient(string serial)
        {
            lock (clients)
            foreach (TcpClientState i in clients)
            {
                if (i.Serial == serial)
                {
                    // Returns the first client whose serial matches.
                    return i;
                }
            }
            return null;
        }

        //Summary:查询指定客户端的TCP连接状态
        //Param name="serial">指定设备</param>
        public int TCPLastError(string serial)
        {
            lock (clients)
            foreach (TcpClientState i in clients)
            {
                if (i.Serial == serial)
                {
                    return i.TCPLastError;
                }
            }
            // A serial that matches no client yields the not-exists error code.
            return TcpClientState.TcpErr_NotExists;
        }
        public override bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay, bool fisWaiting = true)
        {
            // A missing client always fails. A busy client fails only when delay is nonzero; with
            // delay 0 the send still goes ahead, since client was set by CheckClient.
            if (!CheckClient(Serial, out var client))
            {
                if (delay != 0 || client == null)
                {
                    return false;
                }
            }

            bool returnval;
            // A delay of 0 sends through the private overload, which uses SendAndNoReturn; any
            // other delay lets the client send and wait for a reply.
            if (delay == 0)
            {
                returnval = SendAndReturn(client, bufferTX, WriteNum);
            }
            else
            {
                returnval = client.SendAndReturn(bufferTX, WriteNum, delay);
            }

            return returnval;
        }

        //Summary:发送一段报文到指定的客户端上
        //Param name="tcpClient">指定的客户端</param>
        //Param name="datagram">要发送的报文</param>
        private bool SendAndReturn(TcpClientState tcpClient, byte[] bufferTX, int WriteNum)
        {
            // This path throws rather than returning false, so callers of the public overload with
            // delay 0 can see exceptions.
            if (!IsRunning)
            {
                Error("TcpServer", "Error", "SendAndReturn", "This TCP server has not been started.");
                throw new InvalidProgramException("This TCP server has not been started.");
            }
            if (tcpClient == null)
            {
                Error("TcpServer", "Error", "SendAndReturn", "tcpClient ArgumentNullException");
                throw new ArgumentNullException("tcpClient");
            }
            if (bufferTX == null)
            {
                Error("TcpServer", "Error", "SendAndReturn", "datagram ArgumentNullException");
                throw new ArgumentNullException("datagram");
            }

            return tcpClient.SendAndNoReturn(bufferTX, WriteNum);
        }

        //Summary:断开指定序列号的客户端连接 
        public override void Stop(string serial)
        {
            if (IsRunning)
            {
                lock (clients)
                {
                    for (int i = 0; i < clients.Count; i++)
                    {
                        if (clients[i].Serial == serial)
                        {
                            // Only the socket is closed; the entry stays in the list until the
                            // read callback or the heartbeat timer removes it.
                            clients[i].TcpClient.Client.Disconnect(false);
                            return;
                        }
                    }
                }
            }
        }
    }
}
