/*
 * Connects a face recognition terminal, reached through MfdFace.MfdAPI, to the THardwareType
 * controller interface. CreateSocket stores the controller and a per-serial log, then registers
 * OnlineCheck with the shared FaceHeartbeatTask under the controller ID, or removes it when the
 * controller is disabled. On each run, OnlineCheck asks the device whether it is online and raises
 * a status event through onchange. While the device is online, it pulls queued commands one at a
 * time, decodes each into an REmpDownload and hands it to AddCard, which adds or deletes the
 * person and uploads the face under the Busy lock. CreateSocket has to run before OnlineCheck or
 * AddCard, because both read Controller and Log.
 */
using NorleVo;
using AcsSystem;
using AcsTcp;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Configuration;
using System.Text;
using System.Threading;

namespace WebServer
{
    public class APMfdFace : THardwareType
    {
        private MfdFace.MfdAPI face;
        private RController Controller;
        private bool Exit;
        private ACSFaceLog Log;
        private Mediator mmediator = null;
        private string DevCode = "";
        /// <summary>
        /// Serializes device writes on one instance; AddCard does all its device calls inside this
        /// lock, and Reset and Restart also take it.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// Raised while AddCard is pushing a person to the device.
        /// </summary>
        private bool Suspend = false;
        private int cardAndFace = 0;//考勤模式
        /// <summary>
        /// Pause in milliseconds after each completed person download, parsed in AddCard.
        /// </summary>
        private string delay = ConfigurationManager.AppSettings["delay"] ?? "50";//人数据下载延时
        private string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";  //心跳读取间隔时间(ms)

        private int heartbeatTime = 12000;

        public APMfdFace(Mediator mediator,
                       OnStatusChange onchange,
                       OnAlarm onalarm,
                       OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            face = new MfdFace.MfdAPI();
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

        /// <summary>
        /// The device is polled by OnlineCheck and fed through the pull queue, so these socket
        /// callbacks do nothing for this type.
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

        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            // Values below 500 ms are raised to 2000 ms; the field starts at 12000, so this
            // applies only if that value is changed.
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }
            Log = new ACSFaceLog(data.Serial);
            this.Controller = data;

