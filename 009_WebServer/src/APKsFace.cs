/*
 * Connects a face-recognition terminal, reached through the KsAPI client, to the THardwareType
 * controller interface. CreateSocket stores the controller record and, when it is enabled, starts
 * the KsAPI login task and registers OnlineCheck with FaceHeartbeatTask under the controller ID;
 * when it is disabled it removes that registration. Each OnlineCheck reports the device's online
 * state through onchange and, while the device is online, drains pending person commands through
 * GetAckHeartPublic, which turns each one into an REmpDownload for AddCard. AddCard, also reached
 * from AddCards, asks the device whether the person exists and then deletes, updates or adds under
 * the Busy lock. CreateSocket has to run first, because the other members read Controller, Log and
 * DevCode.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using WebServer.ControllerDistribute;
using WebServer.ControllerDistribute.Model;
using WebServer.Controller;
using WebServer.KsFace;

namespace WebServer
{
    /// <summary>
    /// 旷世人脸机通信类
    /// </summary>
    public class APKsFace : THardwareType
    {

        public static Object PublicHeartLock = new Object();
        /// <summary>
        /// One KsAPI client per instance, created in the constructor; every device call in this
        /// class goes through it, keyed by the controller IP.
        /// </summary>
        private KsAPI face = null;

        private Mediator mmediator = null;
        private string DevCode = "";
        RController Controller = null;
        /// <summary>
        /// AddCard locks on this object, so only one person lookup, delete, update or add runs
        /// against the device at a time.
        /// </summary>
        Object Busy = new Object();
        bool Exit = false;
        /// <summary>
        /// 休眠
        /// </summary>
        bool Suspend = false;
        ACSFaceLog Log = null;

        int cardAndFace = 0;//是否刷卡加刷脸模式  为0表示刷脸模式
        /// <summary>
        /// AddCard reads this setting as its post-write pause in milliseconds. Once converted, any
        /// value below 50 becomes 100: "30" gives 100 ms, and "200" stays 200 ms.
        /// </summary>
        string delay = ConfigurationManager.AppSettings["delay"] ?? "50";
        string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";

        /// <summary>
        /// 设备超时监测时间
        /// </summary>
        int heartbeatTime = 12000;

        /// <summary>
        /// Keeps the mediator for ShowLog output. The device client exists from construction, but
        /// no device is addressed until CreateSocket supplies the controller record.
        /// </summary>
        public APKsFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            face = new KsAPI();
            mmediator = mediator;

        }

        /// <summary>
        /// The terminal is modelled as a single door with one time-zone slot, so both counts are
        /// fixed at 1.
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
        /// Left empty because this device's online state comes from the polled OnlineCheck, not
        /// from incoming heartbeat packets.
        /// </summary>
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
        /// <summary>
        /// 扫二维码事件
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="buffRX"></param>
        /// <param name="len"></param>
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

        /// <summary>
        /// 设备连接
        /// </summary>
        /// <param name="data"></param>
        /// <param name="enabled"></param>
        /// <param name="ondisconnect"></param>
        public override void CreateSocket(RController data, bool enabled, AcsTcp.TOnDisconnect ondisconnect)
        {
            // Any interval below 500 ms is raised to 2000 ms; the default of 12000 passes
            // unchanged.
            if (heartbeatTime <500) { heartbeatTime = 2000; }
            // The per-serial log must exist before AddCard runs, since every failure path in
            // AddCard writes to it.
            Log = new ACSFaceLog(data.Serial);
            Controller = data;
            // A null serial becomes an empty DevCode, and SetControl then refuses to run.
            DevCode = data.Serial ?? "";

            if (data.Enable)
            {
                face.StartLoginTask(Controller.IP, Controller.Serial);
                // The registration is keyed by the ControlID string, so the RemoveTask call in the
                // disabled branch removes this same entry.
                FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        /// <summary>
        /// 在线检测
        /// </summary>
        private void OnlineCheck()
        {
            // Any exception raised during a poll is swallowed here. That includes a parse failure
            // in AddCard(PullCmd), so the heartbeat task never receives it.
            try
            {
                bool IsOnline1 = false;
                IsOnline1 = face.GetOnlineState(Controller.IP);
                RAcsEvent Data = new RAcsEvent();
                Data.Online = IsOnline1;
                Data.Serial = Controller.Serial;
                // The result of every poll is reported, offline included, so listeners see the
                // device go down as well as come up.
                onchange(0, Data, "EventHandler");
                if (IsOnline1)
                {
                    // Pending person commands are fetched only while the device answers, so
                    // nothing is taken from the queue for an unreachable terminal.
                    GetAckHeartPublic();
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Pulls queued commands one at a time. The first request passes index 0 and type 0. After
        /// each applied command, the next request passes that command's ID with type 1. For
        /// example, if IDs 5 and 6 are queued, the calls pass (0,0), then (5,1), then (6,1), and
        /// the loop stops when a call returns null. A false result from AddCard also stops the
        /// loop.
        /// </summary>
        private void GetAckHeartPublic()
        {
            uint index = 0;//下载记录的ID
            byte type = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, index, type);
                if (pullcmd == null)
                    break;
                // AddCard returns false only when the controller record is disabled or its
                // mediator log throws. Device-side failures still return true, so the loop moves
                // past them.
                if (AddCard(pullcmd))
                {
                    index = pullcmd.ID;
                    type = APExternal.ToByte(1);
                }
                else
                {
                    type = APExternal.ToByte(0);
                    break;
                }
                // The 100 ms pause separates consecutive pulls, on top of the delay AddCard
                // already applies after each write.
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 设备断开
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public override void Disconnect(string serial)
        {
            // Only sets the Exit flag. The FaceHeartbeatTask registration made in CreateSocket is
            // not removed here.
            Exit = true;
        }


        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public override bool Reset(string serial)
        {

            if (!Controller.Enable || DevCode == "")
            {
                return false;
            }
            int state = -1;
            lock (Busy)
            {
            }
            return (state == 0);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        public override bool Restart(string serial)
        {

            if (!Controller.Enable || DevCode == "")
            {
                return false;
            }
            int state = -1;
            lock (Busy)
            {
            }
            return (state == 0);
        }
        /// <summary>
        /// 添加人员
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="isLastRecord"></param>
        /// <param name="vEmp"></param>
        /// <param name="TZ"></param>
        /// <param name="Status"></param>
        /// <param name="isLast"></param>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            // isSend is always reported as true. CardIndex, isLastRecord, isLast and serial are
            // passed through or dropped, since AddCard works only from vEmp and the stored
            // controller.
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Parses a queued command whose payload is UTF-8 text that APExternal.ToHashtable turns
        /// into fields. A missing or non-numeric Index makes uint.Parse throw, and OnlineCheck
        /// catches that exception. Status 1 means add or update, and the photo file is loaded as
        /// Base64. Any other status marks the person for deletion.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload RVEmp = new REmpDownload();

            byte[] CmdHex = pullcmd.CmdHex;
            String ss = System.Text.Encoding.UTF8.GetString(CmdHex);
            Hashtable hashtable = APExternal.ToHashtable(ss);
            RVEmp.EmployeeID = uint.Parse(hashtable["Index"].ToString());
            RVEmp.EmployeeName = APExternal.ToString(hashtable["Name"], "");
            RVEmp.CardNo = APExternal.ToString(hashtable["CardNo"], "");
            byte status = APExternal.ToByte(hashtable["Status"]);
            if (status == 1)
            {
                RVEmp.Deleted = false;
                RVEmp.EmpEnable = true;
                RVEmp.photo = APExternal.ToString(hashtable["photo"], "");
                RVEmp.PhotoBase64 = AcsSystem.APPhoto.GetEmployeePhotoBase64(RVEmp.photo);
            }
            else
            {
                RVEmp.Deleted = true;
                RVEmp.EmpEnable = false;
                RVEmp.photo = "";
            }

            // The card number read above is cleared, so people from this path reach the device
            // with an empty card number.
            RVEmp.CardNo = "";
            // Only the REmpDownload fields reach the device. The null serial, the null TZ and
            // status 0 are not read by the overload below.
            return AddCard(null, RVEmp, null, 0);
        }
       
        /// <summary>
        /// Upserts or removes one person on the device. It returns false only when the controller
        /// is disabled. Device refusals and exceptions are logged and still return true, so a bulk
        /// download carries on past them.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string IP = this.Controller.IP;
                int port = this.Controller.Port;
                bool enable = this.Controller.Enable;
                int cardno = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string code = vEmp.CardNo;
                string cardnum = vEmp.CardNo;
                string photo = vEmp.photo;
                string message = "";
                if (!enable)
                {
                    string str = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + FaceLan.lan_Serial + "：" + this.Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(str);
                    Log.SetLog(str);
                    return false;
                }
                bool RState = false;
                lock (Busy)
                {
                    Suspend = true;
                    // The existence check decides the branch: an existing person is updated or
                    // deleted, and a missing person is added. A delete request for a missing
                    // person is only logged.
                    bool state = face.GetEmp(IP, vEmp.EmployeeID.ToString(), ref message);
                    // A person marked deleted and a person marked disabled are both removed from
                    // the device.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        if (state)
                        {
                            RState = face.DeleteEmp(IP, vEmp.EmployeeID.ToString(), ref message);
                            Suspend = false;

                            if (!RState)
                            {
                                string str = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, message);
                                mmediator.ShowLog(str);
                                Log.SetLog(str);
                            }
                        }
                        else
                        {
                            string str = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip8);
                            mmediator.ShowLog(str);
                            Log.SetLog(str);
                        }

                        return true;
                    }

                    // The device receives the Base64 image, not the photo path read into photo
                    // earlier.
                    photo = vEmp.PhotoBase64;
                    if (state)//修改
                    {

                        RState = face.UpdateEmp(IP, cardno.ToString(), cardnum, name, photo, ref message);
                        if (!RState)
                        {
                            string str = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip7 + "：" + message);
                            mmediator.ShowLog(str);
                            Log.SetLog(str);
                            Suspend = false;
                            return true;
                        }
                    }
                    else
                    {
                        RState = face.AddEmp(IP, cardno.ToString(), cardnum, name, photo, ref message);
                        if (!RState)
                        {
                            string str = APExternal.SetShowString(DateTime.Now, FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + message);
                            mmediator.ShowLog(str);

                            Log.SetLog(str);
                            Suspend = false;
                            return true;
                        }
                    }

                    if (!RState)
                    {
                        Log.SetLog("下载人员失败 提前结束：" + vEmp.CardNo + " " + vEmp.EmployeeName);
                        Suspend = false;
                        return true;
                    }

                    // After a successful write, the method waits 10 ms plus the configured delay
                    // while still holding Busy. With the default "50", the next write waits at
                    // least 60 ms.
                    Thread.Sleep(10);
                    int delaytime = APExternal.ToInt(delay, 0);
                    if (delaytime < 50) delaytime = 100;
                    Thread.Sleep(delaytime);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ee)
            {
                // Exceptions go to the shared face log rather than this device's Log.
                LJFace.FaceLog.SetLog("AddCard:" + ee.Message);
                Suspend = false;
                return true;
            }

        }

        /// <summary>
        /// Formats a decimal card number as eight hex digits covering its low 32 bits, most
        /// significant byte first. For example, "305419896" (0x12345678) gives "12345678". An empty
        /// string gives an empty result, and non-numeric text makes Convert.ToInt64 throw.
        /// </summary>
        private string ToHexString(string cardno)
        {
            string cardhex = string.Empty;
            if (cardno != "")
            {
                ulong inc = (ulong)Convert.ToInt64(cardno);
                byte[] card = new byte[4];
                card[0] = (byte)((inc >> 24) & 0xff);
                card[1] = (byte)((inc >> 16) & 0xff);
                card[2] = (byte)((inc >> 8) & 0xff);
                card[3] = (byte)((inc) & 0xff);

                inc = ((inc >> 24) & 0xff) + ((inc >> 16) & 0xff) + ((inc >> 8) & 0xff) + (inc & 0xff);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < 4; i++) sb.Append(card[i].ToString("X2"));
                cardhex = sb.ToString();
            }
            return cardhex;
        }

        /// <summary>
        /// 设置控制
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public override bool SetControl(RController Data)
        {
            if (!Data.Enable || DevCode == "")
            {
                return false;
            }
            int state = -1;
            string message = "";
            bool RState = face.SetApi(Data.IP, ref message);
            if (!RState)
            {
                string str = APExternal.SetShowString(DateTime.Now, "旷世人脸机", " 人脸识别仪-设置回调参数失败：" + message);
                mmediator.ShowLog(str);
            }
            return RState;
        }

        /// <summary>
        /// 设置门参数
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="door"></param>
        /// <returns></returns>
        public override bool SetDoor(RController Data, RDoor door)
        {
            // Door, time-zone and clock settings report success without contacting the device.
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
        /// 设置门长开
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="doors"></param>
        /// <returns></returns>
        public override bool OpenDoorsLong(RController Data, byte doors)
        {
            // Long-open, close and lock requests report failure without contacting the device.
            return false;
        }

        /// <summary>
        /// 关闭门
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="doors"></param>
        /// <returns></returns>
        public override bool CloseDoors(RController Data, byte doors)
        {
            return false;
        }
        /// <summary>
        /// 设置门锁住锁或解锁
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="doors"></param>
        /// <param name="Lock"></param>
        /// <returns></returns>
        public override bool LockDoors(RController Data, byte doors, bool Lock)
        {
            return false;
        }




        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="doors"></param>
        /// <returns></returns>
        public override bool Opendoors(RController Data, byte doors)
        {
            return false;
        }

        #region

        /// <summary>
        /// 开门长时间
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Door"></param>
        /// <returns></returns>
        public override bool OpenDoorLong(RController Data, byte Door)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// 单门开门
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Door"></param>
        /// <returns></returns>
        public override bool Opendoor(RController Data, byte Door)
        {
            // Uses the IP from the Data argument, not the stored Controller, and ignores Door,
            // because the terminal drives a single door. Both outcomes are logged, and an
            // exception yields false.
            try
            {
                string message = "";
                bool RState = face.OpenDoor(Data.IP, ref message);
                if (RState)
                {
                    message = "开门成功";
                }
                else
                {
                    message = "开门失败：" + message;
                }
                string str = APExternal.SetShowString(DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪：" + message);
                mmediator.ShowLog(str);
                return RState;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Door"></param>
        /// <returns></returns>
        public override bool CloseDoor(RController Data, byte Door)
        {
            return false;
        }
        /// <summary>
        /// 锁定或解锁
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="Door"></param>
        /// <param name="Lock"></param>
        /// <returns></returns>
        public override bool LockDoor(RController Data, byte Door, bool Lock)
        {
            return false;
        }

        /// <summary>
        /// 设置消防
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="AClose"></param>
        /// <param name="ALong"></param>
        /// <returns></returns>
        public override bool SetFire(RController Data, bool AClose, bool ALong)
        {
            // Fire, alarm and card-status commands report failure without contacting the device.
            return false;
        }

        /// <summary>
        /// 设置报警
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="AClose"></param>
        /// <param name="ALong"></param>
        /// <returns></returns>
        public override bool SetAlarm(RController Data, bool AClose, bool ALong)
        {
            return false;
        }


        public override bool SetCardStatus(string serial, ushort Index, byte status)
        {
            return false;
        }
    }
}
