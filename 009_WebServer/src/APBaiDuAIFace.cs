/*
 * Syncs employees from the controller framework into a face library through BaiDuFaceHandle.
 * CreateSocket stores the controller record, then adds or removes an OnlineCheck task in
 * FaceHeartbeatTask depending on whether the controller is enabled. Each OnlineCheck run reports
 * the controller online through onchange and then drains pending commands from
 * ControllerPullCmdTask. Each command is decoded into an REmpDownload and handed to AddCard.
 * AddCard deletes the user or uploads the photo while holding the Busy lock. Door, time-zone and
 * alarm overrides return fixed results without contacting any device.
 */
using AcsTcp;
using AcsSystem;
using WebServer.FaceHandle.HttpCard;
using WebServer.FaceHandle.HttpCard.BaiDuFace;
using WebServer.Controller;
using WebServer.ControllerDistribute.Model;
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Threading;

namespace WebServer
{
    /// <summary>
    /// One instance serves one controller. Controller and Log stay null until CreateSocket runs, so
    /// Reset, Restart, SetControl and AddCard all need CreateSocket called first.
    /// </summary>
    public class APBaiDuAIFace : THardwareType
    {
        private Mediator mmediator = null;
        private RController Controller;

        /// <summary>
        /// Starts empty. Reset, Restart and SetControl return false straight away while it is
        /// empty.
        /// </summary>
        private string DevCode = "";
        private bool Exit;
        /// <summary>
        /// Serializes AddCard's changes to the face library, so a command drained by the heartbeat
        /// and an upload arriving through AddCards run one after the other. Reset and Restart take
        /// the same lock.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// Set to true while AddCard holds Busy and set back to false on its exit paths.
        /// </summary>
        private bool Suspend = false;
        private ACSFaceLog Log;
        private int cardAndFace = 0;
        /// <summary>
        /// Milliseconds to pause after each upload. It is kept as text from the appSettings key
        /// delay, or "50" when the key is absent; AddCard converts it and raises values under 50 to
        /// 100.
        /// </summary>
        private string delay = ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        /// <summary>
        /// CreateSocket raises any value below 500 to 2000 before it touches the heartbeat
        /// registration.
        /// </summary>
        private int heartbeatTime = 12000;
        /// <summary>
        /// Static, so all instances of this class share the one object.
        /// </summary>
        public static object PublicHeartLock = new object();
        /// <summary>
        /// Keeps the mediator for the ShowLog calls that report upload results.
        /// </summary>
        public APBaiDuAIFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard) : base(mediator, onchange, onalarm, onreadcard)
        {
            mmediator = mediator;
        }
        /// <summary>
        /// Both counts are fixed at 1 for this device type.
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
        /// Incoming TCP frames are ignored here; the online state is produced by OnlineCheck
        /// instead.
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
        /*
        * 身份证读取处理
        */
        public override void ReadIdentityCardEventHandler(string serial, byte[] buffRX, int len)
        {


        }
        /// <summary>
        /// Returns false without reading the buffer.
        /// </summary>
        public override bool ReadIdentityImageEventHandler(string serial, byte[] buffRX, int len)
        {
            return false;
        }
        public override bool SetCardStatus(string serial, ushort Index, byte status)
        {
            return false;
        }

