/*
 * Connects one face-recognition terminal, driven through YCAPI, to the THardwareType controller
 * interface. Personnel download and controller setup (record callback and clock sync) reach the
 * device; the door, alarm and time-zone overrides make no device call. CreateSocket builds the API
 * for the device's serial and key, then registers OnlineCheck with FaceHeartbeatTask under the
 * controller ID, or removes it when the controller is disabled. OnlineCheck polls the online
 * state, reports it through onchange, and drains pending pull commands with GetAckHeartPublic;
 * each command becomes an REmpDownload applied by AddCard. The Busy lock keeps queries and writes
 * apart, and Suspend holds back status reports during a write.
 */
using NorleVo;
using AcsTcp;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using WebServer.ControllerDistribute.Model;
using WebServer.YCFace;

namespace WebServer
{
    public class APYCFace : THardwareType
    {
        /// <summary>
        /// Created in CreateSocket from the device serial and key, so every device call depends on
        /// CreateSocket having run first.
        /// </summary>
        private YCAPI face;
        private RController Controller;
        /// <summary>
        /// Set by Disconnect; both loops in OnlineCheck test it, so polling stops at the next pass.
        /// </summary>
        private bool Exit;
        private ACSFaceLog Log;
        private Mediator mmediator = null;
        private int DevCode = 0;

        public static System.Object PublicHeartLock = new object();
        /// <summary>
        /// AddCard also holds this lock around device add and delete calls, so an online query
        /// never overlaps a download.
        /// </summary>
        private object Busy = new object();//在线检测锁
        /// <summary>
        /// True while AddCard holds Busy; OnlineCheck skips its status report for any pass that
        /// sees it set.
        /// </summary>
        private bool Suspend = false;
        private int cardAndFace = 0;
        /// <summary>
        /// Read once per instance from the application settings; AddCard parses it as the
        /// milliseconds to wait after a successful add.
        /// </summary>
        private string delay = (ConfigurationManager.AppSettings["delay"] ?? "50"); //下发间隔时间
        private string onlinecheck = (ConfigurationManager.AppSettings["onlinecheck"] ?? "1000"); //在线检测间隔时间
        /// <summary>
        /// Milliseconds slept between OnlineCheck passes.
        /// </summary>
        private int heartbeatTime = 12000;

        public APYCFace(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            mmediator = mediator;
        }

        public override byte DoorTZNumOfController()
        {
            return 1;
        }

        public override byte GetDoorNumofControl()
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

        /// <summary>
        /// Must come first, because it sets face, Log and Controller, which the other methods read.
        /// A heartbeat under 500 ms is raised to 5000 ms.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 5000;
            }
            this.face = new YCAPI(data.Serial, data.DeviceKey);
            this.Log = new ACSFaceLog(data.Serial);
            this.Controller = data;
            if (data.Enable)
            {
                // FaceHeartbeatTask decides when and on which thread OnlineCheck runs; here it is
                // only registered under the controller ID. A disabled controller has its entry
                // removed instead.
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        /// <summary>
        /// The outer loop restarts polling after an exception. The error is logged and the thread
        /// waits 10 s. Then count and online start over at 10 and false, so the next pass queries
        /// the device at once. Both loops end when Exit is set, and the method returns as soon as
        /// the controller is disabled.
        /// </summary>
        private void OnlineCheck()
        {
            while (!Exit)
            {
            try
            {
                int count = 10;
                bool online = false;
                while (!Exit)
                {
                    if (!this.Controller.Enable)
                    {
                        return;
                    }
                    // A query sets count to 0, and each later pass adds one, so while online the
                    // device is queried every seventh pass (about 84 s at 12000 ms). An offline
                    // answer forces count to 10, so the device is then queried every second pass.
                    if (count > 5)
                    {
                        lock (Busy)
                        {
                            count = 0;
                            online = face.GetOnlineState(this.Controller.IP); //获取设备在线状态
                        }
                    }
                    else
                    {
                        count++;
                        if (!online)
                        {
                            count = 10;
                        }
                    }

                    // The status is reported every pass, even when it repeats the last query's
                    // answer, unless a write holds Suspend.
                    if (!Suspend)
                    {
                        RAcsEvent eventTemp = new RAcsEvent();
                        eventTemp.Online = online;
                        eventTemp.Serial = this.Controller.Serial;
                        onchange(0, eventTemp, "EventHandler");
                    }

                    // Pending commands are drained only while online and outside Busy, so AddCard
                    // can take the lock for each one.
                    if (online)
                    {
                        GetAckHeartPublic();
                    }



                    Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception ex)
            {
                LJFace.FaceLog.SetLog("OnlineCheck:" + ex.Message);
                Thread.Sleep(10000);//没有连接上设备，无法发送心跳
            }
            }
        }

        /// <summary>
        /// 下发信息
        /// </summary>
        private void GetAckHeartPublic()
        {
            // Pulls commands for this controller one by one. Each request passes the ID just
            // handled and an ack of 1 on success; the first request sends 0 and 0. Draining stops
            // when nothing is returned or after a failed AddCard, whose ack is then not sent from
            // this loop.
            uint index = 0;
            byte ack = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, index, ack);
                if (pullcmd != null)
                {
                    var res = AddCard(pullcmd);
                    index = pullcmd.ID;
                    ack = res ? APExternal.ToByte(1) : APExternal.ToByte(0);
                    if (!res)
                    {
                        //无法添加数据，永远无法处理了，退出
                        return;
                    }
                }
                else
                {
                    return;
                }
                // Spaces pulls 100 ms apart, in addition to AddCard's own delay.
                Thread.Sleep(100);
            }
        }

