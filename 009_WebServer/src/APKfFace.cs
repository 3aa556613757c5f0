/*
 * Drives one networked face-recognition reader through KfAPI for the access-control framework. It
 * adds and removes people and opens the door, while most door, time-zone and event hooks do
 * nothing. CreateSocket must run first: it stores the controller record and the per-device log
 * that later calls read, and it registers OnlineCheck with FaceHeartbeatTask. On each heartbeat
 * tick the code polls the device, reports its state through onchange and, when the device is
 * online, applies queued pull commands one at a time. Queued commands and direct AddCards calls
 * both end in the public AddCard, which holds the Busy lock so device writes on one instance run
 * one after another.
 */
using System;
using System.Text;
using WebServer.KfFace;
using System.IO;//写文件
using AcsTcp;
using AcsSystem;
using System.Data;
using LJFace;
using System.Threading;
using System.Collections;
using WebServer.Controller;
using static WebServer.KfFace.KfAPI;
using System.Configuration;
using WebServer.ControllerDistribute.Model;
using WebServer.ControllerDistribute;

namespace WebServer
{
    public class APKfFace : THardwareType
    {
        /// <summary>
        /// Device client. Each call passes the controller's IP address instead of a stored
        /// connection.
        /// </summary>
        private KfAPI face;
        /// <summary>
        /// Set only by CreateSocket and null until then. AddCard, OnlineCheck, Reset and Restart
        /// all read it, so calling them first dereferences null.
        /// </summary>
        private RController Controller;
        private bool Exit = false;
        private ACSFaceLog Log;
        public static object PublicHeartLock = new object();
        Mediator mmediator = null;
        string DevCode = "";

        /// <summary>
        /// Lock taken by AddCard, Reset and Restart so that one instance never sends two device
        /// writes at the same time.
        /// </summary>
        private object Busy = new object();

        /// <summary>
        /// Set to true while AddCard holds the Busy lock and lowered again on the exits that reset
        /// it.
        /// </summary>
        bool Suspend = false;
        int cardAndFace = 0;

