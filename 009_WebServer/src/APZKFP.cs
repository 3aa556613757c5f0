/*
 * Drives a single-door fingerprint terminal through the zkemkeeper COM object behind the
 * THardwareType interface. CreateSocket stores the controller record and queues OnlineCheck on the
 * thread pool. That loop connects to or probes the device under the Busy lock and reports the
 * online flag through onchange. While the device is online, the loop drains queued commands via
 * GetAckHeartPublic, which turns each command into an REmpDownload for AddCard. AddCard writes or
 * deletes the user and fingerprint templates under the same lock and sets Suspend so status
 * reports pause meanwhile. Disconnect sets Exit to end the loop, and the door, time-zone and
 * raw-event overrides return fixed values without device calls.
 */
using NorleVo;
using AcsSystem;
using AcsTcp;
using CmdClass;
using LJFace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.Threading;
using WebServer.ControllerDistribute.Model;
using WebServer.FaceCallBack;
namespace WebServer
{
    /// <summary>
    /// ZK指纹一体机控制器
    /// </summary>
    public partial class APZKFP : THardwareType
    {
        /// <summary>
        /// Device record set by CreateSocket; the polling loop and AddCard read its IP, Serial and
        /// Enable, so they depend on CreateSocket having run first.
        /// </summary>
        private RController Controller;
        /// <summary>
        /// Set only by Disconnect; OnlineCheck tests it at the top of each pass and leaves the loop
        /// once it is true.
        /// </summary>
        private bool Exit;
        public static object PublicHeartLock = new object();
        /// <summary>
        /// Holds the CZKEMClass created in the constructor, typed as object and cast back at each
        /// use; if creation threw it stays null and the device calls in OnlineCheck and AddCard are
        /// skipped.
        /// </summary>
        object OaxCZKEM1 = null;// 对象
        /// <summary>
        /// Reset, Restart and SetControl return false while this is empty.
        /// </summary>
        string DevCode = "";
        private Mediator mmediator = null;
        /// <summary>
        /// Serialises use of the SDK object between the connect/probe step of OnlineCheck and the
        /// write sequence in AddCard.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// True while AddCard is talking to the device; OnlineCheck skips its onchange status
        /// report while it is set.
        /// </summary>
        bool Suspend = false;
        int cardAndFace = 0;
        /// <summary>
        /// Milliseconds to wait after a successful user download; AddCard raises any parsed value
        /// below 50 to 100.
        /// </summary>
        string delay = ConfigurationManager.AppSettings["delay"] ?? "50";
        string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        #region 单台单门
        /// <summary>
        /// Sleep between OnlineCheck passes in milliseconds; CreateSocket raises anything below 500
        /// to 2000.
        /// </summary>
        private int heartbeatTime = 12000;
        /// <summary>
        /// Machine number passed to every SDK call on this device.
        /// </summary>
        int iMachineNumber = 1;
        // 连接状态
        bool bIsConnected = false;
        bool oneConnOK = false;
        bool isRegEvent = false;
        #endregion

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="onchange"></param>
        /// <param name="onalarm"></param>
        /// <param name="onreadcard"></param>
        public APZKFP(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            // A failure to create the COM object is swallowed and leaves OaxCZKEM1 null.
            try
            {

                zkemkeeper.CZKEMClass aa = new zkemkeeper.CZKEMClass();
                OaxCZKEM1 = aa;
                mmediator = mediator;
            }
            catch (Exception) { }
        }
        #endregion

        #region  事件
        // 原事件
        private void OnAttTransactionEx(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod,
            int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode)
        {

            // Device attendance callback: the user id, controller IP and event time go into a
            // Hashtable, which is serialised to JSON and queued on FaceCallBackHandle under the
            // "Zk" tag after the handler is started.
            FaceCallBackHandle.Start();
            Hashtable ht = new Hashtable();
            ht["ip"] = Controller.IP;
            ht["userid"] = EnrollNumber;
            // Parts are joined without zero padding, so Month 3, Day 7, Hour 9, Minute 5, Second 0
            // produce "-3-7 9:5:0" after the year.
            ht["time"] = Year.ToString() + "-" + Month.ToString() + "-" + Day.ToString() + " " + Hour.ToString() + ":" + Minute.ToString() + ":" + Second.ToString();
            FaceCallBackHandle.AddTask(APJson.ModelToJson(ht), "Zk");
        }
        #endregion