        public override void Disconnect(string serial)
        {
            // Only stops polling; FaceHeartbeatTask's entry is removed elsewhere, in CreateSocket
            // when the controller is disabled.
            Exit = true;
        }

        public override bool Reset(string serial)
        {
            if (!Controller.Enable || (DevCode == 0))
            {
                return false;
            }

            int code = -1;
            lock (Busy)
            {
            }

            return (code == 0);
        }

        public override bool Restart(string serial)
        {
            return false;
        }

        /// <summary>
        /// Marks the record as sent and forwards it to AddCard; CardIndex, isLastRecord and isLast
        /// play no part in the result.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Decodes one pull command from UTF-8 text into a Hashtable with the keys Index, Name,
        /// CardNo, Status and photo. An Index that is missing or not a number makes uint.Parse
        /// throw out of this method, and OnlineCheck's outer loop then logs the error and waits.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload employee = new REmpDownload();
            byte[] cmdHex = pullcmd.CmdHex;
            string strCmd = System.Text.Encoding.UTF8.GetString(cmdHex);
            Hashtable valuesh = APExternal.ToHashtable(strCmd);

            employee.EmployeeID = uint.Parse(valuesh["Index"].ToString());//员工id
            employee.EmployeeName = APExternal.ToString(valuesh["Name"], "");//员工姓名
            employee.CardNo = APExternal.ToString(valuesh["CardNo"], "");//卡号
            byte data = APExternal.ToByte(valuesh["Status"]);//状态
            // The CardNo sent with the command is discarded. An add takes the number stored for
            // the employee in MemoryTBHandle, and a delete keeps it empty.
            employee.CardNo = "";
            // Status 1 adds or updates the person; any other status deletes them.
            if (data == 1)
            {
                employee.Deleted = false;
                employee.EmpEnable = true;
                employee.photo = APExternal.ToString(valuesh["photo"], "");//照片
                employee.PhotoBase64 = AcsSystem.APPhoto.GetEmployeePhotoBase64(employee.photo);//照片数据
                Hashtable htbl = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(employee.EmployeeID.ToString());
                if (htbl != null && htbl.Count > 0)
                {
                    employee.CardNo = APExternal.ToString(htbl["CardNo"], "");//卡号
                }
            }
            else
            {
                employee.Deleted = true;
                employee.EmpEnable = false;
                employee.photo = "";
            }
            // Passes TZ as null, so the time-zone test in AddCard keeps the employee enabled.
            return AddCard(null, employee, null, 0);
        }

        /// <summary>
        /// Returns false only when the controller is disabled, a delete fails, or an exception
        /// occurs. A device-rejected add still returns true.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string ip = this.Controller.IP;
                int port = this.Controller.Port;
                bool enable = this.Controller.Enable;
                int code = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string cardnumber = vEmp.CardNo;
                string photo = vEmp.photo;

                string errorreason = "";

                // The employee stays enabled when TZ is null or contains a byte equal to 1. For
                // example, {1,0} keeps them, while {0,0} or an empty array sends them down the
                // delete path below.
                bool tz = true;
                if (TZ != null )
                {
                    tz = false;
                    foreach (byte b in TZ)
                    {
                        if (b == 1)
                        {
                            tz = true;
                            break;
                        }
                    }
                }

                if (!tz)
                {
                    vEmp.EmpEnable = false;
                }

                //设备未启用
                if (!enable)
                {
                    string logInfo = APExternal.SetShowString(System.DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + WebServer.Controller.FaceLan.lan_Serial + "：" + this.Controller.Serial, WebServer.Controller.FaceLan.tip1);
                    mmediator.ShowLog(logInfo, 0);
                    Log.SetLog(logInfo);
                    return false;
                }

                bool result = false;
                // Busy keeps this write apart from online queries, and Suspend is cleared again on
                // each path out of the block and in the exception handler.
                lock (Busy)
                {
                    Suspend = true;
                    // The device result is returned for deletes, and both success and failure are
                    // written to the mediator and this controller's log.
                    if (vEmp.Deleted || !vEmp.EmpEnable)//删除人员
                    {
                        result = face.DeleteEmp(ip, code.ToString(), ref errorreason);
                        Suspend = false;
                        if (!result)
                        {
                            string logInfo = APExternal.SetShowString(System.DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, "Failed to delete face :" + errorreason);
                            mmediator.ShowLog(logInfo, 0);
                            Log.SetLog(logInfo);
                        }
                        else
                        {
                            string logInfo = APExternal.SetShowString(System.DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, "Successfully deleted face");
                            mmediator.ShowLog(logInfo, 0);
                            Log.SetLog(logInfo);
                        }
                        return result;
                    }

                    // The Base64 photo data is sent, not the photo field. If the device rejects
                    // the add, tip3 is logged and the method still returns true, so the pull loop
                    // acknowledges the command and continues.
                    photo = vEmp.PhotoBase64;
                    result = face.AddEmp(ip, code.ToString(), cardnumber, name, photo, ref errorreason);

                    if (!result)
                    {
                        string logInfo = APExternal.SetShowString(System.DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + errorreason);
                        mmediator.ShowLog(logInfo, 0);
                        Log.SetLog(logInfo);
                        Suspend = false;
                        return true;
                    }

                    //两次下发时间
                    Thread.Sleep(10);
                    // Waits after a successful add while still holding Busy. Values under 50 ms,
                    // including a setting ToInt turns into 0, become 100. For example, "30" gives
                    // 100, while the default "50" gives 50, plus the 10 ms sleep above.
                    int delayTime = APExternal.ToInt(delay, 0);
                    if (delayTime < 50) delayTime = 100;
                    Thread.Sleep(delayTime);

                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged to the shared LJFace.FaceLog, not to this controller's
                // Log.
                LJFace.FaceLog.SetLog("AddCard:" + ex.Message);
                Suspend = false;
                return false;
            }
        }

        /// <summary>
        /// Works only for an enabled controller. The callback step's message is shown but does not
        /// affect the result; only the clock sync decides the return value. errMsg is reset to
        /// "Success" before each call, so that text is shown unless the API writes its own.
        /// </summary>
        public override bool SetControl(RController Data)
        {
            if (!Data.Enable)
            {
                return false;
            }

            //设置识别回调的时候，一定要设置设备的时间
            string errMsg = "Success";
            face.SetRecordCallBackFace(Data.IP, ref errMsg);//设置识别回调

            mmediator.ShowLog(APExternal.SetShowString(System.DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪参数设置回调："+errMsg), 0);

            errMsg = "Success";
            bool res = face.SetDeviceTime(Data.IP, ref errMsg);
            mmediator.ShowLog(APExternal.SetShowString(System.DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪同步设备时间：" + errMsg), 0);

            return res;
        }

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

        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {
                string result = "未开发此功能";
                bool ret = false;
                if (ret)
                {
                    result = "开门成功";
                }
                else
                {
                    result = "开门失败：" + result;
                }
                string data = APExternal.SetShowString(System.DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪：" + result);
                mmediator.ShowLog(data, 0);
                return ret;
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
