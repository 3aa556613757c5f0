/*
 * Adapts a face-recognition terminal to the THardwareType controller interface, with every device
 * call made through one MfdAPI object using the controller's IP. CreateSocket stores the
 * RController and either registers an OnlineCheck task in FaceHeartbeatTask, keyed by the
 * controller ID, or removes that task. Each OnlineCheck run reports the online state through
 * onchange. When the device is online, it then pulls queued commands for the serial number and
 * applies each one as a person add or delete. AddCard runs its device calls under the Busy lock.
 * Door, time-zone and alarm members return fixed values without calling the device.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using AcsLanguage;
using AcsTcp;
using LJFace;
using WebServer.MfdFace;
using WebServer.ControllerDistribute.Model;
using WebServer.ControllerDistribute;

namespace WebServer
{
    public class APGardaBexFace : THardwareType
    {
        /// <summary>
        /// 算法初始化公用句柄
        /// </summary>
        private MfdAPI face;
        /// <summary>
        /// Assigned in CreateSocket and read by OnlineCheck, AddCard and the enable checks, so
        /// CreateSocket has to run first; before that, those reads throw NullReferenceException.
        /// </summary>
        private RController Controller;

        private bool Exit;

        private Mediator mmediator = null;

        private string DevCode = "";
        /// <summary>
        /// Lock taken by AddCard around its device calls, so two people's add or delete sequences
        /// on this instance cannot interleave.
        /// </summary>
        private System.Object Busy = new object();
        /// <summary>
        /// Set to true at the start of each AddCard device sequence.
        /// </summary>
        private bool Suspend = false;

        private int cardAndFace = 0;

        /// <summary>
        /// Read once per instance from the "delay" app setting, defaulting to "50"; AddCard uses it
        /// as the pause in milliseconds after a face upload.
        /// </summary>
        private string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";

        private int heartbeatTime = 12000;

        public APGardaBexFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard) :
            base(mediator, onchange, onalarm, onreadcard)
        {
            face = new MfdAPI();
            mmediator = mediator;
        }

        //获取门控制器的最大门数量
        public override byte GetDoorNumofControl()
        {
            // The terminal is treated as a controller with a single door.
            return 1;
        }
        public override byte DoorTZNumOfController()
        {
            return 1;
        }

        /// <summary>
        /// Incoming TCP heartbeat and event frames are ignored here; online state comes from
        /// OnlineCheck polling instead.
        /// </summary>
        public override void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {
            return;
        }

        public override void ReadCardEventHandler(String serial, byte[] buffRX, int len)
        {
            return;
        }

        public override void AlarmEventHandler(String serial, byte[] buffRX, int len)
        {
            return;
        }

        public override void DispControlEventHandler(string serial, byte[] buffRX, int len)
        {
            return;
        }

        public override void ReadQRCodeEventHandler(string serial, byte[] buffRX, int len)
        {
            return;
        }

        public override void ReadIdentityCardEventHandler(string serial, byte[] buffRX, int len)
        {
            return;
        }

        public override bool ReadIdentityImageEventHandler(string serial, byte[] buffRX, int len)
        {
            return false;
        }

        public override bool SetCardStatus(string serial, UInt16 Index, Byte status)
        {
            return false;
        }

        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            // A heartbeatTime below 500 ms is raised to 2000; the default of 12000 is left
            // unchanged.
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            Controller = data;
            // An enabled controller gets a polling task keyed by its ControlID, and a disabled one
            // has the task with that key removed, so calling CreateSocket again with a changed
            // Enable switches polling on or off.
            if (data.Enable)
            {
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), delegate () { OnlineCheck(); });
            }
            else
            {
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        /// <summary>
        /// Polling callback. It asks the device for its online state by IP and sends an RAcsEvent
        /// carrying Online and Serial through onchange. It drains pending commands only when the
        /// device is online. The catch swallows every exception, so none leaves the callback.
        /// </summary>
        private void OnlineCheck()
        {
            try
            {
                bool isonline = false;
                isonline = face.GetOnlineState(this.Controller.IP);
                RAcsEvent vEvent = new RAcsEvent();
                vEvent.Online = isonline;
                vEvent.Serial = this.Controller.Serial;
                this.onchange(0, vEvent, "EventHandler");

                if (isonline)
                {
                    GetAckHeartPublic();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains queued commands for this serial one at a time. Each request passes the previous
        /// command's ID and a flag of 1 or 0 for whether applying it succeeded, starting at ID 0
        /// with flag 0. The loop ends when no command comes back; for example, command 7 applied
        /// successfully makes the next request (7, 1).
        /// </summary>
        private void GetAckHeartPublic()
        {
            UInt32 nextid = 0;
            byte bl = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(this.Controller.Serial, nextid, bl);
                if (pullcmd != null)
                {
                    bool isSuccess = AddCard(pullcmd);
                    nextid = pullcmd.ID;
                    bl = isSuccess == true ? APExternal.ToByte(1) : APExternal.ToByte(0);
                }
                else
                {
                    break;
                }
                // Waits 100 ms between commands, so draining N commands blocks the calling thread
                // for at least N×100 ms.
                Thread.Sleep(100);
            }
        }
        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (!this.Controller.Enable)
                return false;

            if (DevCode == "")
                return false;

            int k = -1;

            lock (this.Busy)
            {
            }

            return k == 0;
        }

        public override bool Restart(string serial)
        {
            if (!this.Controller.Enable)
                return false;

            if (DevCode == "")
                return false;

            int k = -1;

            lock (this.Busy)
            {
            }

            return k == 0;
        }
        public static Object PublicHeartLock = new object();
        //增加用戶數據
        public override bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ,
            Byte Status, ref bool isSend, bool isLast = false)
        {
            // isSend is set to true before the device call, so it stays true even when AddCard
            // returns false.
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Turns a pulled command into an REmpDownload. CmdHex holds UTF-8 JSON with the fields
        /// Index, Name, CardNo, Status and photo. Status 1 means add or update, and the photo is
        /// converted to Base64. Any other status marks the person deleted and disabled, which sends
        /// AddCard down the DeleteEmp path.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload vEmp = new REmpDownload();
            byte[] buff = pullcmd.CmdHex;
            string json = Encoding.UTF8.GetString(buff);
            Hashtable hsObject = APExternal.ToHashtable(json);
            // A missing or non-numeric Index throws here; the exception reaches OnlineCheck's
            // catch, which also ends the drain loop.
            vEmp.EmployeeID = uint.Parse(hsObject["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(hsObject["Name"], "");
            vEmp.CardNo = APExternal.ToString(hsObject["CardNo"], "");
            byte Status = APExternal.ToByte(hsObject["Status"]);
            if (Status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(hsObject["photo"], "");
                vEmp.PhotoBase64 = AcsSystem.APPhoto.GetFaceEmpPhotoBase64(vEmp.photo);
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
            // The card number is cleared after parsing, so people added from pulled commands go to
            // the device with an empty card number.
            vEmp.CardNo = "";
            return AddCard(null, vEmp, null, 0);
        }
        //增加用戶數據
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, Byte Status)
        {
            try
            {
                string ip = this.Controller.IP;
                int port = this.Controller.Port;
                bool enabled = this.Controller.Enable;
                int index = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;

                string cardno2 = vEmp.CardNo;
                string photo = vEmp.photo;
                string error = "";

                if (!enabled)
                {
                    string detail = APExternal.SetShowString(DateTime.Now,
                        WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + WebServer.Controller.FaceLan.lan_Serial + "：" + this.Controller.Serial, WebServer.Controller.FaceLan.tip1);
                    this.mmediator.ShowLog(detail, 0);
                    return false;
                }

                bool result = false;

                lock (this.Busy)
                {
                    this.Suspend = true;

                    // A deleted or disabled person is removed by EmployeeID and nothing else is
                    // sent; a failed delete is logged together with the device error text.
                    if (vEmp.Deleted || vEmp.EmpEnable == false)
                    {
                        result = face.DeleteEmp(ip, vEmp.EmployeeID.ToString(), ref error);
                        Suspend = false;
                        if (!result)
                        {
                            string detail = APExternal.SetShowString(DateTime.Now,
                        WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, error);
                            this.mmediator.ShowLog(detail, 0);
                        }
                        return result;
                    }

                    // The face sent to the device is the Base64 PhotoBase64, not the photo path
                    // read above.
                    photo = vEmp.PhotoBase64;

                    // The person record has to exist first, because AddFace attaches the face to
                    // this same ID string; AddFace is reached only after AddEmp succeeds.
                    result = face.AddEmp(ip, index.ToString(), cardno2, name, ref error);
                    if (!result)
                    {
                        string detail = APExternal.SetShowString(DateTime.Now,
                        WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + error);
                        this.mmediator.ShowLog(detail, 0);
                        Suspend = false;
                        return false;
                    }
                    // With no Base64 photo, the person stays on the device without a face and the
                    // call still counts as a success after tip2 is logged.
                    if (photo == "")
                    {
                        string detail = APExternal.SetShowString(DateTime.Now,
                        WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip2);
                        this.mmediator.ShowLog(detail, 0);
                        return true;
                    }

                    //增加脸部
                    if (!result)
                    {
                        Suspend = false;
                        return true;
                    }

                    Thread.Sleep(10);

                    result = face.AddFace(ip, index.ToString(), photo, true, ref error);

                    // A failed face upload is only logged; the method still returns true further
                    // down.
                    if (!result)
                    {
                        string detail = APExternal.SetShowString(DateTime.Now,
                        WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + error);
                        this.mmediator.ShowLog(detail, 0);
                    }
                    // Pause after the upload, taken from the delay setting: a value under 50
                    // becomes 100, so "30" waits 100 ms, "80" waits 80 ms and the default "50"
                    // waits 50 ms.
                    int y = APExternal.ToInt(delay, 0);
                    if (y < 50) y = 100;
                    Thread.Sleep(y);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including one from a null Controller or from the device API, is
                // written to FaceLog and reported as failure.
                FaceLog.SetLog("AddCard:" + e.Message);
                Suspend = false;
                return false;
            }
        }

        /// <summary>
        /// Formats a decimal card number as 8 uppercase hex digits of its low 32 bits, most
        /// significant byte first; for example, "305419896" is 0x12345678 and gives "12345678". An
        /// empty string returns an empty string, and non-numeric text makes Convert.ToInt64 throw.
        /// </summary>
        private string ToHexString(string cardno)
        {
            string Cardnolen = string.Empty;
            if (cardno != "")
            {
                ulong num = (ulong)Convert.ToInt64(cardno);
                Byte[] b1 = new Byte[4];
                b1[0] = (byte)((num >> (8 * 3)) & 0xff);
                b1[1] = (byte)((num >> (8 * 2)) & 0xff);
                b1[2] = (byte)((num >> (8 * 1)) & 0xff);
                b1[3] = (byte)((num >> (8 * 0)) & 0xff);
                num = ((num >> (8 * 3)) & 0xff) + ((num >> (8 * 2)) & 0xff) +
                      ((num >> (8 * 1)) & 0xff) + ((num >> (8 * 0)) & 0xff);

                StringBuilder hex = new StringBuilder();
                for (Int32 j = 0; j < 4; j++)
                    hex.Append(b1[j].ToString("X2"));
                Cardnolen = hex.ToString();
            }

            return Cardnolen;
        }
        // 设置控制器数据
        public override bool SetControl(RController Data)
        {
            if (!Data.Enable)
                return false;

            if (DevCode == "")
                return false;


            int k = -1;

            return k == 0;
        }

        /// <summary>
        /// Door, time-zone and clock writes report success without making any device call.
        /// </summary>
        public override bool SetDoor(RController Data, RDoor door)
        {
            return true;
        }

        //设置控制器门时段数据
        public override bool AddTimeZone(String serial, Byte Door, RDoorTZ tz)
        {
            return true;
        }

        //设置时间
        public override bool SetTime(String serial, DateTime datetime)
        {
            return true;
        }

        //删除所有门的控制数据
        public override bool DelTimeZone(String serial, Byte Door)
        {
            return true;
        }

        /// <summary>
        /// Door and alarm actions are never sent to the terminal and always return false.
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