        /// <summary>
        /// Opens no connection. It creates the per-serial log and stores the controller record,
        /// then registers OnlineCheck under the ControlID text when the controller is enabled, or
        /// removes the task under that key when it is not.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            this.Log = new ACSFaceLog(data.Serial);
            this.Controller = data;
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
        /// Reports Online as true for the stored serial on every run, because result is set to true
        /// before it is read, and then drains queued commands. Any exception, including one thrown
        /// while decoding a pulled command, is caught and dropped here.
        /// </summary>
        private void OnlineCheck()
        {
            try
            {
                bool result = false;
                result = true;
                RAcsEvent message = new RAcsEvent();
                message.Online = result;
                message.Serial = Controller.Serial;
                onchange(0, message, "EventHandler");
                if (result)
                {
                    GetAckHeartPublic();
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Pulls this serial's queued commands one at a time until the pull returns null, applying
        /// each through AddCard. A failed command does not stop the loop.
        /// </summary>
        private void GetAckHeartPublic()
        {
            uint id = 0;
            byte ret = 0;
            while (true)
            {
                // Each call passes the previous command's ID and outcome, starting from 0 and 0.
                // For example, after command 7 uploads, the next call passes 7 and 1; if it fails,
                // it passes 7 and 0.
                var pullcmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, id, ret);
                if (pullcmd != null)
                {
                    var result = AddCard(pullcmd);
                    id = pullcmd.ID;
                    ret = result ? APExternal.ToByte(1) : APExternal.ToByte(0);
                }
                else
                {
                    break;
                }
                // Waits 100 ms between commands, on top of the pause AddCard takes after each
                // upload.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only sets Exit; the task CreateSocket registered in FaceHeartbeatTask is left in place.
        /// </summary>
        public override void Disconnect(string serial)
        {
            Exit = true;
        }
        /// <summary>
        /// Returns false at once for a disabled controller or an empty DevCode. Otherwise it waits
        /// for Busy so it cannot overlap an upload, but ret keeps its starting value of -1, so the
        /// result is false either way.
        /// </summary>
        public override bool Reset(string serial)
        {
            if (Controller.Enable == false || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            lock (Busy)
            {

            }
            return (ret == 0);
        }
        /// <summary>
        /// Follows the same steps as Reset and ends with the same false result.
        /// </summary>
        public override bool Restart(string serial)
        {
            if (Controller.Enable == false || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            lock (Busy)
            {

            }
            return (ret == 0);
        }

        /// <summary>
        /// Sets isSend to true and passes the one employee straight to AddCard, so each record is
        /// applied as it arrives.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);

        }
        /// <summary>
        /// Turns a pulled command into an REmpDownload. CmdHex is read as UTF-8 text and split into
        /// pairs by APExternal.ToHashtable; the keys Index, Name, CardNo, Status and photo fill the
        /// record.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload vEmp = new REmpDownload();
            byte[] hex = pullcmd.CmdHex;
            var data = Encoding.UTF8.GetString(hex);
            var ht = APExternal.ToHashtable(data);
            // A missing or non-numeric Index throws here. The exception passes up through
            // GetAckHeartPublic to the catch in OnlineCheck, which ends that drain.
            vEmp.EmployeeID = uint.Parse(ht["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vEmp.CardNo = APExternal.ToString(ht["CardNo"], "");
            byte Status = APExternal.ToByte(ht["Status"]);
            // Status 1 means add or update with a photo; any other value marks the employee for
            // deletion.
            if (Status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(ht["photo"], "");
                // The photo path from the command is turned into Base64. If that comes back empty,
                // AddCard skips the upload and still returns true.
                vEmp.PhotoBase64 = APPhoto.GetEmployeePhotoBase64(vEmp.photo);
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
            // The card number is cleared before the record is handed on, so AddCard's log lines
            // for pulled commands show an empty card number.
            vEmp.CardNo = "";
            return AddCard(null, vEmp, null, 0);
        }
        /// <summary>
        /// Applies one employee to the face library using the stored Controller. A disabled
        /// controller gives false plus a log line. Under Busy, a deleted or disabled employee is
        /// removed by EmployeeID. An enabled one with an empty PhotoBase64 is skipped with true.
        /// Otherwise the photo is added, and the result follows UserAdd.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string ip = this.Controller.IP;
                int port = this.Controller.Port;
                bool enable = this.Controller.Enable;

                int EmpId = (int)vEmp.EmployeeID;

                string Name = vEmp.EmployeeName;
                string CardNo = vEmp.CardNo;
                string Jobno = vEmp.CardNo;
                string photo = vEmp.photo; // 图片地址
                string errmsg = ""; // 添加失败返回结果
                string name1 = "";

                // Reports the refusal to both the mediator display and the per-serial log, with
                // card number, name and serial.
                if (enable == false)
                {
                    var str = APExternal.SetShowString(System.DateTime.Now, $"卡号：{vEmp.CardNo} 名称：{vEmp.EmployeeName}，序列号：{this.Controller.Serial}", "人脸识别仪-上传人员失败：平台未配置");
                    mmediator.ShowLog(str, 0);
                    this.Log.SetLog(str);
                    return false;
                }
                bool ret = false;
                lock (Busy)
                {
                    Suspend = true;
                    if (vEmp.Deleted == true || vEmp.EmpEnable == false)
                    {
                        // Only the reply "1" counts as success.
                        ret = BaiDuFaceHandle.UserDelete(vEmp.EmployeeID.ToString()) == "1";
                        Suspend = false;
                        if (!ret)
                        {
                            string tip = APExternal.SetShowString(System.DateTime.Now, FaceLan.lan_CardNo+"：" + vEmp.CardNo + FaceLan.lan_EmpName+"：" + vEmp.EmployeeName, errmsg);
                            mmediator.ShowLog(tip, 0);
                            this.Log.SetLog(tip);
                        }
                        // The delete path returns true whatever UserDelete replied; a failure only
                        // reaches the logs, and errmsg is still empty at that point.
                        return true;
                    }

                    // An enabled employee without a photo is logged with FaceLan.tip2 and reported
                    // as handled, so a pulled command of this kind is answered with 1 on the next
                    // pull.
                    if (vEmp.PhotoBase64 == "")
                    {
                        var str = APExternal.SetShowString(System.DateTime.Now, FaceLan.lan_CardNo+"：" + vEmp.CardNo + FaceLan.lan_EmpName+"：" + vEmp.EmployeeName, FaceLan.tip2);
                        this.Log.SetLog(str);
                        mmediator.ShowLog(str, 0);
                        return true;
                    }
                    var msg = "";
                    // The employee ID is used as the face-library user id, the same text that
                    // UserDelete receives.
                    ret = BaiDuFaceHandle.UserAdd(vEmp.PhotoBase64, vEmp.EmployeeID.ToString()) == "1";
                    if (!ret)
                    {
                        string tip = APExternal.SetShowString(System.DateTime.Now, FaceLan.lan_CardNo+"：" + vEmp.CardNo + FaceLan.lan_EmpName+"：" + vEmp.EmployeeName, msg);
                        mmediator.ShowLog(tip, 0);
                        this.Log.SetLog(tip);
                    }
                    // Runs after every add, successful or not. For example, a configured 30
                    // becomes 100, the default "50" stays 50, and 200 stays 200.
                    int delay = APExternal.ToInt(this.delay, 0);
                    if (delay < 50) delay = 100;
                    Thread.Sleep(delay);
                    Suspend = false;
                }
                Suspend = false;
                // Reached only from the add path, so the result is UserAdd's outcome.
                return ret;
            }
            catch (Exception ex)
            {
                // Exceptions such as a null vEmp, or a Controller not yet set by CreateSocket, are
                // written through LJFace.FaceLog and reported as false.
                LJFace.FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }
        }
        /// <summary>
        /// Looks up the employee by eid in the in-memory table and shows a failure line with its
        /// card number, name and the value text.
        /// </summary>
        private void AddCallback(string value, string eid)
        {
            var employees = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(eid);
            string tip = APExternal.SetShowString(System.DateTime.Now, $"卡号：{APExternal.ToString(employees["CardNo"], "")} 名称：{APExternal.ToString(employees["EmployeeName"], "")}", $" 百度AI人脸库-上传人员失败：{value}");
            mmediator.ShowLog(tip, 0);
        }
        /// <summary>
        /// Writes the low 32 bits of a decimal card number as eight upper-case hex digits, most
        /// significant byte first; an empty string gives an empty result. For example, "305419896"
        /// gives "12345678", and "4294967297" gives "00000001" because higher bits are dropped.
        /// </summary>
        private string ToHexString(string cardno)
        {
            String sPoint = string.Empty;
            if (cardno != "")
            {
                var number = (ulong)Convert.ToInt64(cardno);
                byte[] bytes = new byte[4];
                bytes[0] = (byte)((number >> 24) & 0xFF);
                bytes[1] = (byte)((number >> 16) & 0xFF);
                bytes[2] = (byte)((number >> 8) & 0xFF);
                bytes[3] = (byte)(number & 0xFF);
                number = ((number >> 24) & 0xFF) + ((number >> 16) & 0xFF) + ((number >> 8) & 0xFF) + (number & 0xFF);
                StringBuilder sb = new StringBuilder();
                for (Int32 i = 0; i < 4; i++) sb.Append(bytes[i].ToString("X2"));
                sPoint = sb.ToString();
            }
            return sPoint;
        }

        /// <summary>
        /// Returns false for a disabled controller or an empty DevCode. Otherwise ret stays -1, so
        /// every call ends with false.
        /// </summary>
        public override bool SetControl(RController Data)
        {
            if (Data.Enable == false || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            return (ret == 0);
        }

        /// <summary>
        /// Door setup, time zones and clock setting return true without contacting the device, so
        /// callers count them as applied.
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
        /// Door, lock, fire and alarm commands return false without contacting the device.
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
