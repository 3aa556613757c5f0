/*
 * Connects a face-recognition terminal to the THardwareType contract. Door, time-zone, alarm and
 * event members are no-ops returning fixed values, and only personnel download does real work.
 * CreateSocket stores the controller and queues a polling loop on the thread pool. Each pass of
 * that loop queries the device's online state by IP, raises a status event and, while online,
 * drains queued commands from ControllerPullCmdTask. Each command is decoded into an REmpDownload
 * and passed to AddCard, which deletes or enrols the person on the device. The Busy lock keeps
 * polling queries and downloads from overlapping, and Suspend mutes status events while a download
 * holds the lock.
 */
using LJFace;
using System;
using System.Collections;
using System.Text;
using WebServer.Controller;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    public class APCyFace : THardwareType
    {
        readonly WebServer.CyFace.CyAPI face;
        RController Controller;
        /// <summary>
        /// Set by Disconnect. OnlineCheck checks it at the top of every pass and again before
        /// requeuing itself after an exception, so once set the polling winds down after the
        /// current sleep.
        /// </summary>
        bool Exit = false;
        readonly Mediator mmediator = null;
        /// <summary>
        /// Serialises device access: OnlineCheck's online-state query and the whole delete/enrol
        /// sequence in AddCard both take this lock, so a query never interleaves with a download.
        /// </summary>
        readonly object Busy = new object();
        /// <summary>
        /// True while AddCard holds Busy. OnlineCheck skips raising its status event during that
        /// time, so passes that fall inside a download report nothing.
        /// </summary>
        bool Suspend = false;
        readonly string DevCode = "";
        /// <summary>
        /// Pause in milliseconds after a successful enrol, read from the "delay" app setting.
        /// AddCard turns values below 50, or text that does not convert, into 100.
        /// </summary>
        readonly string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        /// <summary>
        /// Sleep between polling passes, in milliseconds.
        /// </summary>
        int heartbeatTime = 12000;
        public static object PublicHeartLock = new object();
        public APCyFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            face = new WebServer.CyFace.CyAPI();
            this.mmediator = mediator;
        }

        public override byte DoorTZNumOfController()
        {
            return 1;
        }
        public override byte GetDoorNumofControl()
        {
            return (byte)1;
        }

        public override void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, AcsTcp.ITcp controllerTCPChanne)
        {
        }


        public override void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
        }

        public override void AlarmEventHandler(string serial, byte[] buffRX, int len)
        {
        }

        public override void DispControlEventHandler(string serial, byte[] buffRX, int len)
        {
        }

        public override void ReadQRCodeEventHandler(string serial, byte[] buffRX, int len)
        {
        }

        public override void ReadIdentityCardEventHandler(string serial, byte[] buffRX, int len)
        {
        }

        public override bool ReadIdentityImageEventHandler(string serial, byte[] buffRX, int len)
        {
            return false;
        }
        public override bool SetCardStatus(string serial, UInt16 Index, byte status)
        {
            return false;
        }
        public override void CreateSocket(RController data, bool enabled, AcsTcp.TOnDisconnect ondisconnect)
        {
            // A heartbeat under 500 ms is raised to 2000 ms before polling starts. The 12000 ms
            // default passes through unchanged.
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            // Must be stored before the loop is queued, because OnlineCheck reads Controller on
            // its first pass.
            this.Controller = data;
            // Every call queues another independent polling loop.
            System.Threading.ThreadPool.QueueUserWorkItem(OnlineCheck);
        }

        void OnlineCheck(object o)
        {
            try
            {
                // Starting at 10, which is above 5, forces a device query on the first pass. After
                // a query count is 0. While online, passes 2 to 7 only raise it to 6, and pass 8
                // queries again, so the device is asked every seventh pass (84 s at 12000 ms).
                // While offline, count is reset to 10, so every pass queries.
                int count = 10;
                bool online = false;
                while (!Exit)
                {
                    // A disabled controller ends the loop; a later CreateSocket call queues a new
                    // one.
                    if (!this.Controller.Enable)
                        return;
                    if (count > 5)
                    {
                        lock (Busy)
                        {
                            count = 0;
                            online = face.GetOnlineState(this.Controller.IP);
                        }
                    }
                    else
                    {
                        count++;
                        if (!online)
                        {
                            count = 10;
                        }
                    }

                    // The event reuses the last query result on passes that do not query.
                    if (!Suspend)
                    {
                        var ev = new RAcsEvent();
                        ev.Online = online;
                        ev.Serial = this.Controller.Serial;
                        onchange(0, ev, "EventHandler");
                    }


                    //心跳批量方式
                    if (online)
                    {
                        // Queued commands are pulled only while the last query reported the device
                        // online.
                        GetAckHeartPublic();
                    }

                    System.Threading.Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception)
            {
                // Any exception ends the loop, including one thrown while decoding a pulled
                // command. After one heartbeat delay a fresh loop is queued unless Exit is set,
                // and it starts with count 10, so it queries at once.
                System.Threading.Thread.Sleep(heartbeatTime);
                if (!Exit)
                    System.Threading.ThreadPool.QueueUserWorkItem(OnlineCheck);
            }
        }
        /// <summary>
        /// 数据下发，用心跳处理。
        /// </summary>
        private void GetAckHeartPublic()
        {
            // Acknowledge-and-fetch loop. Each request sends the ID of the command just applied
            // and 1 or 0 for whether AddCard succeeded; the first request sends ID 0 and status 0.
            // The loop stops when no command comes back, with 100 ms between requests.
            UInt32 id = 0; byte Status = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(this.Controller.Serial, id, Status);
                if (pullcmd != null)
                {
                    var ret = AddCard(pullcmd);
                    id = pullcmd.ID;
                    Status = ret ? APExternal.ToByte(1) : APExternal.ToByte(0);
                }
                else
                    break;
                System.Threading.Thread.Sleep(100);
            }
        }

        public override void Disconnect(string serial)
        {
            // Only flags the polling loop to stop; nothing on the device is closed here.
            this.Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (!this.Controller.Enable || DevCode == "")
                return false;
            int ret = -1;
            lock (Busy)
            {
            }

            return ret == 0;

        }

        public override bool Restart(string serial)
        {
            if (!this.Controller.Enable || DevCode == "")
                return false;

            int ret = -1;
            lock (Busy)
            {
               
            }

            return ret == 0;
        }

        public override bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            // isSend is always set true, and the batch parameters play no part: each person is
            // sent individually through AddCard.
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }
        private bool AddCard(WebServer.ControllerDistribute.Model.PullCmd pullcmd)
        {
            // Builds a download record from a pulled command. CmdHex holds UTF-8 text that
            // APExternal.ToHashtable turns into key/value pairs. Index must be present and parse
            // as an unsigned integer, or the exception propagates up into OnlineCheck.
            REmpDownload vEmp = new REmpDownload();
            byte[] bcmd = pullcmd.CmdHex;
            string svallen = System.Text.Encoding.UTF8.GetString(bcmd);
            Hashtable ht = APExternal.ToHashtable(svallen);
            vEmp.EmployeeID = UInt32.Parse(ht["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vEmp.CardNo = APExternal.ToString(ht["CardNo"], "");
            byte status = APExternal.ToByte(ht["Status"]);
            // Status 1 means enrol, with the photo reference resolved to Base64 image data; any
            // other value means remove.
            if (status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(ht["photo"], "");
                vEmp.PhotoBase64 = AcsSystem.APPhoto.GetFaceEmpPhotoBase64(vEmp.photo);
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
            // The card number is cleared, so enrolments from pulled commands reach the terminal
            // with an index, a name and a face image only.
            vEmp.CardNo = "";
            // The public overload ignores serial, TZ and Status, hence null and 0.
            return AddCard(null, vEmp, null, 0);
        }
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string controlIP = this.Controller.IP;
                int controlPort = this.Controller.Port;
                bool enabled = this.Controller.Enable;

                int lindex = (int)vEmp.EmployeeID;
                string lName = vEmp.EmployeeName;
                string lID = vEmp.CardNo;
                string lNo = vEmp.CardNo;
                string lphoto = vEmp.photo;
                string errmsg = "";
                if (!enabled)
                {
                    string dat = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + FaceLan.lan_Serial + "：" + this.Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(dat, 0);
                    return false;
                }

                bool bret = false;
                lock (Busy)
                {
                    // Raised inside the lock, and every exit path below, including the catch,
                    // lowers it again.
                    Suspend = true;
                    //删除该用记录

                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        // Removal is keyed by EmployeeID as text. A failure is logged with the
                        // device's error message yet still returns true.
                        bret = face.DeleteEmp(controlIP, vEmp.EmployeeID.ToString(), ref errmsg);
                        Suspend = false;
                        if (!bret)
                        {
                            string datd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, errmsg);
                            mmediator.ShowLog(datd, 0);

                        }
                        return true;
                    }

                    lphoto = vEmp.PhotoBase64;

                    // An enrol without a face image is logged and counted as done, so a pulled
                    // command is acknowledged with status 1.
                    if (lphoto == "")
                    {
                        string datd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip2);
                        mmediator.ShowLog(datd, 0);
                        Suspend = false;
                        return true;
                    }

                    // EmployeeID is passed as a signed int, so IDs above int.MaxValue wrap to
                    // negative numbers.
                    bret = face.AddEmp(controlIP, lindex, lNo, lName, lphoto, ref errmsg);
                    if (!bret)
                    {
                        string dayt = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + errmsg);
                        mmediator.ShowLog(dayt, 0);
                        Suspend = false;
                        return false;
                    }

                    if (!bret)
                    {
                        Suspend = false;
                        return true;
                    }
                    System.Threading.Thread.Sleep(10);
                    // Example: with the setting absent the value is "50", kept as 50 ms, giving 60
                    // ms in total with the 10 ms above. "30" or non-numeric text becomes 100 ms.
                    int vdelay = APExternal.ToInt(delay, 0);
                    if (vdelay < 50) vdelay = 100;
                    System.Threading.Thread.Sleep(vdelay);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }
        }
        string ToHexString(string cardno)
        {
            // Renders a decimal card number as 8 hex digits, most significant byte first. For
            // example, "305419896" (0x12345678) gives "12345678". Bits above the low 32 are
            // dropped, an empty string yields an empty result, and text that is not an integer
            // makes Convert.ToInt64 throw.
            string resp = string.Empty;
            //获取卡号
            if (cardno != "")
            {
                UInt64 iCardNO = (UInt64)Convert.ToInt64(cardno);
                byte[] cardBytes = new byte[4];
                cardBytes[0] = (byte)((iCardNO >> 24) & 0xff);
                cardBytes[1] = (byte)((iCardNO >> 16) & 0xff);
                cardBytes[2] = (byte)((iCardNO >> 8) & 0xff);
                cardBytes[3] = (byte)(iCardNO & 0xff);
                iCardNO = (((iCardNO >> 24) & 0xff) + ((iCardNO >> 16) & 0xff) + ((iCardNO >> 8) & 0xff) + (iCardNO & 0xff));
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 4; i++)
                    sb.Append(cardBytes[i].ToString("X2"));
                resp = sb.ToString();
            }
            return resp;
        }
        public override bool SetControl(RController Data)
        {
            if (!Data.Enable || DevCode == "")
                return false;
            int ret = -1;

            return ret == 0;
        }

        public override bool SetDoor(RController Data, RDoor door)
        {
            return true;
        }

        public override bool AddTimeZone(string serial, byte Door, RDoorTZ tz)
        {
            return true;
        }

        public override bool SetTime(string serial, System.DateTime datetime)
        {
            return true;
        }

        public override bool DelTimeZone(string serial, byte Door)
        {
            return true;
        }

        public override bool OpenDoorsLong(RController Data, byte doors)
        {
            return false;
        }

        public override bool CloseDoors(RController Data, byte doors)
        {
            return false;
        }

        public override bool LockDoors(RController Data, byte doors, bool Lock)
        {
            return false;
        }

        public override bool Opendoors(RController Data, byte doors)
        {
            return false;
        }

        public override bool OpenDoorLong(RController Data, byte Door)
        {
            return false;
        }

        public override bool Opendoor(RController Data, byte Door)
        {
            return false;
        }

        public override bool CloseDoor(RController Data, byte Door)
        {
            return false;
        }

        public override bool LockDoor(RController Data, byte Door, bool Lock)
        {
            return false;
        }

        public override bool SetFire(RController Data, bool AClose, bool ALong)
        {
            return false;
        }

        public override bool SetAlarm(RController Data, bool AClose, bool ALong)
        {
            return false;
        }


    }
}