        /// <summary>
        /// Read from app settings when the instance is created. AddCard parses it and sleeps that
        /// many milliseconds after each successful add.
        /// </summary>
        string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        int heartbeatTime = 12000;
        public APKfFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            face = new KfAPI();
            mmediator = mediator;
        }
        /// <summary>
        /// The reader is treated as one door with one time-zone slot.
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
        /// Empty, because status for this reader comes from the OnlineCheck poll rather than from
        /// these TCP event callbacks.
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
        /// Opens no socket. It keeps data as the current controller, creates a log keyed by its
        /// serial, and adds or removes the heartbeat task keyed by ControlID. Calling it again with
        /// Enable false unregisters the poll.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            Log = new ACSFaceLog(data.Serial);
            this.Controller = data;
            if (data.Enable)
            {
                FaceHeartbeatTask.AddTask(data.ControlID.ToString(), new Action(OnlineCheck));
            }
            else
            {
                FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        /// <summary>
        /// Heartbeat callback. It asks the device at Controller.IP whether it is online, reports
        /// that on every tick, and pulls pending commands only when the answer is true.
        /// </summary>
        private void OnlineCheck() {
            // Every exception stops here and never reaches FaceHeartbeatTask. That includes a
            // UInt32.Parse failure raised while decoding a queued command.
            try
            {
                bool tret = false;
                tret = face.GetOnlineState(Controller.IP);
                RAcsEvent ae = new RAcsEvent();
                ae.Online = tret;
                ae.Serial = Controller.Serial;
                // Status code 0 with an RAcsEvent that carries only the online flag and the
                // serial.
                onchange(0, ae, "EventHandler");
                if (tret)
                {
                    GetAckHeartPublic();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drains this controller's command queue. Each request sends the ID and outcome of the
        /// last command handled, starting from 0 and 0, so the queue can record that result and
        /// hand over the next command. The loop stops when nothing comes back or a command fails.
        /// </summary>
        private void GetAckHeartPublic()
        {
            uint minId = 0;
            byte isSuc = 0;
            while (true)
            {
                var cmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, minId, isSuc);
                if (cmd != null)
                {
                    var suc = AddCard(cmd as PullCmd);
                    minId = cmd.ID;
                    isSuc = suc ? APExternal.ToByte(1) : APExternal.ToByte(0);  //修改下发状态
                    if (!suc) //如果某个命令下发失败则退出下发循环
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
                // A 100 ms pause between commands, so each queued entry costs at least a tenth of
                // a second on top of the device time.
                Thread.Sleep(100);
            }
        }

        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (!Controller.Enable || DevCode == "") return false;
            int err = -1;
            lock (Busy)
            {
            }
            return (err == 0) ? true : false;
        }

        public override bool Restart(string serial)
        {
            if (!Controller.Enable || DevCode == "") return false;
            int err = -1;
            lock (Busy)
            {
            }
            return (err == 0) ? true : false;
        }
        /// <summary>
        /// isSend is set to true before the attempt, so callers see the record as sent even when
        /// AddCard returns false.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Turns a queued pull command into an REmpDownload. The CmdHex bytes are decoded as UTF-8
        /// text and parsed by APExternal.ToHashtable, then the Index, Name, CardNo, China, Phone,
        /// Status and photo keys are copied across. There is no try here, so a missing or
        /// non-numeric Index makes UInt32.Parse throw up to OnlineCheck.
        /// </summary>
        private bool AddCard(WebServer.ControllerDistribute.Model.PullCmd pullcmd)
        {
            REmpDownload vEmp = new REmpDownload();
            //下发底层命令下发
            var sqlbyte = pullcmd.CmdHex;
            var sqlstr = System.Text.Encoding.UTF8.GetString(sqlbyte);
            Hashtable ht = APExternal.ToHashtable(sqlstr);

            vEmp.EmployeeID = UInt32.Parse(ht["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vEmp.CardNo = APExternal.ToString(ht["CardNo"], "");
            vEmp.China = APExternal.ToString(ht["China"], "");
            vEmp.phone = APExternal.ToString(ht["Phone"], "");
            var status = APExternal.ToByte(ht["Status"]);

            // Status 1 adds or updates the person, and any other value deletes. For example, "1"
            // loads the photo, while "0" leads to DeleteEmp.
            if (status == 1)   //新增命令  
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(ht["photo"], "");
                // The photo reference is turned by APPhoto into the Base64 image that AddFace
                // later sends.
                vEmp.PhotoBase64 = APPhoto.GetEmployeePhotoBase64(vEmp.photo);
            }
            else //删除
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";  //删除照片不能用下发的照片Index，删除时会拿这个照片去删除设备照片导致真正要删除的没有删除    
            }
            // The card number is cleared, so queued commands register the person with an empty
            // card, and log lines show no card.
            vEmp.CardNo = "";
            // serial, TZ and Status are left empty because the public AddCard reads only vEmp and
            // the stored Controller.
            return AddCard(null, vEmp, null, 0);
        }

        /// <summary>
        /// Applies one person to the device. A Deleted or disabled person is removed; otherwise
        /// AddEmp runs, then AddFace with the Base64 photo. It returns false when the controller is
        /// disabled, DeleteEmp or AddEmp fails, or an exception occurs. A failed AddFace is logged
        /// but the method still returns true.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                // This local takes the device IP and hides the DevCode field of the same name.
                string DevCode = this.Controller.IP;
                int Port = this.Controller.Port;
                bool Enable = this.Controller.Enable;
                // Unchecked cast, so an EmployeeID above 2147483647 becomes a negative number in
                // every ID string sent below.
                int EmployeeID = (int)vEmp.EmployeeID;
                string EmployeeName = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;
                string filename = vEmp.PhotoBase64;
                string filename1 = "";
                string ret = "";
                
                string UserNo = EmployeeID.ToString();
                // A disabled controller is never contacted. The attempt is logged with
                // FaceLan.tip1 and reported as a failure.
                if (!Enable)
                {
                    var s = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" +
                    FaceLan.lan_Serial + "：" + this.Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(s, 0);
                    this.Log.SetLog(s);
                    return false;
                }

                bool err = false;
                lock (Busy)
                {
                    Suspend = true;

                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        // The delete is keyed by EmployeeID, the same value that AddEmp sends
                        // below as both ID and user number.
                        err = face.DeleteEmp(DevCode, vEmp.EmployeeID.ToString(), ref ret);
                        Suspend = false;

                        if (!err)//下发不通
                        {
                            var s = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo +
                                FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, ret);
                            mmediator.ShowLog(s, 0);
                            this.Log.SetLog(s);
                        }

                        // Returns the device result, so a failed delete returns false and stops
                        // the queue loop.
                        return err;
                    }

                    filename = vEmp.PhotoBase64;

                    // Extra person data comes from the in-memory employee table. When the lookup
                    // returns null or an empty table, the defaults (male, visitor flag "1") stay.
                    Hashtable xtEmployee = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(EmployeeID.ToString());
                    string xtSex = "男";
                    string xtvisitor = "1";
                    DateTime xtEndDate = DateTime.Now;
                    if (!(xtEmployee == null) && xtEmployee.Count > 0)
                    {
                        // Sex "1" selects 女 and anything else 男. isVisitor "1" maps to "2", any
                        // other value to "1".
                        xtSex = (APExternal.ToString(xtEmployee["Sex"], "") == "1") ? "女" : "男";
                        xtvisitor = (APExternal.ToString(xtEmployee["isVisitor"], "") == "1") ? "2" : "1";
                        xtEndDate = APExternal.ToDate(xtEmployee["EndDate"], DateTime.Now);
                    }

                    // filename1 receives whatever the device call writes back, and ret holds the
                    // device message shown on failure.
                    err = face.AddEmp(DevCode, EmployeeID.ToString(), cardno, UserNo, EmployeeName, xtSex, ref ret , ref filename1);
                    if (!err)
                    {
                        var s = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + ret);
                        mmediator.ShowLog(s, 0);
                        this.Log.SetLog(s);
                        Suspend = false;
                        return false;
                    }
                    // The person now exists on the device without a face. tip2 is logged and the
                    // call counts as a success without AddFace.
                    if (filename == "")
                    {
                        var s = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip2);
                        mmediator.ShowLog(s, 0);
                        this.Log.SetLog(s);
                        return true;
                    }
                    if (!err)
                    {
                        Suspend = false;
                        return true;
                    }
                    // A short pause between registering the person and uploading the face.
                    Thread.Sleep(10);

