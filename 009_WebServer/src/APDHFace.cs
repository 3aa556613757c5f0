/*
 * Connects a second face terminal, reached through DHFaceApi with a configured password, to the
 * THardwareType contract. Only personnel download does real work; door, time-zone, alarm and event
 * members are no-ops with fixed results. CreateSocket does not start its own thread. Instead it
 * registers OnlineCheck with FaceHeartbeatTask under the controller's ControlID, and each call
 * makes a single pass: ask the device for its serial number, raise a status event and, while
 * online, drain queued commands. Each command becomes an REmpDownload handled by AddCard, which
 * finds and deletes any existing record for the user, then re-creates the user and uploads the
 * face under the Busy lock.
 */
using LJFace;
using System;
using System.Collections;
using System.Text;
using WebServer.Controller;
using WebServer.ControllerDistribute.Model;
using WebServer.Face;

namespace WebServer
{
    public class APDHFace : THardwareType
    {
        WebServer.Face.DHFace.DHFaceApi face;
        RController Controller;
        bool Exit = false;
        /// <summary>
        /// Per-device log created in CreateSocket from the controller serial. GetAckHeartPublic
        /// writes to it, so CreateSocket must run first.
        /// </summary>
        ACSFaceLog Log;
        readonly Mediator mmediator = null;
        int DevCode = 0;
        /// <summary>
        /// Held by AddCard for its delete and re-create sequence, so downloads for this device run
        /// one at a time.
        /// </summary>
        readonly object Busy = new object();
        bool Suspend = false;
        int cardAndFace = 0;
        readonly string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        readonly string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        public static object PublicHeartLock = new object();
        /// <summary>
        /// Device password handed to SetURLIP; the constructor replaces it with the "dh" connection
        /// string when that entry exists.
        /// </summary>
        string pass = "YOUR_DEVICE_PASSWORD";
        int heartbeatTime = 12000;
        public APDHFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            face = new WebServer.Face.DHFace.DHFaceApi();
            this.mmediator = mediator;
            // ConnectionStrings["dh"] is null when the entry is missing, so ToString throws and
            // the empty catch keeps the default password.
            try
            {
                 pass = System.Configuration.ConfigurationManager.ConnectionStrings["dh"].ToString();
            }
            catch (Exception)
            {
                
            }
           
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
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            // The address and password are set before the heartbeat task is registered, because
            // OnlineCheck talks to the device through this object.
            face.SetURLIP(data.IP, pass);
            this.Log = new ACSFaceLog(data.Serial);
            this.Controller = data;
            // The heartbeat task is keyed by ControlID. A disabled controller has its task
            // removed, so calling CreateSocket again switches polling on or off according to
            // Enable.
            if (data.Enable)
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            else
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
        }

