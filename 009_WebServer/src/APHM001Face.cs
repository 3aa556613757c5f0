/*
 * Adapts a face-recognition terminal, reached through an HM001API client, to the controller
 * hardware interface, where only online checking and employee face download or removal do real
 * work. CreateSocket builds the client and registers OnlineCheck with FaceHeartbeatTask. That loop
 * polls the device's online state, reports it through onchange and, while the device is online,
 * drains pending publish commands via GetAckHeartPublic. Each command becomes an REmpDownload that
 * AddCard turns into a device add or delete. The Busy lock keeps state queries and downloads from
 * overlapping, and the Suspend flag mutes status reports while a download runs.
 */
using AcsSystem;
using LJFace;
using Newtonsoft.Json;
using NPOI.Util;
using AcsTcp;
using TALSATOR;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Threading;
using WebServer.ControllerDistribute.Model;
using WebServer.DAL;
using WebServer.Model;
using WebServer.Controller;
using WebServer.HM001;
using System.Configuration;

namespace WebServer
{
    /// <summary>
    /// One instance serves one terminal. Face, Controller and Log are only set in CreateSocket, so
    /// the other members assume it has run first.
    /// </summary>
    public class APHM001Face : THardwareType
    {
        private HM001API face;
        private RController Controller;

        /// <summary>
        /// Set by Disconnect and read by both OnlineCheck loops, which stop at their next check.
        /// </summary>
        private bool Exit;
        ACSFaceLog Log;
        private Mediator mmediator = null;

        private int DevCode = 0;

        /// <summary>
        /// Held around every device call (GetOnlineState, DeleteEmp, AddEmp), so a heartbeat query
        /// waits for a download to finish and the reverse.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// True while AddCard is talking to the device; OnlineCheck then skips its status event.
        /// </summary>
        private bool Suspend = false;
        private int cardAndFace = 0;

        public APHM001Face(Mediator mediator, OnStatusChange onchange,
            OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            mmediator = mediator;
        }

        /// <summary>
        /// Milliseconds to wait after each face upload; AddCard raises any value below 50 to 100.
        /// </summary>
        private string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        /// <summary>
        /// Pause between OnlineCheck iterations, in milliseconds.
        /// </summary>
        private int heartbeatTime = 12000;

        /// <summary>
        /// The terminal is modelled as a single door with a single time-zone slot.
        /// </summary>
        public override byte DoorTZNumOfController()
        {
            return 1;
        }

        public override byte GetDoorNumofControl()
        {
            return 1;
        }

        /// <summary>
        /// The terminal pushes no heartbeat, card, alarm, QR or ID frames through these handlers;
        /// state is polled by OnlineCheck instead.
        /// </summary>
        public override void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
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
        public override bool SetCardStatus(string serial, ushort Index, byte status)
        {
            return false;
        }

        /// <summary>
        /// Replaces any earlier client and log for this device and keys the heartbeat task by
        /// ControlID. Disabling the controller removes that task, and OnlineCheck also returns by
        /// itself once Controller.Enable is false.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 5000;
            }
            face = new HM001API(data.Serial, data.IP, data.DeviceKey);