        // 获取门数
        /// <summary>
        /// 获取门数
        /// </summary>
        /// <returns></returns>
        public override byte GetDoorNumofControl()
        {
            // The terminal is always reported as a single door.
            return (byte)1;
        }

        /// <summary>
        /// 时区数
        /// </summary>
        /// <returns></returns>
        public override byte DoorTZNumOfController()
        {
            // Likewise a single time zone.
            return 1;
        }

        #region 事件处理
        // 心跳
        public override void HeartEventHandler(string serial, byte[] buffRX, int len, string remoteip, ITcp controllerTCPChanne)
        {

        }
        // 读卡
        public override void ReadCardEventHandler(string serial, byte[] buffRX, int len)
        {
        }
        // 报警
        public override void AlarmEventHandler(string serial, byte[] buffRX, int len)
        {
        }
        //显示控制事件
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
        #endregion

        # region 临时卡

        /// <summary>
        /// Temporary card status is not handled by this device; always false.
        /// </summary>
        public override bool SetCardStatus(string serial, UInt16 Index, byte status)
        {
            return false;
        }
        #endregion

        #region Socket 连接
        /// <summary>
        /// Only the record is stored and the polling loop queued; enabled and ondisconnect are not
        /// used, and each call queues one more loop.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            Controller = data;
            ThreadPool.QueueUserWorkItem(OnlineCheck);
        }
        // 上线检查
        private void OnlineCheck(object o)
        {
            // Any exception ends the current loop; after one interval a fresh OnlineCheck is
            // queued, whose counter starts at 10 so it checks the connection on its first pass.
            try
            {
                // Starts above 5 so the first pass checks at once. While online, a check sets it
                // to 0 and the following passes count it up to 6, so the device is checked every
                // 7th pass (84 s at 12000 ms). While offline, it is reset to 10 after every check,
                // so a reconnect is tried every other pass.
                int gTimeLastConnect = 10;
                bool tnlineOld = false;
                // Besides Exit, the loop also returns as soon as the controller is disabled.
                while (!Exit)
                {
                    if (!Controller.Enable)
                        return;
                    // 5秒 验证是否连接
                    if (gTimeLastConnect > 5)
                    {
                        lock (Busy)
                        {
                            gTimeLastConnect = 0;
                            if (OaxCZKEM1 != null)
                            {
                                zkemkeeper.CZKEMClass bb = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                                if (!bIsConnected)
                                {

                                    // Connects to the controller IP on port 4370; Controller.Port
                                    // is not used here.
                                    bIsConnected = bb.Connect_Net(Controller.IP, 4370);
                                    if (!bIsConnected)
                                    {
                                        string show = APExternal.SetShowString(DateTime.Now, Controller.IP, "ZK指纹一体机：请检查设备网络是否正常连接");
                                        mmediator.ShowLog(show, 0);

                                    }
                                    else
                                    {
                                        oneConnOK = false;
                                        // A fresh connection resets oneConnOK and binds the device
                                        // event handlers through BindEvent.
                                        BindEvent();
                                    }
                                }
                                else
                                {
                                    // 有网络通讯开关，检车有问题
                                    string szHostIP = "";
                                    // When already connected, reading the device IP back serves as
                                    // a liveness probe; an empty result marks the link down so the
                                    // next check reconnects.
                                    bb.GetDeviceIP(iMachineNumber, ref szHostIP);
                                    bIsConnected = szHostIP == "" ? false : true;
                                }
                            }
                            // Cached result that the passes between checks report without touching
                            // the device.
                            tnlineOld = bIsConnected;
                        }
                    }
                    else
                    {
                        gTimeLastConnect++;
                        if (!tnlineOld)
                            gTimeLastConnect = 10;
                    }
                    // The status event is skipped while AddCard has Suspend set, so a long
                    // download produces no online reports.
                    if (!Suspend)
                    {
                        RAcsEvent Event = new RAcsEvent();
                        Event.Online = tnlineOld;
                        Event.Serial = Controller.Serial;
                        onchange(0, Event, "EventHandler");
                    }
                    // 上线
                    if (tnlineOld)
                        GetAckHeartPublic();
                    // Online passes drain pending commands first, so a long queue stretches the
                    // time between passes.
                    Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception) { Thread.Sleep(heartbeatTime); ThreadPool.QueueUserWorkItem(OnlineCheck); }
        }
        // 公共接口读取
        private void GetAckHeartPublic()
        {
            // Pulls queued commands for this serial one at a time. Each request carries the
            // previous command's ID and its outcome as 1 or 0, starting from ID 0 and status 0.
            // The loop ends when no command is returned or a write fails, waiting 100 ms between
            // commands.
            uint index = 0;
            byte status = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, index, status);
                if (pullcmd != null)
                {
                    bool ret = AddCard(pullcmd);
                    index = pullcmd.ID;
                    status = ret ? APExternal.ToByte(1) : APExternal.ToByte(0);
                    if (!ret)
                        return;
                }
                else
                    return;
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// 断开连接
        /// </summary>
        /// <param name="serial"></param>
        public override void Disconnect(string serial)
        {
            try
            {
                // Stops the polling loop before closing the device link; SDK exceptions are
                // ignored and the connected flag is cleared either way.
                Exit = true;
                // 断开
                if (OaxCZKEM1 != null)
                {
                    zkemkeeper.CZKEMClass bb = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    bb.Disconnect();
                }
            }
            catch (Exception) { }
            bIsConnected = false;
        }
        // 复位
        public override bool Reset(string serial)
        {
            if (!Controller.Enable || DevCode == "")
                return false;
            int ret = -1;
            lock (Busy)
            {
            }
            return ret == 0;
        }

        // 重启
        public override bool Restart(string serial)
        {
            if (!Controller.Enable || DevCode == "")
                return false;
            int ret = -1;
            lock (Busy)
            {
            }
            return ret == 0;
        }
        #endregion
        #region 人员信息
        //添加/修改人员卡
        public override bool AddCards(string serial, bool isLastRecord, UInt16 CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            // ZK指纹一体机直接发送，不需要将200条连续发送出去
            isSend = true;
            // CardIndex, isLastRecord and isLast play no part, and the called overload does not
            // use TZ or Status.
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// 应答心跳式公共方式写卡
        /// </summary>
        /// <param name="pullcmd"></param>
        /// <returns></returns>
        private bool AddCard(PullCmd pullcmd)
        {
            // CmdHex carries UTF-8 JSON whose Index, Name, CardNo, Status and photo keys fill the
            // download record.
            REmpDownload vEmp = new REmpDownload();
            byte[] bytes = pullcmd.CmdHex;
            string json = System.Text.Encoding.UTF8.GetString(bytes);
            Hashtable ht = APExternal.ToHashtable(json);
            // uint.Parse throws on a missing or non-numeric Index; nothing here catches it, so it
            // reaches OnlineCheck's handler.
            vEmp.EmployeeID = uint.Parse(ht["Index"].ToString());
            vEmp.EmployeeName = APExternal.ToString(ht["Name"], "");
            vEmp.CardNo = APExternal.ToString(ht["CardNo"], "");
            byte status = APExternal.ToByte(ht["Status"]);
            // Status 1 adds or updates the user and loads the photo as Base64; any other value
            // marks the user deleted and disabled, which sends AddCard down its delete branch.
            if (status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = APExternal.ToString(ht["photo"], "");
                vEmp.PhotoBase64 = APPhoto.GetFaceEmpPhotoBase64(vEmp.photo);
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
            vEmp.CardNo = "";
            // The overload ignores serial, TZ and Status, so null and 0 are passed.
            return AddCard(null, vEmp, null, 0);
        }
        // 添加/修改人员卡
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string ip = Controller.IP;
                int port = Controller.Port;
                bool Enable = Controller.Enable;
                int userId = 0;
                // The device user id comes from EmployeeCode parsed as an int (default 0) when so
                // configured, otherwise from EmployeeID.
                switch (GlobalAPConfig.Fingerprint.DataModel.FingerprintIdType)
                {
                    case "EmployeeID":
                        userId = (int)vEmp.EmployeeID;
                        break;
                    case "EmployeeCode":
                        userId = APExternal.ToInt(vEmp.EmployeeCode, 0);
                        break;
                    default:
                        userId = (int)vEmp.EmployeeID;
                        break;
                }
                // An id of 0 or below, including an EmployeeID above int.MaxValue that wraps
                // negative in the cast, is logged and returned as true, so GetAckHeartPublic
                // acknowledges it and moves on.
                if (userId <= 0)
                {
                    string show = APExternal.SetShowString(DateTime.Now, "编号：" + APExternal.ToString(vEmp.EmployeeCode, "") + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK指纹一体机：此人员的ID异常,请检查ID配置");
                    mmediator.ShowLog(show, 0);
                    return true;
                }
                string sname = vEmp.EmployeeName;
                string snumber = vEmp.CardNo;
                string scardnumber = vEmp.CardNo;
                string superrence = vEmp.photo;
                string sprivilege = "";
                // Not connected or not enabled returns false, which also ends the current
                // GetAckHeartPublic drain.
                if (!bIsConnected)
                {
                    string show = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK指纹一体机：设备未连接");
                    mmediator.ShowLog(show, 0);
                    return false;
                }
                if (!Enable)
                {
                    string show = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName + "，序列号：" + Controller.Serial, "ZK指纹一体机：设备未其启用");
                    mmediator.ShowLog(show, 0);
                    return false;
                }
                bool bIsSetSuccess = false;
                lock (Busy)
                {
                    // Pauses OnlineCheck's status reports for the whole device write.
                    Suspend = true;
                    if (OaxCZKEM1 == null)
                    {
                        return false;
                    }
                    zkemkeeper.CZKEMClass bb = OaxCZKEM1 as zkemkeeper.CZKEMClass;
                    // 删除
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        // Deleted or disabled users are removed by id; the outcome is only logged
                        // and true is returned in both cases.
                        bIsSetSuccess = bb.SSR_DeleteEnrollData(iMachineNumber, userId.ToString(), 12);
                        Suspend = false;
                        if (!bIsSetSuccess)
                        {
                            mmediator.ShowLog(APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机：删除用户失败"), 0);
                        }
                        else
                        {
                            mmediator.ShowLog(APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机：删除用户成功"), 0);
                        }
                        return true;
                    }
                    // 下载
                    List<Hashtable> listht = MemoryTBHandle.Fingerprint.QueryOneEmpFP(int.Parse(vEmp.EmployeeID.ToString()));
                    int sPermissions = 0;
                    if (vEmp.IsAdmin == 1)
                        sPermissions = 3;
                    else
                        sPermissions = 0;
                    // The card number is staged on the SDK object immediately before
                    // SSR_SetUserInfo for this user.
                    bb.SetStrCardNumber(vEmp.CardNo);
                    // IsAdmin 1 gives privilege 3 and anything else 0; the final true writes the
                    // user as enabled.
                    bIsSetSuccess = bb.SSR_SetUserInfo(iMachineNumber, userId.ToString(), vEmp.EmployeeName, APExternal.ToString(vEmp.pin, ""), sPermissions, true);
                    if (!bIsSetSuccess)
                    {
                        string show = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK指纹一体机-下载人员基础信息失败：请检查设备是否正常连接");
                        // A failed base-info write is treated as a lost link: bIsConnected is
                        // cleared so the next check reconnects, and false ends the drain loop.
                        bIsConnected = false;
                        mmediator.ShowLog(show, 0);
                        Suspend = false;
                        return false;
                    }
                    // With no stored templates the base record stays on the device and true is
                    // returned.
                    if (listht == null || listht.Count == 0)
                    {
                        string show = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, "ZK指纹一体机-下载人员失败：人员指纹不存在");
                        mmediator.ShowLog(show, 0);
                        Suspend = false;
                        return true;
                    }
                    // Removes the user's existing templates before the new set is written; this
                    // result is overwritten by the loop below.
                    bIsSetSuccess = bb.SSR_DeleteEnrollData(iMachineNumber, userId.ToString(), 11);
                    foreach (Hashtable htt in listht)
                    {
                        int index = APExternal.ToInt(htt["FPIndex"], 0);
                        string FPData = APExternal.ToString(htt["Fingerprint"], "");
                        // Each template is written as a string under its FPIndex, 50 ms apart; a
                        // failure is logged and the loop carries on.
                        bIsSetSuccess = bb.SetUserTmpExStr(iMachineNumber, userId.ToString(), index, 0, FPData);
                        Thread.Sleep(50);
                        if (!bIsSetSuccess)
                        {
                            string show = APExternal.SetShowString(DateTime.Now, "卡号：" + vEmp.CardNo + " 名称：" + vEmp.EmployeeName, " ZK指纹一体机-下载人员指纹失败-指纹序号:" + index.ToString());
                            mmediator.ShowLog(show, 0);
                        }
                    }
                    // Only the last template's result counts: with three templates where the
                    // second fails and the third succeeds, true is returned.
                    if (!bIsSetSuccess)
                    {
                        Suspend = false;
                        return false;
                    }
                    Thread.Sleep(10);
                    // A delay setting of "30" becomes 100 ms and "80" stays 80 ms, on top of the
                    // 10 ms pause above.
                    int idelay = APExternal.ToInt(delay, 0);
                    if (idelay < 50)
                        idelay = 100;
                    Thread.Sleep(idelay);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned as true, so GetAckHeartPublic acknowledges
                // the command and continues.
                FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return true;
            }
        }

        /// <summary>
        /// Formats the low 32 bits of a decimal card number as 8 uppercase hex digits, high byte
        /// first: "305419896" gives "12345678", and an empty string gives an empty result.
        /// </summary>
        private string ToHexString(string cardno)
        {
            string hex = string.Empty;

            if (cardno != "")
            {
                UInt64 num = (UInt64)Convert.ToInt64(cardno);     //WG34数据转成 ulong
                byte[] arr = new byte[4];
                arr[0] = (byte)((num >> 24) & 0xFF);
                arr[1] = (byte)((num >> 16) & 0xFF);
                arr[2] = (byte)((num >> 8) & 0xFF);
                arr[3] = (byte)((num >> 0) & 0xFF);

                num = ((num >> 24) & 0xFF) +
                    ((num >> 16) & 0xFF) +
                    ((num >> 8) & 0xFF) +
                    ((num >> 0) & 0xFF);

                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < 4; i++)
                {
                    sb.Append(arr[i].ToString("X2"));
                }
                hex = sb.ToString();
            }

            return hex;
        }
        #endregion
        #region 控制

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="Data"></param>
        public override bool SetControl(RController Data)
        {
            if (!Data.Enable || DevCode == "")
                return false;
            int ret = -1;

            return ret == 0 ? true : false;
        }

        /// <summary>
        /// 设置门
        /// </summary>
        /// <param name="Data"></param>
        public override bool SetDoor(RController Data, RDoor door)
        {
            // Accepted as success without any device call.
            return true;

        }

        //添加时区
        public override bool AddTimeZone(string serial, byte Door, RDoorTZ tz)
        {
            return true;
        }
        /// <summary>
        /// 设置时间
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="datetime"></param>
        /// <returns></returns>
        public override bool SetTime(string serial, DateTime datetime)
        {
            return true;

        }
        //删除时区  
        public override bool DelTimeZone(string serial, byte Door)
        {
            return true;
        }
        #endregion

        #region 门操作
        /// <summary>
        ///   开门长开
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="doors"></param>
        public override bool OpenDoorsLong(RController Data, byte doors)
        {
            // Door, fire and alarm commands have no device action in this class and all return
            // false.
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

        /// <summary>
        /// 设置火警
        /// </summary>
        /// <param name="AClose"></param>
        /// <param name="ALong"></param>
        /// <returns></returns>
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