        void OnlineCheck()
        {
            try
            {
                bool online = false;
                online = face.GetSerialNo();
              
                var ev = new RAcsEvent();
                ev.Online = online;
                ev.Serial = this.Controller.Serial;
                onchange(0, ev, "EventHandler");

                //心跳批量方式
                if (ev.Online)
                {
                    // Queued commands are pulled only when this pass found the device online.
                    GetAckHeartPublic();
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// 数据下发，用心跳处理。
        /// </summary>
        private void GetAckHeartPublic()
        {
            // Acknowledge-and-fetch loop. Each request sends the ID of the command just applied
            // and 1 or 0 for AddCard's result, starting from ID 0 and status 0. The loop ends when
            // nothing is returned, with 100 ms between requests and a log line written for each
            // one.
            UInt32 id = 0; byte Status = 0;
            while (true)
            {
                this.Log.SetLog("执行了一次GetAckHeartPublic");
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
            this.Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (!this.Controller.Enable || DevCode == 0)
                return false;
            int ret = -1;
            lock (Busy)
            {
            }

            return ret == 0;

        }

        public override bool Restart(string serial)
        {
            if (!this.Controller.Enable || DevCode == 0)
                return false;

            int ret = -1;
            lock (Busy)
            {
            }

            return ret == 0;
        }

        public override bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }
        private bool AddCard(WebServer.ControllerDistribute.Model.PullCmd pullcmd)
        {
            // Decodes the command text into key/value pairs as APCyFace does. It also reads an end
            // date from the EnddTime key, falling back to the current time, and keeps the card
            // number rather than clearing it.
            REmpDownload vEmp = new REmpDownload();
            byte[] bcmd = pullcmd.CmdHex;
            string svallen = System.Text.Encoding.UTF8.GetString(bcmd);
            Hashtable ht = APExternal.ToHashtable(svallen);
            vEmp.EmployeeID = UInt32.Parse(ht["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vEmp.CardNo = APExternal.ToString(ht["CardNo"], "");
            vEmp.EndDate = APExternal.ToDate(ht["EnddTime"], DateTime.Now);
            byte status = APExternal.ToByte(ht["Status"]);
            // Status 1 means enrol with the photo resolved to Base64 data; any other value means
            // remove.
            if (status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(ht["photo"], "");
                vEmp.PhotoBase64 = AcsSystem.APPhoto.GetFaceEmpPhotoBase64(vEmp.photo);
                // For an enrol, a card number found for this EmployeeID in the in-memory employee
                // table overrides the one carried by the command.
                var emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(vEmp.EmployeeID.ToString());
                if (emp != null && emp.Count > 0)
                {
                    vEmp.CardNo = APExternal.ToString(emp["CardNo"], "");
                }
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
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
                string uid = vEmp.EmployeeID.ToString();
                if (!enabled)
                {
                    string dat = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + FaceLan.lan_Serial + "：" + this.Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(dat, 0);
                    return false;
                }
                // GetUser returns the device's reply as text. Only a reply containing found= is
                // searched for a record number, and this lookup runs before Busy is taken.
                string resultInfo = face.GetUser(uid);
                string recid = "";
                if (resultInfo.Contains("found="))
                {
                    string[] Rows = resultInfo.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (Rows.Length > 17)
                    {
                        string record = Rows[14].ToString();
                        if (record.Contains(".RecNo="))
                        {
                            string[] kvp = record.Split(new char[] { '=' });
                            if (kvp.Length == 2)
                            {
                                recid = kvp[1].ToString();//记录号
                            }
                        }
                    }
                    // Fallback: the first line anywhere that contains .RecNo= and has exactly one
                    // '=' supplies the record number.
                    if (recid == "")
                    {
                        foreach (string item in Rows)
                        {
                            if (item.Contains(".RecNo="))
                            {
                                string[] kvp = item.Split(new char[] { '=' });
                                if (kvp.Length == 2)
                                {
                                    recid = kvp[1].ToString();//记录号
                                    break;
                                }
                            }
                        }
                    }
                }
                bool bret = false;
                lock (Busy)
                {
                    Suspend = true;
                    //删除该用记录
                    if (recid != "")
                    {
                        // A reply without OK counts as a failed delete. The method then stops and
                        // does not re-create the user.
                        bret = face.DeleteUser(recid).Contains("OK");
                        if (!bret)
                        {
                            string datd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, errmsg);
                            mmediator.ShowLog(datd, 0);
                            DownloadFaceLog.SetLog(datd);
                            Suspend = false;
                            return false;
                        }
                    }
                    // For a removal, deleting the existing record is all that is needed. With no
                    // record found there is nothing to delete, and it still returns true.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        return true;
                    }
                    lphoto = vEmp.PhotoBase64;
                    // Without a photo nothing is re-created, so a record deleted above stays
                    // deleted. The outcome is logged and reported as success.
                    if (lphoto == "")
                    {
                        string datd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip2);
                        mmediator.ShowLog(datd, 0);
                        DownloadFaceLog.SetLog(datd);
                        return true;
                    }

                    // Creation succeeds only when the reply contains RecNo=. The face image is
                    // then uploaded under the same uid and must reply OK.
                    bret = face.AddUser(uid, vEmp.EmployeeName, vEmp.CardNo, vEmp.pin, vEmp.EndDate).Contains("RecNo=");
                    if (!bret)
                    {
                        string dayt = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + errmsg);
                        mmediator.ShowLog(dayt, 0);
                        DownloadFaceLog.SetLog(dayt);
                        Suspend = false;
                        return false;
                    }

                    if (bret)
                    {
                        bret = face.AddUserFace(uid, lphoto).Contains("OK");
                    }

                    if (!bret)
                    {
                        Suspend = false;
                        return false;
                    }
                    System.Threading.Thread.Sleep(10);
                    // Example: the "50" default stays 50 ms, giving 60 ms with the 10 ms above.
                    // Values below 50, or text that does not convert, become 100 ms.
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
            // Renders a decimal card number as 8 hex digits, high byte first. For example,
            // "305419896" gives "12345678". Bits above the low 32 are dropped, empty input gives
            // an empty result, and non-integer text makes Convert.ToInt64 throw.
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
            if (!Data.Enable || DevCode == 0)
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
            try
            {
            }
            catch (Exception)
            {

            }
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