            this.Log = new ACSFaceLog(data.Serial);
            this.Controller = data;
            if (data.Enable)
            {
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        public static object PublicHeartLock = new object();

        /// <summary>
        /// The outer loop restarts polling after any exception, following a 10 s pause, with n
        /// reset to 10, so the device is queried again at once.
        /// </summary>
        private void OnlineCheck()
        {
            while (!Exit)
            {
            try
            {
                // Starting n at 10 makes the first pass query the device immediately.
                int n = 10;
                bool onlinecheck = false;
                while (!Exit)
                {
                    if (!this.Controller.Enable)
                    {
                        return;
                    }
                    // While online, n counts 0 to 6 between queries. A query resets n to 0, the
                    // next six passes raise it to 6, and the seventh pass queries again. That is
                    // one query every 7 passes, about 84 s at 12000 ms per pass.
                    if (n > 5)
                    {
                        lock (Busy)
                        {
                            n = 0;
                            onlinecheck = face.GetOnlineState();
                        }
                    }
                    else
                    {
                        n++;
                        // When the last query said offline, n jumps back to 10, so the device is
                        // re-queried on every pass until it answers.
                        if (!onlinecheck)
                        {
                            n = 10;//盲区检测
                        }
                    }
                    // The last known state is reported on every pass, not only when a query was
                    // made.
                    if (!Suspend)//下载过程不检测状态
                    {
                        RAcsEvent revent = new RAcsEvent();
                        revent.Online = onlinecheck;
                        revent.Serial = this.Controller.Serial;
                        this.onchange(0, revent, "EventHandler");
                    }
                    // Pending commands are only pulled while the device is reachable, so they stay
                    // queued during an outage.
                    if (onlinecheck)
                    {
                        GetAckHeartPublic();
                    }
                    System.Threading.Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception ex)
            {
                System.Threading.Thread.Sleep(10000);
            }
            }
        }

        /// <summary>
        /// Drains the publish queue for this serial. Each call reports the ID and result of the
        /// command just applied, and the loop ends when no command is returned.
        /// </summary>
        private void GetAckHeartPublic()
        {

            /// <summary>
            /// 更新控制器id 向发布表推送最后记录id
            /// </summary>
            uint LastPullRecordID = 0;
            /// <summary>
            /// 0下载成功 1下载失败
            /// </summary>
            Byte Status = 0;
            while (true)
            {
                // The first call sends ID 0 and status 0 because nothing has been applied yet.
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(this.Controller.Serial, LastPullRecordID, Status);
                if (pullcmd != null)
                {
                    bool flag = AddCard(pullcmd);
                    LastPullRecordID = pullcmd.ID;
                    // A successful AddCard is reported as 1 and a failed one as 0 on the next
                    // pull.
                    Status = flag ? APExternal.ToByte(1) : APExternal.ToByte(0);
                    // After a failure the next pull happens at once, without the 100 ms pause.
                    if (!flag)
                    {
                        continue;
                    }
                }
                else
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only the flag is set; a running OnlineCheck exits after its current sleep.
        /// </summary>
        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        /// <summary>
        /// Clears every employee from the terminal and returns the device's result.
        /// </summary>
        public override bool Reset(string serial)
        {
            string kq = "";
            return face.DeleteEmpAll(ref kq);
        }

        public override bool Restart(string serial)
        {
            return false;
        }

        /// <summary>
        /// The index, time zones and last-record flags are not sent separately; isSend is always
        /// true and the result comes from AddCard.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Turns one publish command into an REmpDownload and applies it. Status 1 means add or
        /// update, and any other value means delete.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {

            REmpDownload vemp = new REmpDownload();
            byte[] buff = pullcmd.CmdHex;
            // CmdHex holds UTF-8 JSON with Index, Name, CardNo, Status and photo keys.
            string json = System.Text.Encoding.UTF8.GetString(buff);
            Hashtable ht = APExternal.ToHashtable(json);
            // A missing or non-numeric Index throws here. The exception reaches OnlineCheck's
            // catch, which pauses 10 s and starts polling again.
            vemp.EmployeeID = uint.Parse(ht["Index"].ToString());
            vemp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vemp.CardNo = APExternal.ToString(ht["CardNo"], "");
            byte status = APExternal.ToByte(ht["Status"]);
            // The card number in the JSON is dropped. For an add it is taken from the in-memory
            // employee table instead, and it stays empty if the employee is not found there.
            vemp.CardNo = "";
            if (status == 1)
            {
                vemp.Deleted = false;
                vemp.EmpEnable = true;
                vemp.photo = APExternal.ToString(ht["photo"], "");
                // The photo field is a reference that APPhoto resolves to Base64; AddCard uploads
                // only PhotoBase64, not photo.
                vemp.PhotoBase64 = APPhoto.GetEmployeePhotoBase64(vemp.photo);
                Hashtable htEmp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(vemp.EmployeeID.ToString());
                if (htEmp != null && htEmp.Count > 0)
                {
                    vemp.CardNo = APExternal.ToString(htEmp["CardNo"], "");
                }
            }
            else
            {
                vemp.Deleted = true;
                vemp.EmpEnable = false;
                vemp.photo = "";
            }
            // TZ is null, so the time-zone check in AddCard keeps the employee enabled.
            return AddCard(null, vemp, null, 0);
        }
        /// <summary>
        /// Sends one employee to the terminal: delete when Deleted or disabled, otherwise upload
        /// name, card and face photo. Returns false on a disabled controller, a device error or an
        /// exception.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string ip = this.Controller.IP;
                int port = this.Controller.Port;
                bool enabled = this.Controller.Enable;
                int EmployeeID = (int)vEmp.EmployeeID;
                string EmployeeName = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;
                string strPhotoBase64 = vEmp.photo;

                string reson = "";

                bool bSupportWs = true;

                // The employee counts as allowed if any time-zone byte equals 1. For example, TZ
                // {0,0,1} keeps them, while {0,0} or an empty array disables them, which turns the
                // call into a delete.
                if (TZ != null)
                {
                    bSupportWs = false;
                    foreach (byte t in TZ)
                    {
                        if (t == 1)
                        {
                            bSupportWs = true;
                            break;
                        }
                    }
                }
                if (!bSupportWs)
                {
                    vEmp.EmpEnable = false;
                }

                // A disabled controller gets nothing sent; only a log line is written.
                if (!enabled)
                {
                    string strShowlog1 = APExternal.SetShowString(DateTime.Now,
                    WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                    + " ：" + vEmp.EmployeeName + "，"
                    + WebServer.Controller.FaceLan.lan_Serial + "：" + this.Controller.Serial, WebServer.Controller.FaceLan.tip1);
                    mmediator.ShowLog(strShowlog1, 0);
                    this.Log.SetLog(strShowlog1);
                    return false;
                }

                bool bret = false;

                lock (Busy)
                {
                    Suspend = true;
                    // A delete goes ahead whether or not a photo exists, and its result is
                    // returned as is.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        bret = face.DeleteEmp(EmployeeID.ToString(), ref reson);
                        Suspend = false;
                        if (!bret)
                        {

                            string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                + "：" + vEmp.EmployeeName, "Failed to delete face :" + reson);
                            mmediator.ShowLog(strShowlog1, 0);
                            this.Log.SetLog(strShowlog1);
                        }
                        else
                        {
                            string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                + "：" + vEmp.EmployeeName, "Successfully deleted face");
                            mmediator.ShowLog(strShowlog1, 0);
                            this.Log.SetLog(strShowlog1);
                        }
                        return bret;
                    }
                    // The photo used for upload is the Base64 in PhotoBase64, replacing the
                    // earlier copy of vEmp.photo.
                    strPhotoBase64 = vEmp.PhotoBase64;

                    // An employee with no photo is logged and reported as success, so the pull
                    // loop moves on instead of retrying them.
                    if (strPhotoBase64 == "")
                    {

                        string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip2);
                        mmediator.ShowLog(strShowlog1, 0);
                        this.Log.SetLog(strShowlog1);
                        Suspend = false;
                        return true;
                    }

