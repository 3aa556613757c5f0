/*
 * Sends text messages over UDP to registered endpoints from one background loop. UdpHandle keeps
 * an ID-to-endpoint table and a FIFO list of pending messages. SendMessage appends to the list,
 * and the thread-pool loop started by Start takes the oldest entry. It encodes the entry in GBK
 * and sends it through a single UdpBase socket bound to local port 6688. The entry is removed
 * after the attempt, whether the send worked or not. Messages for IDs with no registered endpoint
 * are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace UdpToLed
{
    public class UdpBase
    {
        System.Net.Sockets.UdpClient udpcSend;

        public UdpBase()
        {
            // Binds local UDP port 6688, so every datagram leaves from that port.
            udpcSend = new System.Net.Sockets.UdpClient(6688);

        }

        public void SendMessage(string json, IPEndPoint remoteIpep)
        {
            try
            {
                // Encoding or send errors are swallowed, so a failed message is lost without
                // notice.
                byte[] sendbuf = Encoding.GetEncoding("GBK").GetBytes(json);

                udpcSend.Send(sendbuf, sendbuf.Length, remoteIpep); //调用UdpClient类的方法发送数据
            }
            catch 
            {
            }
        }
        public void Stop()
        {
            try
            {
                udpcSend.Client.Close();

                udpcSend.Close();
            }
            catch (Exception)
            {

            }
        }
    }

    public class UdpHandle
    {

        UdpBase udp = new UdpBase();
        public Hashtable UdpClientList =new Hashtable();
        /// <summary>
        /// Static, so the flag is shared by every UdpHandle: Start on any instance does nothing
        /// while a loop is running, and Stop on any instance ends it.
        /// </summary>
        static bool IsRun = false;
        ArrayList SendTxtList = new ArrayList();

        public void Start()
        {
            if (!IsRun)
            {
 
                IsRun = true;
                ThreadPool.QueueUserWorkItem(SendTask);
            }
        }


        public void Stop()
        {
            IsRun = false;
            Clear();
        }

        public void Clear()
        {
            UdpClientList.Clear();
        }

        /// <summary>
        /// Count is read without the lock. Index 0 is only removed by Send on this same loop, so
        /// the entry read here is still present when Send removes it.
        /// </summary>
        void SendTask(object o)
        {
            while (IsRun)
            {
                try
                {
                    if (SendTxtList.Count > 0)
                    {
                        Hashtable item;
                        lock (SendTxtList) { item = SendTxtList[0] as Hashtable; }
                        Send(item);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(10);
                    }

                }
                catch
                {
                    System.Threading.Thread.Sleep(10);
                }
            }//end while
        }

        void Send(Hashtable data)
        {
            try
            {

                string id = data["ID"].ToString();
                string json = data["Value"].ToString();
                IPEndPoint ep = UdpClientList[id] as IPEndPoint;

                if (ep != null)
                {
                    udp.SendMessage(json, ep);
                }
            }
            catch
            {
            }


            // Removed after the attempt, even when an exception occurred, so a failing message is
            // dropped rather than retried and cannot block the queue.
            lock (SendTxtList) { SendTxtList.RemoveAt(0); }
        }



        /// <summary>
        ///  添加客户端
        /// </summary>
        /// <param name="id"></param>
        /// <param name="IP"></param>
        /// <param name="Port"></param>
        /// <returns></returns>
        public bool AddClient(string id, string IP, string Port = "6688")
        {
            try
            {
                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(IP) )
                {
                    return false ;
                }


                IPAddress ipAddress;
                if (!IPAddress.TryParse(IP, out ipAddress))
                {
                    return false;
                }
                // Port defaults to "6688". A non-numeric or out-of-range port throws, is logged
                // below, and returns false.
                IPEndPoint ep = new IPEndPoint(ipAddress, int.Parse(Port)); //把目的主机的ip和端口通过IPEndPoint初始化
                // The indexer overwrites, so adding an existing id replaces its endpoint.
                UdpClientList[id] = ep;

                return true;
            }
            catch (Exception ex)
            {
                WebServer.WebServerLog.SetLog(ex.ToString());
            }
            return false;


        }



        /// <summary>
        ///  删除客户端
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteClient(string id)
        {
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    return false;
                }

                // Removing an unknown id is a no-op and still returns true.
                UdpClientList.Remove(id);
                return true;
            }
            catch
            {

            }
            return false;

         }



        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public void SendMessage(string id, string value)
        {
            try
            {


                if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(value))
                {
                    return;
                }

                Hashtable ht = new Hashtable();
                ht["ID"] = id;
                ht["Value"] = value;
                // Stop clears the client table but not this list, so queued messages remain and
                // are sent if the loop starts again.
                lock (SendTxtList) { SendTxtList.Add(ht); }
            }
            catch
            {

            }
            


        }


    }
}
