/*
 * Adapts a face device reached through a YfAPI client to the THardwareType driver contract.
 * CreateSocket must run first: it builds the client, the per-device log and the controller
 * reference, and registers OnlineCheck with FaceHeartbeatTask under the ControlID when the
 * controller is enabled. Each OnlineCheck round reports the online state through onchange. When
 * the device answers, the round drains queued pull commands through GetAckHeartPublic, which
 * parses each command's JSON into an REmpDownload for AddCard. AddCard deletes, or adds or
 * updates, the person and then the face photo under the Busy lock. Door, time-zone and alarm
 * overrides return fixed values, and only Opendoor calls the device.
 */
using AcsSystem;
using AcsTcp;
using LJFace;
using System;
using System.Text;
using System.Linq;
using System.Threading;
using J = Newtonsoft.Json.JsonConvert;
using WebServer.Controller;
using WebServer.YfFace;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    public class APYfFace : THardwareType
    {
		public static object PublicHeartLock = new object();

		/// <summary>
		/// Device client created in CreateSocket; the members that talk to the device dereference
		/// it, so CreateSocket must have run before them.
		/// </summary>
		private YfAPI face;
        private RController Controller = null;
        private bool Exit = false;
        private Mediator mmediator = null;
        private string DevCode = "";
        /// <summary>
        /// Held by AddCard for a whole person download, so one person's delete, add and face calls
        /// are not interleaved with another's on this instance.
        /// </summary>
        private object Busy = new object();
        private bool Suspend = false;
        private int cardAndFace = 0;
        /// <summary>
        /// Pause in milliseconds read from the "delay" app setting (default "50"), applied after
        /// each person download in AddCard, where a value below 50 is replaced by 100.
        /// </summary>
        private string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        private int heartbeatTime = 12000;
        /// <summary>
        /// Per-device log created in CreateSocket from the controller serial; used for download
        /// progress and errors.
        /// </summary>
        private ACSFaceLog Log=null;

        /// <summary>
        /// Keeps the mediator for ShowLog output; the device client and controller are bound only
        /// later in CreateSocket.
        /// </summary>
        public APYfFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
			mmediator = mediator;
		}
        /// <summary>
        /// Reports a single door time-zone set for this device type.
        /// </summary>
        public override byte DoorTZNumOfController()
        {
            return 1;
        }

        /// <summary>
        /// Reports the device as controlling one door.
        /// </summary>
        public override byte GetDoorNumofControl()
        {
            return 1;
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
        /// <summary>
        /// Builds the YfAPI client from DeviceKey, loads its log by IP and stores the controller.
        /// If the client's pass is empty, the controller Port as text becomes the pass; for example
        /// Port 8090 gives pass "8090". Polling is keyed by ControlID, so calling again with Enable
        /// false removes the task registered by an earlier enabled call.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            face = new YfAPI(data.DeviceKey);
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            Log = new ACSFaceLog(data.Serial);
            face.LoadLog(data.IP);
            this.Controller = data;
            if (string.IsNullOrEmpty(face.pass))
            {
                face.pass = this.Controller.Port.ToString();
            }

            if (data.Enable)
            {
                FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }
        /// <summary>
        /// Polling callback run by FaceHeartbeatTask. It queries the online state by controller IP
        /// and raises onchange with Online and Serial. Only when the device is online does it pull
        /// pending commands. Any exception, including one from the pull loop, is swallowed, so a
        /// failed round reports nothing further.
        /// </summary>
        private void OnlineCheck()
        {
            try
            {
                bool isOnline = false;
                isOnline = face.GetOnlineState(this.Controller.IP);
                RAcsEvent e = new RAcsEvent();
                e.Online = isOnline;
                e.Serial = Controller.Serial;
                onchange(0, e, "EventHandler");
                if (isOnline)
                {
                    GetAckHeartPublic();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 通用新方法轮询
        /// </summary>
        private void GetAckHeartPublic()
        {
            // Pulls commands one at a time. Each request carries the ID of the last command
            // handled and 1 or 0 for its success, and the first request sends 0 and 0. Example:
            // command 7 succeeds, so the next request sends (serial, 7, 1). If command 8 then
            // fails, the loop returns at once without sending that result, and the next
            // OnlineCheck round starts again from (serial, 0, 0). The loop also ends when no
            // command is returned.
            uint id = 0;
            byte IsSucceed = 0;
            while (true)
            {
                var c = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, id, IsSucceed);
                if (c != null)
                {
                    bool IsSu = AddCard(c);
                    id = c.ID;
                    IsSucceed = IsSu ? APExternal.ToByte(1) : APExternal.ToByte(0);
                    if (!IsSu)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                // 100 ms gap between successive pulled commands.
                Thread.Sleep(100);
            }
        }
        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (this.Controller.Enable == false || DevCode == "")
            {
                return false;
            }
            int i = -1;
            lock (Busy)
            {

            }
            if (i != 0) return false;
            return true;
        }

        public override bool Restart(string serial)
        {
            if (this.Controller.Enable == false || DevCode == "")
            {
                return false;
            }
            int i = -1;
            lock (Busy)
            {

            }
            if (i != 0) return false;
            return true;
        }

        #region 人员数据下载
        /// <summary>
        /// Batch entry point. It always sets isSend and handles the record as a single AddCard; the
        /// index and last-record flags are not consulted.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }
        /// <summary>
        /// Turns a pulled command into a download. CmdHex holds UTF-8 JSON whose Index, Name,
        /// CardNo, Pin, Phone, Status and photo keys fill an REmpDownload. Status 1 means add or
        /// update with a photo; any other status marks the person deleted and disabled. Any
        /// exception, for example a missing or non-numeric Index in uint.Parse, is logged and
        /// returned as true, so the pull loop acknowledges it and moves on.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            try
            {
                REmpDownload model = new REmpDownload();
                byte[] bys = pullcmd.CmdHex;
                string strJson = Encoding.UTF8.GetString(bys);
                var hashtable = APExternal.ToHashtable(strJson);
                model.EmployeeID = uint.Parse(hashtable["Index"].ToString());
                model.EmployeeName = APExternal.ToString(hashtable["Name"], "");
                model.CardNo = APExternal.ToString(hashtable["CardNo"], "");
                model.pin = APExternal.ToString(hashtable["Pin"], "");
                model.phone = APExternal.ToString(hashtable["Phone"], "");
                byte status = APExternal.ToByte(hashtable["Status"]);
                if (status == 1)
                {
                    model.Deleted = false;
                    model.EmpEnable = true;
                    model.photo = APExternal.ToString(hashtable["photo"], "");
                    // An empty photo value leaves PhotoBase64 empty, which AddCard treats as "no
                    // photo" and skips the face step.
                    model.PhotoBase64 = string.IsNullOrEmpty(model.photo) ? "" : APPhoto.GetEmployeePhotoBase64(model.photo);
                }
                else
                {
                    model.Deleted = true;
                    model.EmpEnable = false;
                    model.photo = "";
                }
                // TZ is passed as null, so the time-zone check in AddCard keeps the person enabled
                // and only Status decides between add and delete.
                return AddCard(null, model, null, 0);
            }
            catch (Exception ex)
            {
                Log.SetLog("YF拉指令下载-"+ex.ToString());
                return true;
            }
        }
        /// <summary>
        /// Pushes one person to the device at Controller.IP. It returns false when the controller
        /// is disabled, when a delete fails, or on an exception. Add, update and face failures on
        /// the device are logged to the mediator and the log, yet return true, so callers carry on
        /// with the next person.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {

                Log.SetLog("YF下载-名称:" + vEmp.EmployeeName + ",开始");
                string dwip = this.Controller.IP;
                int port = this.Controller.Port;
                bool isCon = this.Controller.Enable;
                int customerId = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string cardId = vEmp.CardNo;
                string checkCode = vEmp.CardNo;
                string photoBase64 = vEmp.photo;
                string msg = "";
                string code = "";
                bool isValTz = true;
                // A non-null TZ enables the person only if some byte equals 1. For example,
                // {0,0,1} keeps them enabled, while {0,0,0} or an empty array disables them and
                // turns this call into a delete.
                if (TZ != null)
                {
                    isValTz = false;
                    for (int i = 0; i < TZ.Length; i++)
                    {
                        if (TZ[i] == 1)
                        {
                            isValTz = true;
                            break;
                        }
                    }
                }
                if (!isValTz)
                {
                    vEmp.EmpEnable = false;
                }
                // A disabled controller is not contacted; the attempt is logged with card number,
                // name and serial, and false is returned.
                if (!isCon)
                {
                    string msgd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + FaceLan.lan_Serial + "：" + Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(msgd, 0);
                    Log.SetLog(msgd);
                    return false;
                }
                bool result = false;
                lock (Busy)
                {
                    Suspend = true;
                  
                    // Deleted or disabled people, including those disabled by the TZ check, are
                    // removed by EmployeeID, and the device result is returned directly.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        result = face.DeleteEmp(dwip, vEmp.EmployeeID.ToString(), ref msg);
                        Suspend = false;
                        if (!result)
                        {
                            string msgd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, msg);
                            mmediator.ShowLog(msgd, 0);
                            Log.SetLog(msgd);
                        }
                        return result;
                    }

                    // Only the Base64 form prepared by the caller is sent as the face; the raw
                    // photo value read above is replaced here.
                    photoBase64 = vEmp.PhotoBase64;
                    result = face.AddEmp(dwip, customerId.ToString(), cardId, name, ref msg, ref code, vEmp.phone, vEmp.pin);
                    if (!result)
                    {
                        // An "already exists" reply is recognised either by the 已存在 text in msg or
                        // by code LAN_EXP-3005, and the same data is then sent with UpdateEmp
                        // instead.
                        if (msg.Contains("已存在") || code == "LAN_EXP-3005")
                        {
                            result = face.UpdateEmp(dwip, customerId.ToString(), cardId, name, ref msg, vEmp.phone, vEmp.pin);
                            if (!result)
                            {
                                string msgd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + msg + ",code=" + code);
                                mmediator.ShowLog(msgd, 0);
                                Log.SetLog(msgd);
                                Suspend = false;
                                return true;
                            }
                        }
                        else
                        {
                            string msgd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + msg + ",code=" + code);
                            Log.SetLog(msgd);
                            mmediator.ShowLog(msgd, 0);
                            Suspend = false;
                            return true;
                        }
                    }
                    // Without a photo, the person record stays on the device and the call reports
                    // success without a face step.
                    if (photoBase64 == "")
                    {
                        string msgd = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip2);
                        Log.SetLog(msgd);
                        mmediator.ShowLog(msgd, 0);
                        return true;
                    }

                    if (!result)
                    {
                        Suspend = false;
                        return true;
                    }

                    // Short pause between the person write and the face write.
                    System.Threading.Thread.Sleep(10);
                    var msgs = "";
                    // The face is attached to the same customerId used for the person record. The
                    // 已存在 text or code LAN_EXP-4012 switches to UpdateFace, and either failure is
                    // only logged.
                    result = face.AddFace(dwip, customerId.ToString(), photoBase64, true, ref msgs, ref code);
                    if (!result)
                    {
                        if (msgs.Contains("已存在") || code == "LAN_EXP-4012")
                        {
                            result = face.UpdateFace(dwip, customerId.ToString(), photoBase64, true, ref msgs, ref code);
                            if (!result)
                            {
                                // The "4" prefix marks a failed face update in the log, and the
                                // "5" prefix below marks a failed face add.
                                string msgd = APExternal.SetShowString(DateTime.Now, "4" + FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + msgs + ",code=" + code);
                                Log.SetLog(msgd);
                                mmediator.ShowLog(msgd, 0);
                            }
                        }
                        else
                        {
                            string msgd = APExternal.SetShowString(DateTime.Now, "5" + FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + msgs + ",code=" + code);
                            Log.SetLog(msgd);
                            mmediator.ShowLog(msgd, 0);
                        }
                    }
                    Log.SetLog("YF下载-名称:" + vEmp.EmployeeName + ",下载完成");
                    SetFaceAbnormal((int)vEmp.EmployeeID, result);
                    // Post-download pause: "50" gives 50 ms, while "20" is below 50 and becomes
                    // 100 ms.
                    int sleepTime = APExternal.ToInt(delay, 0);
                    if (sleepTime < 50) sleepTime = 100;
                    Thread.Sleep(sleepTime);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared FaceLog rather than the per-device Log, and return
                // false, which stops the pull loop.
                FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }
        }
        private void SetFaceAbnormal(int EmployeeID, bool Result)
        {
			
		}
        #endregion 

        /// <summary>
        /// 将cardNO转为HexString
        /// </summary>
        /// <param name="cardno"></param>
        /// <returns></returns>
        private string ToHexString(string cardno)
        {
            // Parses cardno as a 64-bit number and writes its low four bytes big-endian as eight
            // uppercase hex digits. For example, "305419896" (0x12345678) gives "12345678", and
            // any higher bytes are dropped. Empty input returns an empty string, while non-numeric
            // input throws from Convert.ToInt64.
            string ret = string.Empty;
            if (cardno != "")
            {
                UInt64 value = (UInt64)Convert.ToInt64(cardno);
                byte[] bytes = new byte[4];
                bytes[0] = (byte)((value >> 24) & 0xff);
                bytes[1] = (byte)((value >> 16) & 0xff);
                bytes[2] = (byte)((value >> 8) & 0xff);
                bytes[3] = (byte)(value & 0xff);
                value = ((value >> 24) & 0xff) + ((value >> 16) & 0xff) + ((value >> 8) & 0xff) + ((value) & 0xff);

                StringBuilder buffer = new StringBuilder();
                for (int i = 0; i < 4; ++i)
                    buffer.Append(bytes[i].ToString("X2"));
                ret = buffer.ToString();
            }
            return ret;
        }
        public override bool SetControl(RController Data)
        {
            if (Data.Enable == false || DevCode == "")
            {
                return false;
            }
            int i = -1;
            if (i != 0) return false;
            return true;
        }
        /// <summary>
        /// Door, time-zone and clock settings are acknowledged as successful without contacting the
        /// device.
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
        #region 远程开门
        /// <summary>
        /// Multi-door, long-open, close and lock commands return false; Opendoor is the only door
        /// command that reaches the device.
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
        /// Opens the door through face.OpenDoor at Data.IP, the argument's IP rather than the bound
        /// Controller's. It logs success or the device message with that IP and returns the device
        /// result. An exception yields false with no log entry.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {
                var msg = "";
                var result = face.OpenDoor(Data.IP, ref msg);
                if (result)
                {
                    msg = "开门成功";
                }
                else
                {
                    msg = "开门失败：" + msg;
                }
                string msgd = APExternal.SetShowString(DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪：" + msg);
                mmediator.ShowLog(msgd, 0);
                return result;
            }
            catch(Exception)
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
        /// <summary>
        /// Fire and alarm linkage are reported as unsupported.
        /// </summary>
        public override bool SetFire(RController Data, bool AClose, bool ALong)
        {
            return false;
        }
        public override bool SetAlarm(RController Data, bool AClose, bool ALong)
        {
            return false;
        }
        #endregion
    }
}