                    err = face.AddFace(DevCode, EmployeeID.ToString(), filename, ref ret);
                    if (!err)
                    {
                        var s = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + ret);
                        mmediator.ShowLog(s, 0);
                        this.Log.SetLog(s);
                    }
                    // Example: a delay of "200" sleeps 200 ms, while "30", or any text ToInt turns
                    // into less than 50, sleeps 100 ms.
                    var del = APExternal.ToInt(delay, 0);
                    if (del < 50)
                        del = 100;
                    Thread.Sleep(del);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared FaceLog rather than this device's Log, and the call
                // reports failure.
                LJFace.FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }
        }
        /// <summary>
        /// 把用户卡号转换为钥匙盘格式
        /// </summary>
        /// <param name="cardno">需要转换的卡号</param>
        /// <returns></returns>
        private string ToHexString(string cardno)
        {
            // Takes the low 32 bits of a decimal card number, most significant byte first, and
            // writes them as eight uppercase hex digits. For example, "305419896" is 0x12345678
            // and gives "12345678". Empty input gives an empty string, and non-numeric input makes
            // Convert.ToInt64 throw.
            string result = string.Empty;
            if (cardno != "")
            {
                ulong tcard = (ulong)Convert.ToInt64(cardno);
                byte[] tmpcard = new byte[4];
                tmpcard[0] = (byte)((tcard >> 24) & 0xff);
                tmpcard[1] = (byte)((tcard >> 16) & 0xff);
                tmpcard[2] = (byte)((tcard >> 8) & 0xff);
                tmpcard[3] = (byte)(tcard & 0xff);
                tcard = ((tcard >> 24) & 0xff) + ((tcard >> 16) & 0xff) + ((tcard >> 8) & 0xff) + (tcard & 0xff);   //计算出校验码
                StringBuilder stringBuilder = new StringBuilder();
                for (int j = 0; j < 4; j++)
                    stringBuilder.Append(tmpcard[j].ToString("X2"));
                result = stringBuilder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Pushes the record-callback setting to the device at Data.IP and logs the result in
        /// English. The setting is sent even when Data.Enable is false, but the method then returns
        /// false.
        /// </summary>
        public override bool SetControl(RController Data)
        {
            string ret = "";

            bool err = face.SetRecordCallBackFace(Data.IP, ref ret);

            if (err)
            {
                ret = "Successfully download parameters";
            }
            else
            {
                ret = "Fail download parameters";
            }

            string s = APExternal.SetShowString(DateTime.Now, "IP：" + Data.IP, " Face reader：" + ret);
            mmediator.ShowLog(s, 0);

            if (!Data.Enable) return false;
            return err;
        }

        /// <summary>
        /// Door, time-zone and clock settings report success without contacting the device. The
        /// door actions that follow report false, except Opendoor.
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
        /// Always passes "0" as the door argument, whatever Door holds. On failure the device's
        /// message in ret is added to the log line. An exception returns false and writes no log.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {
                string ret = "";
                bool err = face.OpenDoor(Data.IP, "0", ref ret);
                if (err)
                {
                    ret = "Successfully opened the door";//开门成功
                }
                else
                {
                    ret = "Opening the door failed：" + ret;
                }
                string s = APExternal.SetShowString(DateTime.Now, "IP：" + Data.IP, " Face reader：" + ret);
                mmediator.ShowLog(s, 0);

                return err;
            }
            catch
            {

                return false;
            }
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
        /// Fire and alarm modes report false without contacting the device.
        /// </summary>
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