                    // EmployeeID becomes the device-side person ID, so later deletes use the same
                    // string.
                    bret = face.AddEmp(EmployeeID.ToString(), cardno, EmployeeName, strPhotoBase64, vEmp.IsAdmin, ref reson);
                    if (!bret)
                    {
                        string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + reson);
                        mmediator.ShowLog(strShowlog1, 0);
                        this.Log.SetLog(strShowlog1);
                        Suspend = false;
                        return false;
                    }
                    if (!bret)
                    {
                        Suspend = false;
                        return true;
                    }
                    // Both pauses run while Busy is held, which spaces out uploads and also delays
                    // the next online query.
                    System.Threading.Thread.Sleep(10);//每个人脸之间延时
                    // With the default "50" the wait is 50 ms; a setting of "30" falls under 50
                    // and becomes 100 ms.
                    int t = APExternal.ToInt(delay, 0);
                    if (t < 50)
                        t = 100;
                    System.Threading.Thread.Sleep(t);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Suspend is cleared here too, so a failing upload does not keep status reports
                // muted.
                FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }

        }

        /// <summary>
        /// Formats a decimal card number as 8 upper-case hex digits of its low 32 bits, most
        /// significant byte first. For example, "305419896" gives "12345678". An empty input gives
        /// an empty string, and a non-numeric one throws.
        /// </summary>
        private string ToHexString(string cardno)
        {
            string str = string.Empty;
            if (cardno != "")
            {
                // Bits above the low 32 are dropped by the four byte extractions that follow.
                ulong ssss = (ulong)Convert.ToInt64(cardno);
                byte[] temp = new byte[4];
                temp[0] = (byte)(ssss >> 24 & 0xff);
                temp[1] = (byte)(ssss >> 16 & 0xff);
                temp[2] = (byte)(ssss >> 8 & 0xff);
                temp[3] = (byte)(ssss & 0xff);
                ssss = (ssss >> 24 & 0xff) + (ssss >> 16 & 0xff) + (ssss >> 8 & 0xff) + (ssss & 0xff);
                StringBuilder bcc = new StringBuilder();
                for (int i = 0; i < 4; i++)
                    bcc.Append(temp[i].ToString("X2"));
                str = bcc.ToString();
            }
            return str;
        }

        /// <summary>
        /// 远程配置
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public override bool SetControl(RController Data)
        {
            return false;
        }
        /// <summary>
        /// Door, time-zone and clock settings report success without contacting the terminal.
        /// </summary>
        public override bool SetDoor(RController Data, RDoor door)
        {
            return true;
        }

        public override bool AddTimeZone(string serial, byte Door, RDoorTZ tz)
        {
            return true;
        }

        public override bool SetTime(string serial, DateTime datetime)
        {
            return true;
        }

        public override bool DelTimeZone(string serial, byte Door)
        {
            return true;
        }

        /// <summary>
        /// Door open, close, lock, fire and alarm controls report failure without contacting the
        /// terminal.
        /// </summary>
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

        /// <summary>
        /// Logs an open-door failure with the device IP and the reason text, then returns false.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {
                string reson = "无此功能";

                bool bret = false;

                if (bret)
                {
                    reson = "开门成功";
                }
                else
                {
                    reson = "开门失败：" + reson;
                }

                string strShowlog1 = APExternal.SetShowString(DateTime.Now, "设备IP：" + Data.IP,
                " 人脸识别仪：" + reson);

                mmediator.ShowLog(strShowlog1, 0);
                return bret;
            }
            catch (Exception ex)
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