            if (data.Enable)
            {
                // AddTask and RemoveTask use the same key, ControlID as text, so a later
                // CreateSocket with Enable false targets the polling registered by an earlier one.
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        private void OnlineCheck()
        {
            // Any exception from the device query, the status handler or a pulled command is
            // swallowed here and never reaches the heartbeat task.
            try
            {
                bool isOnline = false;
                // The status event below is raised on every run, whether the device answers online
                // or not.
                isOnline = face.GetOnlineState(this.Controller.IP);
                RAcsEvent Data = new RAcsEvent();
                Data.Online = isOnline;
                Data.Serial = Controller.Serial;
                OnStatusChange status = onchange;
                status((int)EmHRDType.hrdtControl, Data, "EventHandler");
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
        /// Drains the pull queue for this serial. Each call reports the ID of the command just
        /// handled, with 1 for success or 0 for failure, starting from (0, 0). For example, a first
        /// reply with ID 7 that AddCard accepts leads to the next call (7, 1). The loop ends on an
        /// empty reply or on the first failed command, and the next heartbeat starts again from (0,
        /// 0).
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
                    var b = AddCard(pullcmd);
                    indexCmd = pullcmd.ID;
                    Ret = b ? APExternal.ToByte(1) : APExternal.ToByte(0);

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
            Exit = true;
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

        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex
                            , REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            // Bulk downloads forward each person to AddCard and always report isSend as true;
            // AddCard does not use serial, TZ or Status.
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Turns one pulled command into an REmpDownload. CmdHex is read as UTF-8 text and parsed
        /// by APExternal.ToHashtable. A missing or non-numeric Index makes ToString or uint.Parse
        /// throw, which OnlineCheck catches. Status 1 means add or update, with the photo loaded as
        /// Base64; any other status marks the person for deletion.
        /// </summary>
        private bool AddCard(WebServer.ControllerDistribute.Model.PullCmd pullcmd)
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
                vEmp.PhotoBase64 = APPhoto.GetEmployeePhotoBase64(vEmp.photo);
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";
            }
            // The card number read above is cleared here, so people arriving through the pull
            // queue reach AddEmp with an empty card number.
            vEmp.CardNo = "";
            bool isRet = AddCard(null, vEmp, null, 0);
            return isRet;
        }

        /// <summary>
        /// Pushes one person and tells the pull loop whether to continue. It returns false for a
        /// disabled controller, a failed delete, a failed AddEmp or an exception. It returns true
        /// otherwise, including when the face upload fails or there is no face.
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
                // On a disabled controller the person is only logged with tip1 and counted as a
                // failure; nothing is sent.
                if (!Enable)
                {
                    string log = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + WebServer.Controller.FaceLan.lan_Serial + "：" + Controller.Serial, WebServer.Controller.FaceLan.tip1);
                    mmediator.ShowLog(log);
                    Log.SetLog(log);
                    return false;
                }
                bool bRet = false;
                lock (Busy)
                {
                    Suspend = true;
                    // Deleted or disabled people are removed by employee ID, and the result is
                    // returned as it is, so a failed delete stops the pull loop.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        bRet = face.DeleteEmp(IP, vEmp.EmployeeID.ToString(), ref Err);
                        Suspend = false;
                        if (!bRet)
                        {
                            string log = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, Err);
                            mmediator.ShowLog(log);
                            Log.SetLog(log);
                        }
                        return bRet;
                    }
                    // From here on, the face sent is the Base64 text, not the photo name held in
                    // photo up to this point.
                    photo = vEmp.PhotoBase64;
                    bRet = face.AddEmp(IP, EmployeeID.ToString(), cardno, EmployeeName, ref Err);
                    if (!bRet)
                    {
                        string log = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + Err);
                        mmediator.ShowLog(log);
                        Log.SetLog(log);
                        this.Suspend = false;
                        return false;
                    }
                    // With no Base64 face, deletePerson is called for this ID after AddEmp
                    // succeeded and tip2 is logged; the person still counts as handled.
                    if (photo == "")
                    {

                        face.deletePerson(IP, EmployeeID.ToString(), ref Err);
                        string log = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip2);
                        mmediator.ShowLog(log);
                        Log.SetLog(log);
                        return true;
                    }
                    if (!bRet)
                    {
                        Log.SetLog("下载人员失败 提前结束：" + vEmp.CardNo + " " + vEmp.EmployeeName);
                        this.Suspend = false;
                        return true;
                    }
                    Thread.Sleep(10);
                    // A failed AddFace is logged with the device error text but does not change
                    // the return value, so the queue carries on.
                    bRet = face.AddFace(IP, EmployeeID.ToString(), photo, true, ref Err);
                    Log.SetLog("下载结束：" + vEmp.CardNo + " " + vEmp.EmployeeName);
                    if (!bRet)
                    {
                        string log = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, WebServer.Controller.FaceLan.tip3 + "：" + Err);
                        mmediator.ShowLog(log);
                        Log.SetLog(log);
                    }

                    // Example: delay "30" gives 30, which is raised to 100 ms; "200" stays 200 ms;
                    // a value APExternal.ToInt turns into 0 also becomes 100.
                    int iDelay = APExternal.ToInt(delay, 0);
                    if (iDelay < 50) iDelay = 100;
                    Thread.Sleep(iDelay);
                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception exx)
            {
                // Exceptions go to LJFace.FaceLog rather than the per-controller Log; Suspend is
                // then cleared and false stops the pull loop.
                LJFace.FaceLog.SetLog("AddCard:" + exx.Message);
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
        /// Door setup, time zones and clock sync are accepted without contacting the device.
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
        /// Every door command except Opendoor reports false for this device.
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
        /// Sends an open-door command to Data.IP, the address passed in rather than the stored
        /// Controller, and logs whether it worked. An exception returns false without a log line.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {
                string err = "";
                bool bRet = face.OpenDoor(Data.IP, ref err);

                if (bRet)
                {
                    err = "开门成功";
                }
                else
                {
                    err = "开门失败：" + err;
                }

                string log = APExternal.SetShowString(DateTime.Now, "设备IP：" + Data.IP, " 人脸识别仪：" + err);
                mmediator.ShowLog(log);

                return bRet;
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

        public static object PublicHeartLock = new object();
    }
}
