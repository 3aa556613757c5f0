/*
 * Drives a face and fingerprint terminal through a zkemkeeper CZKEMClass object under the
 * THardwareType contract. CreateSocket binds the controller and starts OnlineCheck on a
 * thread-pool thread. OnlineCheck loops until Exit is set or the controller is disabled: it
 * connects on port 4370 when not connected, reports the online state through onchange, and drains
 * pulled commands into AddCard. AddCard writes user info, replaces fingerprint templates from
 * MemoryTBHandle and uploads a face photo saved to disk. The Busy lock is shared with the connect
 * step, and Disconnect ends the loop and closes the SDK connection.
 */
using System;
using System.Text;
using AcsSystem;
using AcsTcp;
using LJFace;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    public class APZKFaceFP : THardwareType
    {
		public static object PublicHeartLock = new object();

		private RController Controller = null;
        private bool Exit = false;
        private Mediator mmediator = null;
        /// <summary>
        /// SDK object created in the constructor. It stays null if creation throws; the connect
        /// step then does nothing and AddCard returns false.
        /// </summary>
        private object OaxCZKEM1 = null;
        private string DevCode = "";
        /// <summary>
        /// Serialises use of the SDK object between the connect attempt in OnlineCheck and the
        /// device writes in AddCard.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// AddCard raises this around its device writes, and OnlineCheck skips its onchange report
        /// while it is true.
        /// </summary>
        private bool Suspend = false;
        private int cardAndFace = 0;
        /// <summary>
        /// Pause in milliseconds read from the "delay" app setting (default "50"), applied after
        /// each person download in AddCard, where a value below 50 is replaced by 100.
        /// </summary>
        private string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        /// <summary>
        /// Sleep between OnlineCheck rounds; CreateSocket replaces any value below 500 with 2000.
        /// </summary>
        private int heartbeatTime = 12000;
        /// <summary>
        /// Machine number passed to each SDK user call in AddCard.
        /// </summary>
        private int iMachineNumber = 1;
        /// <summary>
        /// Set from Connect_Net in OnlineCheck and cleared by Disconnect and by a failed
        /// SSR_SetUserInfo, so the next check round reconnects. AddCard refuses to work while it is
        /// false.
        /// </summary>
        private bool bIsConnected = false;

		/// <summary>
		/// mmediator is assigned inside the same try, after the SDK object, so it is set only when
		/// creation succeeds.
		/// </summary>
		public APZKFaceFP(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
			: base(mediator, onchange, onalarm, onreadcard)
		{
			try
			{
				object axCZKEM1 = new zkemkeeper.CZKEMClass();
				OaxCZKEM1 = axCZKEM1;
				mmediator = mediator;
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Reports the terminal as controlling one door.
        /// </summary>
        public override byte GetDoorNumofControl()
        {
            return 1;
        }
        /// <summary>
        /// Reports a single door time-zone set.
        /// </summary>
        public override byte DoorTZNumOfController()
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
        /// Binds the controller and queues the polling loop on a pool thread; each call queues
        /// another loop.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            this.Controller = data;
            //通过线程检测连接状态
            ThreadPool.QueueUserWorkItem(new WaitCallback(OnlineCheck));
        }
        /// <summary>
        /// Polling loop. s counts rounds and starts at 10, so the first round checks the connection
        /// at once; a check round sets s to 0. While online, s climbs by one per round, and the
        /// next check comes when it reaches 6, that is every seventh round, or 84 s with the 12000
        /// ms heartbeat. IsSendOnlineState is refreshed only in those check rounds. While offline,
        /// the following round sets s back to 10, so a connect attempt happens every second round.
        /// </summary>
        private void OnlineCheck(object o)
        {
            try
            {
                var s = 10;
                bool IsSendOnlineState = false;
                while (!Exit)
                {
                    // A disabled controller ends this loop; CreateSocket has to be called again to
                    // restart polling.
                    if (!this.Controller.Enable)
                    {
                        return;
                    }
                    if (s > 5)
                    {
                        lock (Busy)
                        {
                            s = 0;
                            if (!bIsConnected)
                            {
                                if (OaxCZKEM1 != null)
                                {
                                    zkemkeeper.CZKEMClass c = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                                    // The connection always uses port 4370; Controller.Port is not
                                    // part of it.
                                    bIsConnected = c.Connect_Net(Controller.IP, 4370);
                                    if (!bIsConnected)
                                    {
                                        string msgd = APExternal.SetShowString(DateTime.Now, this.Controller.IP, "ZK人脸识别机：请检查设备网络是否正常连接");
                                        mmediator.ShowLog(msgd, 0);
                                    }
                                }
                            }
                            IsSendOnlineState = bIsConnected;
                        }
                    }
                    else
                    {
                        s++;
                        if (!IsSendOnlineState)
                        {
                            s = 10;
                        }
                    }
                    // Online status is not reported while an AddCard download holds Suspend.
                    if (Suspend)
                    {

                    }
                    else
                    {
                        RAcsEvent e = new RAcsEvent();
                        e.Online = IsSendOnlineState;
                        e.Serial = Controller.Serial;
                        onchange(0, e, "EventHandler");
                    }
                    // Pending commands are pulled only when the last check round found the device
                    // connected.
                    if (IsSendOnlineState)
                    {
                        GetAckHeartPublic();
                    }
                    Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception ex)
            {
                string msgd = APExternal.SetShowString(DateTime.Now, this.Controller.IP, "ZK人脸识别机：" + ex.ToString());
                mmediator.ShowLog(msgd, 0);
                Thread.Sleep(10000);
                ThreadPool.QueueUserWorkItem(OnlineCheck);
            }
        }

        /// <summary>
        /// 通用新方法轮询
        /// </summary>
        private void GetAckHeartPublic()
        {
            // Pulls commands one at a time. Each request carries the ID of the last command
            // handled and 1 or 0 for its success, and the first request sends 0 and 0. A failed
            // AddCard ends the loop before that failure is sent, so the next round starts again
            // from (serial, 0, 0). The loop also ends when no command is returned.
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
        /// <summary>
        /// Sets Exit so OnlineCheck leaves its loop after its current sleep, then closes the SDK
        /// connection. bIsConnected is cleared even if the SDK call throws.
        /// </summary>
        public override void Disconnect(string serial)
        {
            try
            {
                Exit = true;
                if (OaxCZKEM1 != null)
                {
                    zkemkeeper.CZKEMClass c = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    c.Disconnect();
                }
            }
            catch (Exception)
            {
            }
            bIsConnected = false;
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
        /// Parses the UTF-8 JSON in CmdHex for the Index, Name, CardNo, Status and photo keys. For
        /// Status 1, the photo goes through APPhoto.GetFaceEmpPhotoBase64, and the card number is
        /// replaced by the CardNo of the matching employee in MemoryTBHandle.VEmployee when one is
        /// found. Other statuses mark the person deleted. A bad Index throws straight into
        /// OnlineCheck's handler.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload model = new REmpDownload();
            byte[] bys = pullcmd.CmdHex;
            string strJson = Encoding.UTF8.GetString(bys);
            var hashtable = APExternal.ToHashtable(strJson);
            model.EmployeeID = uint.Parse(hashtable["Index"].ToString());
            model.EmployeeName = APExternal.ToString(hashtable["Name"], "");
            model.CardNo = APExternal.ToString(hashtable["CardNo"], "");
            byte status = APExternal.ToByte(hashtable["Status"]);
            if (status == 1)
            {
                model.Deleted = false;
                model.EmpEnable = true;
                model.photo = APExternal.ToString(hashtable["photo"], "");
                model.PhotoBase64 =APPhoto.GetFaceEmpPhotoBase64( model.photo);
                var emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(model.EmployeeID.ToString());
                if (emp != null && emp.Count > 0)
                {
                    model.CardNo = APExternal.ToString(emp["CardNo"], "");
                }
            }
            else
            {
                model.Deleted = true;
                model.EmpEnable = false;
                model.photo = "";
            }
            return AddCard(null, model, null, 0);
        }
        /// <summary>
        /// Writes one person to the terminal. It returns false when not connected, when the
        /// controller is disabled, when the SDK object is missing, when a delete or user write
        /// fails, or on an exception. Fingerprint and photo failures are logged but still return
        /// true.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {

            try
            {
                string dwip = this.Controller.IP;
                int port = this.Controller.Port;
                bool isCon = this.Controller.Enable;
                int customerId = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string cardId = vEmp.CardNo;
                string checkCode = vEmp.CardNo;
                string photoBase64 = vEmp.photo;
                string msg = "";
                // Chooses the device user ID from the fingerprint configuration. For example, with
                // "EmployeeCode" and EmployeeCode "105", the ID is 105 whatever the EmployeeID is;
                // any other setting uses EmployeeID.
                switch (GlobalAPConfig.Fingerprint.DataModel.FingerprintIdType)
                {
                    case "EmployeeID":
                        customerId = (int)vEmp.EmployeeID;
                        break;
                    case "EmployeeCode":
                        customerId = APExternal.ToInt(vEmp.EmployeeCode, 0);
                        break;
                    default:
                        customerId = (int)vEmp.EmployeeID;
                        break;
                }
                // A zero or negative ID is logged and skipped with true, so the pull loop keeps
                // going.
                if (customerId <= 0)
                {
                    string msgd = APExternal.SetShowString(DateTime.Now, "编号：" + APExternal.ToString(vEmp.EmployeeCode, "") + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK指纹一体机：此人员的ID异常,请检查ID配置");
                    mmediator.ShowLog(msgd, 0);
                    return true;
                }
                if (!bIsConnected)
                {
                    string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：设备未连接");
                    mmediator.ShowLog(msgd, 0);
                    return false;
                }
                if (!isCon)
                {
                    string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：设备未其启用");
                    mmediator.ShowLog(msgd, 0);
                    return false;
                }
                int iValue = 0;
                bool result = false;
                lock (Busy)
                {
                    Suspend = true;
                    if (OaxCZKEM1 == null)
                    {
                        return false;
                    }
                    zkemkeeper.CZKEMClass OaxCZKEM = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    // Deleted or disabled people are removed by the chosen user ID, and the SDK
                    // result is returned after a success or failure log line.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        result = OaxCZKEM.SSR_DeleteEnrollData(iMachineNumber, customerId.ToString(), 12);
                        Suspend = false;
                        if (!result)
                        {
                            mmediator.ShowLog(APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机：删除用户失败"), 0);
                        }
                        else
                        {
                            mmediator.ShowLog(APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机：删除用户成功"), 0);
                        }
                        return result;
                    }

                    int privilege = 0;
                    // IsAdmin 1 maps to privilege 3; any other value gives privilege 0.
                    if (vEmp.IsAdmin == 1)
                    {
                        privilege = 3;
                    }
                    // The card number is set on the SDK object before SSR_SetUserInfo writes this
                    // user's name, pin and privilege.
                    OaxCZKEM.SetStrCardNumber(vEmp.CardNo);
                    result = OaxCZKEM.SSR_SetUserInfo(iMachineNumber, customerId.ToString(), vEmp.EmployeeName, APExternal.ToString(vEmp.pin, ""), privilege, true);
                    // A failed user write is taken as a lost connection: bIsConnected is cleared
                    // so OnlineCheck reconnects in its next check round, and false is returned.
                    if (!result)
                    {
                        string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK人脸识别机-下载人员基础信息失败：请检查设备是否正常连接");
                        bIsConnected = false;
                        mmediator.ShowLog(msgd, 0);
                        Suspend = false;
                        return false;
                    }

                    // Templates are looked up by EmployeeID even when the device ID comes from
                    // EmployeeCode. An empty or missing list is only logged. The device's existing
                    // templates for the ID are deleted with backup number 11 in either case, then
                    // each stored FPIndex and Fingerprint pair is written with a 50 ms gap. A
                    // failed template write is logged and the loop continues.
                    var list = MemoryTBHandle.Fingerprint.QueryOneEmpFP(int.Parse(vEmp.EmployeeID.ToString()));
                    if (list == null||list.Count==0)
                    {
                        string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机-下载人员失败：人员指纹不存在");
                        mmediator.ShowLog(msgd, 0);
                    }
                    result = OaxCZKEM.SSR_DeleteEnrollData(iMachineNumber, customerId.ToString(), 11);

                    if (list != null)
                    {
                        foreach (var fm in list)
                        {
                            int fpIndex = APExternal.ToInt(fm["FPIndex"], 0);
                            string fingerprint = APExternal.ToString(fm["Fingerprint"], "");
                            result = OaxCZKEM.SetUserTmpExStr(iMachineNumber, customerId.ToString(), fpIndex, 0, fingerprint);
                            System.Threading.Thread.Sleep(50);
                            if (!result)
                            {
                                var msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK指纹一体机-下载人员指纹失败-指纹序号:" + fpIndex.ToString());
                                mmediator.ShowLog(msgd, 0);
                            }
                        }
                    }
                    // Without a photo, the call ends as success after the user info and
                    // fingerprints.
                    if (string.IsNullOrEmpty(vEmp.PhotoBase64))
                    {
                        string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：人员无照片");
                        mmediator.ShowLog(msgd, 0);
                        Suspend = false;
                        return true;
                    }

                    // The photo is written to disk through GlobalData.empPhoto, and
                    // SendUserFacePhoto uploads the returned path; for example, ID 105 gives
                    // verify_biophoto_9_105.jpg.
                    var fileName = "verify_biophoto_9_" + customerId.ToString() + ".jpg";
                    var empPath = GlobalData.empPhoto.SavePhoto(fileName, vEmp.PhotoBase64);
                    result = OaxCZKEM.SendUserFacePhoto(iMachineNumber, empPath);
                    // On upload failure, the SDK error code from GetLastError is logged and the
                    // call still returns true.
                    if (!result)
                    {
                        int errorCode = 0;
                        OaxCZKEM.GetLastError(ref errorCode);
                        string msgd = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK人脸识别机-下载人员照片失败：请检查照片是否符合规范出 错误码:"+errorCode);
                        mmediator.ShowLog(msgd, 0);
                        Suspend = false;
                        return true;
                    }
                    if (!result)
                    {
                        Suspend = false;
                        return true;
                    }

                    System.Threading.Thread.Sleep(10);
                    // Post-download pause: "50" gives 50 ms, while "20" is below 50 and becomes
                    // 100 ms.
                    int sleepTime = APExternal.ToInt(delay, 0);
                    if (sleepTime < 50) sleepTime = 100;
                    System.Threading.Thread.Sleep(sleepTime);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged to FaceLog with the full exception text and return false,
                // which stops the pull loop.
                FaceLog.SetLog("AddCard:" + ex.ToString());
                Suspend = false;
                return false;
            }
        }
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
                {
                    buffer.Append(bytes[i].ToString("X2"));
                }
                ret = buffer.ToString();
            }
            return ret;
        }
        #endregion 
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
        /// terminal.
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
        /// Each door, fire and alarm command below, including Opendoor, returns false without
        /// contacting the terminal.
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
        #endregion
    }
}
