/*
 * Finds controllers on the local network by UDP broadcast on port 9000 and collects their replies
 * in a DataTable. Creating an instance builds the table's columns and calls Listen, which binds
 * the shared receiver and starts ReceiveMessage on the thread pool. StartSearch then binds the
 * shared sender to the local IPv4 address and queues SendMessage to broadcast one fixed packet.
 * ReceiveMessage parses each reply with SetCmd99Model, adds a row for each address not yet in
 * CustomCache, and pushes the whole table as JSON through Mediator; Stop waits five seconds and
 * then closes the receiver.
 */
using AcsSystem;
using System;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WebServer.Controller.SearchControl
{
    public class SearchAllControlcs
    {
        /// <summary>
        /// Running row number for the Number column; it grows only when a reply from a new address
        /// is stored.
        /// </summary>
        int countid;
        private static object lo = new object();
        public static bool flag = true;
        /// <summary>
        /// Both clients are static, so every instance shares one sender and one receiver, and a new
        /// instance replaces them.
        /// </summary>
        private static UdpClient udpcSend;
        private static UdpClient udpcRecv;
        private Thread thrRecv;

        #region 发送
        /// <summary>
        /// 发送广播
        /// </summary>
        /// <param name="obj"></param>
        private void SendMessage(Object obj)
        {
            // A fixed nine-byte search command, sent once per StartSearch.
            Byte[] send = new Byte[9];
            send[0] = 0x02;
            send[1] = 0XA0;
            send[2] = 0X99;
            send[3] = 0X00;
            send[4] = 0X00;
            send[5] = 0X00;
            send[6] = 0X00;
            send[7] = 0X3B;
            send[8] = 0X03;
            //广播的ip和端口
            IPEndPoint iep1 = new IPEndPoint(IPAddress.Broadcast, 9000);
            try
            {
                udpcSend.Send(send, send.Length, iep1);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The sender is closed after a single send, so each search needs another
                // StartSearch, which creates a new client.
                udpcSend.Close();
            }
        }
        /// <summary>
        /// 停止广播
        /// </summary>
        /// <param name="obj"></param>
        public void Stop(Object obj)
        {
            // Blocks the calling thread for five seconds to give controllers time to reply before
            // the receiver is closed.
            Thread.Sleep(5000);
            udpcRecv.Close();
        }
        #endregion
        #region 绑定
        public DataTable dt = new DataTable();
        /// <summary>
        /// 初始化搜索结果表并开始监听
        /// </summary>
        public SearchAllControlcs()
        {
            dt.Columns.Add("Number", typeof(string));
            dt.Columns.Add("Serial", typeof(string));
            dt.Columns.Add("IP", typeof(string));
            dt.Columns.Add("MasK", typeof(string));
            dt.Columns.Add("Port", typeof(string));
            dt.Columns.Add("Type", typeof(string));
            dt.Columns.Add("Time", typeof(string));
            // Listening starts here, so the receiver is already bound when a later StartSearch
            // broadcasts.
            Listen();
        }
        /// <summary>
        /// 获取本机ip
        /// </summary>
        /// <returns></returns>
        public string GetLocalIp()
        {
            string HostName = Dns.GetHostName(); //得到主机名
            IPHostEntry IpEntry = Dns.GetHostEntry(HostName);
            string ip = string.Empty;
            // Returns the first IPv4 address the host name resolves to, or an empty string if
            // there is none. An empty result makes IPAddress.Parse in StartSearch throw, and the
            // search is then skipped silently.
            for (int i = 0; i < IpEntry.AddressList.Length; i++)
            {
                //从IP地址列表中筛选出IPv4类型的IP地址
                //AddressFamily.InterNetwork表示此IP为IPv4,
                //AddressFamily.InterNetworkV6表示此地址为IPv6类型
                if (IpEntry.AddressList[i].AddressFamily.ToString() == "InterNetwork")
                {
                    ip = IpEntry.AddressList[i].ToString();
                    break;
                }
            }
            return ip;
        }
        bool IsUdpcRecvStart = false;
        /// <summary>
        /// 监听
        /// </summary>
        public void Listen()
        {
            IsUdpcRecvStart = false;
            if (!IsUdpcRecvStart)
            {
                // If binding port 9000 fails, for example because the port is already held, the
                // exception is swallowed, IsUdpcRecvStart stays false and no receive loop starts.
                try
                {
                    IPEndPoint iep1 = new IPEndPoint(IPAddress.Any, 9000);
                    udpcRecv = new UdpClient(iep1);
                    ThreadPool.QueueUserWorkItem(ReceiveMessage);
                    IsUdpcRecvStart = true;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion
        /// <summary>       
        /// 根据下标取数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        private static byte[] GetGiven(byte[] data, int index, int len)
        {
            Byte[] Ret = new Byte[len];
            // Throws if index plus len runs past the end of data; callers rely on the length check
            // in ReceiveMessage.
            Array.ConstrainedCopy(data, index, Ret, 0, len);
            return Ret;
        }
        #region 开始广播搜索控制器
        public void StartSearch()
        {
            try
            {
                string ip = GetLocalIp();
                udpcSend = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 9000));
                ThreadPool.QueueUserWorkItem(SendMessage);
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region 根据cmd99拿到的数据解析model
        /// <summary>
        /// 根据cmd99拿到的数据解析model
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static ControllerModel SetCmd99Model(byte[] data)
        {
            // Reads fixed offsets of a reply: the type byte, serial, IP, mask and port, with the
            // port's two bytes read by BitConverter in the host's byte order. The date field spans
            // bytes 29 to 58, so the packet needs at least 59 bytes, which the 60-byte check in
            // ReceiveMessage covers. Convert.ToDateTime throws on text that is not a date, and
            // ReceiveMessage then drops the reply.
            ControllerModel controllerModel = new ControllerModel();
            //类型，第14位的数值
            controllerModel.Type = data[13].ToString();
            //序列号：从第8位开始，往下数6个字符
            controllerModel.Serial = System.Text.Encoding.ASCII.GetString(GetGiven(data, 7, 6));
            //ip地址  开始地址第17位
            controllerModel.IP = GetIP(GetGiven(data, 16, 4));
            //子网络掩码  第21位
            controllerModel.MasK = GetIP(GetGiven(data, 20, 4));
            //端口                                                  //2位长度度转化为ushort16,然后继续转化为int值                                                                                      
            controllerModel.Port = BitConverter.ToUInt16(GetGiven(data, 24, 2), 0);

            //固件包日期
            controllerModel.Date = Convert.ToDateTime(System.Text.Encoding.ASCII.GetString(GetGiven(data, 29, 30)).ToString());

            return controllerModel;
        }
        #region 使用类型转化为文字
        /// <summary>
        /// Maps a type code to a display label, with a fallback label for any other code.
        /// </summary>
        private static string GetControllerType(Byte v)
        {
            switch (v)
            {
                case 0x01:
                    return "TCP单门";
                case 0x02:
                    return "TCP双门";
                case 0x03:
                    return "TCP四门";
                case 0x06:
                    return "TCP电梯控制器";
                case 0x0B:
                    return "TCP闸机控制器";
                default:
                    return "未知型号";
            }
        }
        #endregion
        #region 将4个byte拼接转换成机器IP
        private static string GetIP(Byte[] data)
        {
            System.Text.StringBuilder stb = new System.Text.StringBuilder();
            stb.Append(Convert.ToInt32(data[0]).ToString());  //获取得到 192
            stb.Append(".");
            stb.Append(Convert.ToInt32(data[1]).ToString()); //获取得到    168
            stb.Append(".");
            stb.Append(Convert.ToInt32(data[2]).ToString());  //获取得到  0
            stb.Append(".");
            stb.Append(Convert.ToInt32(data[3]).ToString());  //获取得到  50
            return stb.ToString();
        }
        #endregion
        #endregion

        #region 获取所有控制器的数据
        /// <summary>
        /// 获取所有控制器的数据，发给客户端
        /// </summary>
        /// <param name="obj"></param>
        private void ReceiveMessage(Object obj)
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);   //IPEndPoint类包含应用程序的本地或远程网络连接信息
            while (true)
            {
                try
                {
                    // This null check is the loop's only exit; every other error, including a
                    // failed Receive, is swallowed and the loop goes round again.
                    if (udpcRecv.Client == null)
                    {
                        return;
                    }
                    //使用UdpClient监听收到的任何数据                        
                    Byte[] data = udpcRecv.Receive(ref remote);
                    string name = Dns.GetHostName();           //主机名
                    IPHostEntry IpEntry = Dns.GetHostEntry(name);
                    //拿到所有的IP地址
                    IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                    //使用真实的IPV4地址，显示在使用tcp收到信号时的IP地址
                    string ipadd = GetLocalIp();

                    //收到其他控制器的IP地址，数据包长度不小于60，
                    if (remote.Address.ToString()!= ipadd&& data.Length >= 60)
                    {
                        //判断remote是否在缓存中，如果不在，将数据进行存储
                        if (!CustomCache.Exist(remote.Address.ToString()))
                        {
                            #region 获取控制器返回的数据
                            // Only packets that come from an address other than this host's IPv4
                            // address and that hold at least 60 bytes reach here, so the host's
                            // own broadcast echo is ignored and SetCmd99Model has enough bytes to
                            // read.
                            ControllerModel controllerModel = SetCmd99Model(data);
                            #endregion
                            #region 存储搜索到的数据
                            // Only the first reply from an address adds a row, and the IP column
                            // takes the sender's address rather than the IP field parsed from the
                            // packet.
                            countid++;
                            DataRow row = dt.NewRow();
                            row["Number"] = countid;
                            row["Serial"] = controllerModel.Serial;
                            row["IP"] = remote.Address;
                            row["MasK"] = controllerModel.MasK;
                            row["Port"] = controllerModel.Port;
                            row["Type"] = controllerModel.Type;
                            row["Time"] = controllerModel.Date.ToString("yyyy-MM-dd hh:mm");
                            dt.Rows.Add(row);
                            //跟进IP地址，判断缓存中的存储情况
                            CustomCache.Save(remote.Address.ToString(), dt);
                            #endregion
                        }
                        #region 把搜索到的所有数据，json编码，传给客户端
                        // The full table, not just the new row, is encoded and sent after every
                        // accepted reply, including repeat replies from known addresses.
                        string json = APJson.Encode(dt);
                        Mediator.CreateSingleInstance().SendAllControlData(json);
                        #endregion
                    }
                }
                catch (Exception)
                {

                }
            }
        }
        #endregion
    }
}
