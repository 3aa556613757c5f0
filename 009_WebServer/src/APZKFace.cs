/*
 * Connects a ZK face terminal, driven through the zkemkeeper COM SDK, to the THardwareType
 * controller interface. CreateSocket stores the controller and queues OnlineCheck on the thread
 * pool. That loop runs until Exit is set or the controller is disabled: it connects on port 4370
 * when needed, raises status events unless a download is under way, and drains pending pull
 * commands while online. Each command becomes an REmpDownload for AddCard, which deletes the user
 * or writes user data, an optional verify mode and a face photo file. OnlineCheck sets
 * bIsConnected, and AddCard failures and Disconnect clear it, so a later pass of the loop
 * reconnects.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NorleVo;
using AcsSystem;
using AcsTcp;
using Newtonsoft.Json;
using LJFace;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    public class APZKFace : THardwareType
    {
        private RController Controller;
        private bool Exit;
        private Mediator mmediator = null;
        /// <summary>
        /// Holds the CZKEMClass as object. If the COM object cannot be created it stays null; the
        /// loop then never connects and AddCard returns false.
        /// </summary>
        private object OaxCZKEM1 = null;
        private string DevCode = "";
        private object Busy = new object();
        private bool Suspend = false;
        private int cardAndFace = 0;//考勤模式
        private string delay = ConfigurationManager.AppSettings["delay"] ?? "50";//人数据下载延时
        private string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";  //心跳读取间隔时间(ms)
        /// <summary>
        /// Pause between passes of the OnlineCheck loop in milliseconds; connection checks happen
        /// only on some passes.
        /// </summary>
        private int heartbeatTime = 12000;
        private int iMachineNumber = 1;//人脸机器号
        private bool bIsConnected = false;//是否连接
        private ACSFaceLog faceLog = null;

        public APZKFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            // mmediator is assigned after the COM object is created, so it also stays null if
            // creation throws.
            try
            {
                zkemkeeper.CZKEMClass oaxCZKEM1 = new zkemkeeper.CZKEMClass();
                OaxCZKEM1 = oaxCZKEM1;
                mmediator = mediator;
            }
            catch(Exception ex)
            {
            }
        }

        public override byte GetDoorNumofControl()
        {
            return 1;
        }

        public override byte DoorTZNumOfController()
        {
            return 1;
        }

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
        
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            this.Controller = data;
            faceLog = new ACSFaceLog(this.Controller.Serial);
            // Each call queues a new OnlineCheck loop on the thread pool; the loop reads
            // Controller on every pass, so it uses the controller stored just above.
            ThreadPool.QueueUserWorkItem(OnlineCheck);
        }

        /// <summary>
        /// Trace of interval: it starts at 10, so the first pass checks the connection and resets
        /// it to 0. While online, the next six passes count it up to 6 and the seventh pass checks
        /// again, about 7 × 12000 ms = 84 s apart. While offline, it is set back to 10, so every
        /// second pass retries.
        /// </summary>
        void OnlineCheck(object o)
        {
            try
            {
                int interval = 10;//在线检测
                bool isOnline = false;
                while (!this.Exit)
                {
                    // Returning here ends this loop; within this class only CreateSocket queues a
                    // new one.
                    if (!this.Controller.Enable)
                    {
                        return;
                    }
                    if (interval > 5)
                    {
                        lock (Busy)
                        {
                            interval = 0;
                            // A connection is attempted only when not already marked connected.
                            // While connected, the check just copies bIsConnected, so a flag
                            // cleared by AddCard reaches isOnline on the next checking pass.
                            if (!bIsConnected)
                            {
                                if (OaxCZKEM1 != null)
                                {
                                    zkemkeeper.CZKEMClass my_neweros = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                                    if (!String.IsNullOrEmpty(Controller.DeviceKey))
                                    {
                                        // The device password is DeviceKey parsed by
                                        // APExternal.ToInt with a default of 0, and it is set
                                        // before Connect_Net so the connect uses it.
                                        my_neweros.SetCommPassword(APExternal.ToInt(Controller.DeviceKey, 0));
                                    }
                                    // The SDK port is fixed at 4370; Controller.Port is used by
                                    // AddCard as a verify mode value instead.
                                    bIsConnected = my_neweros.Connect_Net(Controller.IP, 4370);
                                    if (!bIsConnected)
                                    {
                                        int idwErrorCode = 0;
                                        my_neweros.GetLastError(ref idwErrorCode);
                                        string msg = APExternal.SetShowString(DateTime.Now, this.Controller.IP, String.Format("ZK人脸识别机：请检查设备网络是否正常连接,错误码{0}", idwErrorCode));
                                        mmediator.ShowLog(msg);
                                    }
                                }
                            }

                            isOnline = bIsConnected;
                        }
                    }
                    else
                    {
                        interval++;
                        if (!isOnline)
                        {
                            interval = 10;
                        }
                    }
                    // No status event is raised while AddCard holds Suspend; the first pass after
                    // it clears reports again.
                    if (!Suspend)
                    {
                        RAcsEvent Data = new RAcsEvent();
                        Data.Online = isOnline;
                        Data.Serial = Controller.Serial;
                        OnStatusChange status = onchange;
                        status((int)EmHRDType.hrdtControl, Data, "EventHandler");
                    }
                    if (isOnline)
                    {
                        // Pending commands are drained on this same thread, so the next pass waits
                        // until the queue is empty or a command fails.
                        GetAckHeartPublic();
                    }
                    Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception ex)
            {
                // After an exception, a fresh loop is queued after one heartbeat pause; its
                // interval starts at 10, so its first pass rechecks the connection.
                Thread.Sleep(heartbeatTime);
                ThreadPool.QueueUserWorkItem(OnlineCheck);
            }
        }

        
        public static object PublicHeartLock = new object();


        /// <summary>
        /// Drains the pull queue. Each call reports the ID and result (1 or 0) of the previous
        /// command, starting from (0, 0). The loop stops on an empty reply or on the first false
        /// from AddCard. AddCard(PullCmd) turns its own exceptions into true, so a command that
        /// cannot be decoded is reported as done and the loop moves on.
        /// </summary>
        private void GetAckHeartPublic()
        {
            uint indexCmd = 0;
            byte Ret = 0;
            while (true)
            {
                var pullcmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, indexCmd, Ret);
                if (pullcmd != null)
                {
                    DownloadFaceLog.SetLogA("pullcmd.ID=" + pullcmd.ID.ToString());
                    var b = AddCard(pullcmd);
                    indexCmd = pullcmd.ID;
                    Ret = b ? APExternal.ToByte(1) : APExternal.ToByte(0);

                    DownloadFaceLog.SetLogA(string.Format("pullcmd.ID={0},indexCmd={1},byteRet={2}", pullcmd.ID, indexCmd, Ret));

                    if (!b)
                    {
                        return;
                    }
                }
                else { return; }
                Thread.Sleep(100);
            }
        }

        public override void Disconnect(string serial)
        {
            // Exit ends OnlineCheck after its current sleep, the SDK session is closed, and
            // bIsConnected is cleared even if Disconnect throws.
            try
            {
                this.Exit = true;
                if (OaxCZKEM1 != null)
                {
                    zkemkeeper.CZKEMClass my_neweros = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    my_neweros.Disconnect();
                }
            }
            catch (Exception)
            {
            }
            bIsConnected = false;
        }


        public override bool Reset(string serial)
        {
            if (!this.Controller.Enable || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            lock (Busy)
            {
            }
            return ret == 0;
        }

        public override bool Restart(string serial)
        {
            if (!this.Controller.Enable || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            lock (Busy)
            {
            }
            return ret == 0;
        }

        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            // Bulk downloads forward each person to AddCard and always report isSend as true.
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Builds an REmpDownload from one pulled command: CmdHex is read as UTF-8 text and parsed
        /// by APExternal.ToHashtable. Status 1 means add or update, with the face read through
        /// GetFaceEmpPhotoBase64; any other status means delete.
        /// </summary>
        private bool AddCard(WebServer.ControllerDistribute.Model.PullCmd pullcmd)
        {
            try
            {
                REmpDownload vEmp = new REmpDownload();
               
                var d = pullcmd.CmdHex;
                string s = System.Text.Encoding.UTF8.GetString(d);
                Hashtable hashtable = APExternal.ToHashtable(s);
                vEmp.EmployeeID = uint.Parse(hashtable["Index"].ToString());               
                vEmp.EmployeeName = APExternal.ToString(hashtable["Name"], "");
                vEmp.CardNo = APExternal.ToString(hashtable["CardNo"], "");
                var status = APExternal.ToByte(hashtable["Status"]);
                if (status == 1)
                {
                    vEmp.Deleted = false;
                    vEmp.EmpEnable = true;
                    vEmp.photo = APExternal.ToString(hashtable["photo"], "");
                    vEmp.PhotoBase64 = APPhoto.GetFaceEmpPhotoBase64(vEmp.photo);
                    // The command's card number is replaced by the one in the in-memory employee
                    // table when that table returns a row for this ID; otherwise the command's
                    // value stays.
                    Hashtable empM = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(vEmp.EmployeeID + "");                    
                    if (empM != null && empM.Count > 0)
                    {
                        vEmp.CardNo = APExternal.ToString(empM["CardNo"], "");
                    }
                }
                else
                {
                    vEmp.Deleted = true;
                    vEmp.EmpEnable = false;
                    vEmp.photo = "";
                }
                bool isRet = AddCard(null, vEmp, null, 0);
                return isRet;

            }
            catch
            {
            }
            // Any exception while decoding, such as a missing or non-numeric Index, is swallowed
            // and reported as true.
            return true;
        }

        /// <summary>
        /// Pushes one person and tells the pull loop whether to go on. It returns false when the
        /// device is offline or disabled, the delete fails, the SDK object is missing, or an
        /// exception occurs. It returns true otherwise, including for skipped people and failed
        /// info or photo uploads.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string IP = this.Controller.IP;
                Int32 Port = this.Controller.Port;
                bool Enable = this.Controller.Enable;
                int EmployeeID = (int)vEmp.EmployeeID;
                string EmployeeName = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;
                string CardNo = vEmp.CardNo;
                string photo = vEmp.photo;
                string Err = "";

                // FingerprintIdType picks the device user ID: EmployeeCode parses the code as int,
                // and any other value uses EmployeeID. The uint cast is unchecked, so EmployeeID
                // 3000000000 becomes -1294967296 and is skipped below, as is a code that ToInt
                // turns into 0.
                switch (GlobalAPConfig.Fingerprint.DataModel.FingerprintIdType)
                {
                    case @"EmployeeID":
                        {
                            EmployeeID = (int)vEmp.EmployeeID;
                            break;
                        }
                    case @"EmployeeCode":
                        {
                            EmployeeID = APExternal.ToInt(vEmp.EmployeeCode, 0);
                            break;
                        }
                    default:
                        {
                            EmployeeID = (int)vEmp.EmployeeID;
                            break;
                        }
                }

                // Skipped people return true so the pull loop keeps going; this happens before
                // Suspend is raised.
                if (EmployeeID <= 0)
                {
                    string log = APExternal.SetShowString(DateTime.Now, "编号：" + APExternal.ToString(vEmp.EmployeeCode, "") + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK指纹一体机：此人员的ID异常,请检查ID配置");
                    mmediator.ShowLog(log);
                    return true;
                }
                faceLog.SetLog("人员下载人脸机-" + EmployeeName + ":开始执行下载逻辑");
                bool bIsSuccess = false;//操作是否成功
                this.Suspend = true;
                if (OaxCZKEM1 != null)
                {
                    zkemkeeper.CZKEMClass my_neweros = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    // Deletion runs before the photo, connection and enable checks, so a delete is
                    // tried even while bIsConnected is false; its result is returned as it is.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        faceLog.SetLog("人员下载人脸机-" + EmployeeName + ":执行删除指令");
                        bIsSuccess = my_neweros.SSR_DeleteEnrollData(iMachineNumber, EmployeeID.ToString(), 12);//删除所有的注册模板（人脸和指纹和密码）
                        Suspend = false;
                        if (!bIsSuccess)
                        {
                            string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK人脸识别机：删除用户失败");
                            mmediator.ShowLog(log);
                        }
                        return bIsSuccess;
                    }
                    faceLog.SetLog("人员下载人脸机-" + EmployeeName + ":执行新增或者修改指令");
                    // A person without a Base64 face is skipped with true, before the connection
                    // check.
                    if (string.IsNullOrEmpty(vEmp.PhotoBase64))
                    {
                        string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：人员无照片");
                        mmediator.ShowLog(log);
                        this.Suspend = false;
                        return true;
                    }

                    // Offline and disabled both return false, which ends the pull loop for this
                    // pass.
                    if (!bIsConnected)
                    {
                        string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：设备未连接");
                        mmediator.ShowLog(log);
                        this.Suspend = false;
                        return false;
                    }

                    if (!Enable)
                    {
                        string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK人脸识别机：设备未其启用");
                        mmediator.ShowLog(log);
                        this.Suspend = false;
                        return false;
                    }

                    int idwRole = 0;//用户权限（0表示普通，3:表示有管理权限）


                    if (vEmp.IsAdmin == 1)
                        idwRole = 3;

                    // The SDK takes the card number staged here into the following SSR_SetUserInfo
                    // call, so this call must stay before it.
                    my_neweros.SetStrCardNumber(vEmp.CardNo);

                    // With Is_zh_TC set to 1, the name's bytes in the system default code page are
                    // converted to Big5 and decoded back. Characters Big5 cannot hold come back as
                    // replacement characters in the name that is sent.
                    if (GlobalAPConfig.IsESD.DataModel.Is_zh_TC == 1)
                    {
                        //验证机的中文码是记GBK,转繁体(C#默认采用的是Unicode编码)
                        string nametemp = vEmp.EmployeeName;
                        byte[] bytetemp = Encoding.Default.GetBytes(nametemp);
                        //这段代码主要是转换编码
                        byte[] destbytes = Encoding.Convert(Encoding.Default, Encoding.GetEncoding("Big5"), bytetemp);
                        string struserName = Encoding.GetEncoding("Big5").GetString(destbytes);
                        bIsSuccess = my_neweros.SSR_SetUserInfo(iMachineNumber, EmployeeID.ToString(), struserName.ToString(), APExternal.ToString(vEmp.pin, ""), idwRole, true);
                    }
                    else
                    {
                        bIsSuccess = my_neweros.SSR_SetUserInfo(iMachineNumber, EmployeeID.ToString(), vEmp.EmployeeName, APExternal.ToString(vEmp.pin, ""), idwRole, true);
                    }
                    // A failed user write clears bIsConnected so a later OnlineCheck pass
                    // reconnects, but it returns true so the loop moves on to the next command.
                    if (!bIsSuccess)
                    {
                        string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK人脸识别机-下载人员基础信息失败：请检查设备是否正常连接");
                        bIsConnected = false;
                        mmediator.ShowLog(log);
                        this.Suspend = false;
                        return true;
                    }
                    // Controller.Port values below 100 are sent as this user's verify mode through
                    // SetUserInfoEx; with larger values no verify mode is written.
                    if (Controller.Port < 100)
                    {
                        byte verifyFlag = 0;
                        bIsSuccess = my_neweros.SetUserInfoEx(iMachineNumber, EmployeeID, (int)Controller.Port, ref verifyFlag);
                        if (!bIsSuccess)
                        {
                            string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK人脸识别机-下载人员组合验证信息失败：请检查设备是否正常连接");
                            bIsConnected = false;
                            mmediator.ShowLog(log);
                            this.Suspend = false;
                            return true;
                        }
                    }

                    //照片下载
                    string destfilename = "verify_biophoto_9_" + EmployeeID.ToString() + ".jpg";//照片文件名

                    string path = GlobalData.empPhoto.SavePhoto(destfilename, vEmp.PhotoBase64);
                    bIsSuccess = my_neweros.SendUserFacePhoto(iMachineNumber, path);
                    if (!bIsSuccess)
                    {
                        int idwErrorCode = 0;
                        my_neweros.GetLastError(ref idwErrorCode);
                        // The SDK error code and file path go to DownloadFaceLog, while the
                        // on-screen log points at the photo; returning true keeps the loop going.
                        DownloadFaceLog.SetLog(String.Format("ZK_SendUserFacePhoto:路径-{0},设备返回错误码:{1}", path, idwErrorCode));
                        string log = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK人脸识别机-下载人员照片失败：请检查照片是否符合规范");
                        mmediator.ShowLog(log);
                        this.Suspend = false;
                        return true;
                    }

                    if (!bIsSuccess)
                    {
                        this.Suspend = false;
                        return true;
                    }
                    Thread.Sleep(10);

                    // Pacing after a completed person: a delay under 50 becomes 100 ms, so "30"
                    // waits 100 ms and "80" waits 80 ms.
                    int iDelay = APExternal.ToInt(delay, 0);
                    if (iDelay < 50)
                    {
                        iDelay = 100;
                    }
                    Thread.Sleep(iDelay);
                    Suspend = false;
                }
                else
                {
                    // Without the COM object nothing can be sent, so false ends the pull loop.
                    this.Suspend = false;
                    return false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception exx)
            {
                // An exception is logged through FaceLog, Suspend is cleared, and false ends the
                // pull loop.
                FaceLog.SetLog("AddCard:" + exx.Message);
                this.Suspend = false;
                return false;
            }
        }

        private string ToHexString(string cardno)
        {
            //十进制的卡号转换成十六进制  
            string carno = string.Empty;
            if (cardno != "")
            {
                ulong dwCardSerialNo = (ulong)Convert.ToInt64(cardno);
                byte[] bCardSerialNo = new byte[4];
                bCardSerialNo[0] = (byte)((dwCardSerialNo >> 24) & 0xFF);
                bCardSerialNo[1] = (byte)((dwCardSerialNo >> 16) & 0xFF);
                bCardSerialNo[2] = (byte)((dwCardSerialNo >> 8) & 0xFF);
                bCardSerialNo[3] = (byte)(dwCardSerialNo & 0xFF);
                dwCardSerialNo = ((dwCardSerialNo >> 24) & 0xFF) + ((dwCardSerialNo >> 16) & 0xFF) + ((dwCardSerialNo >> 8) & 0xFF) + (dwCardSerialNo & 0xFF);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 4; i++) sb.Append(bCardSerialNo[i].ToString("X2"));
                carno = sb.ToString();
            }
            return carno;
        }

        public override bool SetControl(RController Data)
        {
            if (!Data.Enable || DevCode == "")
            {
                return false;
            }
            int ret = -1;
            return ret == 0;
        }

        /// <summary>
        /// Door setup, time zones and clock sync report success without any SDK call.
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
        /// No door command is sent to this device; every door method, Opendoor included, reports
        /// false.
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

    /// <summary>
    /// Declares no members beyond an empty constructor.
    /// </summary>
    public class QueueOnEventS//人脸识别队列消息
    {
        public QueueOnEventS()
        {
        }
    }
}
