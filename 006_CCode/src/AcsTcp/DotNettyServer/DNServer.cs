/*
 * Runs a TCP listener for controllers: it routes incoming frames to the receive event and marks a
 * controller offline once it has gone silent. Start binds DataCallback and SetCallbackTime to
 * TCPDataCallback, then starts TcpConnServer on a background task with a generation value from
 * NextGeneration. Each time data arrives for a serial, SetCallbackTime stamps it in OnlineState
 * and mOnlinesList. OnlineStateHandle starts in the constructor and scans that list every 10
 * seconds. It closes the channel of any serial silent for more than 10 seconds and reports the
 * disconnect.
 */
using DotNettyServer;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AcsTcp.DotNettyServer
{
    public class DNServer : TcpBase
    {
        public bool IsRunning { get; private set; }
        public int Port { get; private set; } = 8001;
        /// <summary>
        /// Holds the same MOnline objects as mOnlinesList. The hashtable finds a serial's record,
        /// and the list is what the monitor loop walks.
        /// </summary>
        System.Collections.Hashtable OnlineState = new System.Collections.Hashtable();//Key:serial Value：MOnline 

        public DNServer(string serial, TOnDisconnect OnDisconnect, TOnReceive OnReceive, bool enable = true)
            : base(serial, OnDisconnect, OnReceive, enable)
        {
            // The monitor runs from construction onward, even if Start is never called, and its
            // loop never ends.
            Task.Factory.StartNew(OnlineStateHandle);
        }

        /// <summary>
        /// 开启TCP监听器
        /// </summary>
        /// <param name="LocalIP"></param>
        /// <param name="listenPort"></param>
        /// <returns></returns>
        public override bool Start(string LocalIP, int listenPort)
        {
            try
            {
                Port = listenPort;
                // The callbacks are bound before the server starts so that the first frames on new
                // connections already reach them.
                TCPDataCallback.BindFunc(DataCallback, SetCallbackTime);
                // This matcher accepts every non-empty serial, so FirstHeartbeat.MateChannel
                // returns true for any channel that reports one.
                FirstHeartbeat.MateChannelCallback = (serial, channe) => !string.IsNullOrEmpty(serial);
                int generation = TcpConnServer.NextGeneration();
                // The server task is started but not awaited. Start therefore returns true once
                // the task is queued, and exceptions thrown inside RunServerAsync never reach the
                // catch below.
                Task.Factory.StartNew(() => TcpConnServer.RunServerAsync(Port, generation));
                AcsTcp.Server.TCPLog.SetLog("启动TCP服务");
                IsRunning = true;
                return true;
            }
            catch (Exception e)
            {
                AcsTcp.Server.TCPLog.SetLog(e.ToString());
                Error("TcpServer", "Error", "Start", e.StackTrace);
            }
            // Reached only after an exception in the try block.
            Debug("TcpServer", "Warn", "Start", "TcpServer is not run");
            return false;
        }

        /// <summary>
        /// 重启服务
        /// </summary>
        /// <param name="LocalIP"></param>
        /// <param name="listenPort"></param>
        public override void RestartService(string LocalIP, int listenPort)
        {
            // Runs on a background task so the caller is not blocked for the 5 second pause
            // between Stop and the new Start with the same arguments.
            Task.Factory.StartNew(() =>
            {
                TcpConnServer.Stop();
                AcsTcp.Server.TCPLog.SetLog("重启TCP监听服务");
                IsRunning = false;
                Thread.Sleep(5000);
                Start(LocalIP, listenPort);
            });
        }

        /// <summary>
        /// 接收到数据回调
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] DataCallback(ITcp controllerTCPChanne, string serial, byte[] data)
        {
            // The whole array length is passed as the received length and the remote IP is given
            // as empty. The empty array returned means there is no reply payload.
            ReceiveEvent(serial, data, data.Length, "", controllerTCPChanne);
            return new byte[0];
        }

        /// <summary>
        /// 设置接收到数据的时间，用于判断是否在线
        /// </summary>
        public void SetCallbackTime(string serial)
        {
            // Data without an identified serial does not count toward online state.
            if (!string.IsNullOrEmpty(serial))
            {
                try
                {
                    lock (OnlineState)
                    {
                        // The first data from a serial creates one record, stored in both
                        // collections while the lock is held.
                        if (!OnlineState.ContainsKey(serial))
                        {
                            var model = new MOnline()
                            {
                                Serial = serial,
                            };
                            OnlineState[serial] = model;
                            mOnlinesList.Add(model);
                        }
                        var onlineModel = OnlineState[serial] as MOnline;
                        // Refreshing the time and setting IsOnline again lets a device that was
                        // timed out be detected as offline again later.
                        onlineModel.time = DateTime.Now;
                        onlineModel.IsOnline = true;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        //Summary:清除等待标志 
        //Param name="serial">指定序列号</param>
        public override void ClearWait(string serial)
        {
            TCPChanne.ClearWait(serial);
        }

        /// <summary>
        /// 移除客户端
        /// </summary>
        /// <param name="client"></param>
        void RemoveClient(Server.TcpClientState client)
        {
        }

        /// <summary>
        /// 在线状态处理
        /// </summary>
        void OnlineStateHandle()
        {
            while (true)
            {
                try
                {
                    foreach (var item in mOnlinesList)
                    {
                        // Example: last data at 12:00:00 and a check at 12:00:11 gives 11 > 10, so
                        // the device goes offline. With the 10 second sleep, detection can come up
                        // to about 20 seconds after the last data.
                        if ((DateTime.Now - item.time).TotalSeconds > 10)
                        {
                            // The IsOnline guard reports each outage once, until SetCallbackTime
                            // marks the serial online again.
                            if (item.IsOnline == true)
                            {
                                item.IsOnline = false;
                                // The channel is closed and removed from ChanneHandle first, then
                                // the inherited Disconnect is called with the serial.
                                ChanneHandle.Disconnect(item.Serial);
                                Disconnect(item.Serial);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(10000);
            }
        }

        public override void SetSerial(string ip, string serial, string uuid)
        {
        }

        class MOnline
        {
            public string Serial { get; set; }
            public bool IsOnline { get; set; }
            public DateTime time { get; set; }
        }

        /// <summary>
        /// Entries are only ever added here, one per distinct serial seen.
        /// </summary>
        List<MOnline> mOnlinesList = new List<MOnline>();

        /// <summary>
        /// Returns false without sending anything.
        /// </summary>
        public override bool SendAndReturn(string Serial, byte[] bufferTX, int WriteNum, int delay, bool fisWaiting = true)
        {
            return false;
        }

        //停止监听服务
        public override void Stop(string serial)
        {
            // The serial argument is not used; the whole listener is stopped.
            if (IsRunning)
            {
                TcpConnServer.Stop();
            }
        }
    }
}
