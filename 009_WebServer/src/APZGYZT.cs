/*
 * Adapts a palm-vein reader, reached through YZTPalmVeinAPI, to the THardwareType controller
 * interface so the server can push employees and their palm templates to it. CreateSocket must run
 * first: it builds the log, the API client and the stored controller that every later call uses,
 * and registers OnlineCheck with the heartbeat scheduler. Each heartbeat reports online status
 * through onchange and, when the device answers, drains queued pull commands, turning each JSON
 * payload into an employee download. Downloads and deletions both go through AddCard, which holds
 * the Busy lock while talking to the device; door, time-zone and alarm operations return fixed
 * results.
 */
using AcsSystem;
using LJFace;
using Newtonsoft.Json;
using NPOI.Util;
using AcsTcp;
using TALSATOR;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Security.Policy;
using System.Text;
using System.Threading;
using WebServer.ControllerDistribute.Model;
using WebServer.DAL;
using WebServer.Model;
using WebServer.Controller;
using WebServer.HM001;
using System.Configuration;
using WebServer.YZTPalmVein;

namespace WebServer
{
    public class APZGYZT : THardwareType
    {
        /// <summary>
        /// Controller record captured in CreateSocket; AddCard reads its IP, port, Enable flag and
        /// Serial, so it is null until CreateSocket has run.
        /// </summary>
        private RController Controller;

        private bool Exit;
        ACSFaceLog Log;
        private Mediator mmediator = null;
        private YZTPalmVeinAPI aPI = null;
        /// <summary>
        /// Lock object taken around the device calls in AddCard, so concurrent callers (heartbeat
        /// pulls and AddCards) wait for each other.
        /// </summary>
        private object Busy = new object();

        public APZGYZT(Mediator mediator, OnStatusChange onchange,
            OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            mmediator = mediator;
        }

        /// <summary>
        /// Pause in milliseconds after each successful template upload, read from the delay app
        /// setting; AddCard replaces any value below 50 with 100.
        /// </summary>
        private string delay = System.Configuration.ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = System.Configuration.ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        private int heartbeatTime = 12000;

        /// <summary>
        /// Fixed to 1 for this device type, as is the door count below.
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
        /// The TCP event handlers are empty; status for this device comes from OnlineCheck polling.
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
        /// Opens no socket: it stores the controller, creates the log and API client keyed by its
        /// serial, then adds or removes the heartbeat task keyed by ControlID depending on the
        /// record's Enable flag.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            this.Log = new ACSFaceLog(data.Serial);
            aPI = new YZTPalmVeinAPI(data.Serial);
            this.Controller = data;

            if (data.Enable)
            {
                WebServer.Controller.FaceHeartbeatTask.AddTask(data.ControlID.ToString(), OnlineCheck);
            }
            else
            {
                WebServer.Controller.FaceHeartbeatTask.RemoveTask(data.ControlID.ToString());
            }
        }

        /// <summary>
        /// Heartbeat callback: asks the device whether it is online and publishes the answer as an
        /// RAcsEvent with code 0, then pulls queued commands only when the device answered.
        /// Exceptions are swallowed so they do not escape to the heartbeat task.
        /// </summary>
        private void OnlineCheck()
        {
            try
            {
                bool onlinecheck = false;
                onlinecheck = aPI.OnlineCheck();
                RAcsEvent revent = new RAcsEvent();
                revent.Online = onlinecheck;
                revent.Serial = this.Controller.Serial;
                this.onchange(0, revent, "EventHandler");

                if (onlinecheck)
                {
                    GetAckHeartPublic();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Drains the pull-command queue for this serial. Each call acknowledges the previous
        /// command by passing its ID and a status byte, and receives the next command or null,
        /// which ends the loop. Example: the first call sends ID 0 and status 0; if command 7 then
        /// downloads, the next call sends 7 and 1.
        /// </summary>
        private void GetAckHeartPublic()
        {

            /// <summary>
            /// 更新控制器id 向发布表推送最后记录id
            /// </summary>
            uint LastPullRecordID = 0;
            /// <summary>
            /// 0下载成功 1下载失败
            /// </summary>
            Byte Status = 0;
            while (true)
            {
                PullCmd pullcmd = ControllerPullCmdTask.GetAckHeartPublic(this.Controller.Serial, LastPullRecordID, Status);
                if (pullcmd != null)
                {
                    bool flag = AddCard(pullcmd);
                    LastPullRecordID = pullcmd.ID;
                    // Status is 1 when AddCard returned true and 0 otherwise; AddCard returns
                    // false only for a disabled controller or a failed delete, so missing
                    // templates and failed uploads are still acknowledged with 1.
                    Status = flag ? APExternal.ToByte(1) : APExternal.ToByte(0);
                    if (!flag)
                    {
                        // A failed command skips the 100 ms pause and is acknowledged on the very
                        // next call.
                        continue;
                    }
                }
                else
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Only sets the Exit flag.
        /// </summary>
        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        /// <summary>
        /// Clears the device by deleting every enrolled employee.
        /// </summary>
        public override bool Reset(string serial)
        {
            return aPI.DeleteAllEmp();
        }

        public override bool Restart(string serial)
        {
            return false;
        }

        /// <summary>
        /// Batch entry point: marks the record as sent and handles it as a single AddCard.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Builds an REmpDownload from a pull command whose CmdHex holds UTF-8 JSON with Index,
        /// Name, CardNo, Pin, Phone, Status and photo keys. EmpID is looked up from the in-memory
        /// employee table by Index, because AddCard queries the palm template by EmpID. Status 1
        /// means enable and attach the photo; any other value marks the employee deleted. Parse
        /// errors are logged and reported as success so the queue moves on.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            try
            {
                REmpDownload vemp = new REmpDownload();
                byte[] buff = pullcmd.CmdHex;
                string json = System.Text.Encoding.UTF8.GetString(buff);
                Hashtable ht = APExternal.ToHashtable(json);
                // uint.Parse throws when Index is missing or not a number, which lands in the
                // catch below.
                vemp.EmployeeID = uint.Parse(ht["Index"].ToString());
                vemp.EmpID = APExternal.ToString(MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(vemp.EmployeeID.ToString())?["EmpID"], "");
                vemp.EmployeeName = APExternal.ToString(ht["Name"], "");
                vemp.CardNo = APExternal.ToString(ht["CardNo"], "");
                vemp.pin = APExternal.ToString(ht["Pin"], "");
                vemp.phone = APExternal.ToString(ht["Phone"], "");
                byte status = APExternal.ToByte(ht["Status"]);
                if (status == 1)
                {
                    vemp.Deleted = false;
                    vemp.EmpEnable = true;
                    vemp.photo = APExternal.ToString(ht["photo"], "");
                    vemp.PhotoBase64 = String.IsNullOrEmpty(vemp.photo) ? "" : APPhoto.GetEmployeePhotoBase64(vemp.photo);
                }
                else
                {
                    vemp.Deleted = true;
                    vemp.EmpEnable = false;
                    vemp.photo = "";
                }
                return AddCard(null, vemp, null, 0);
            }
            catch (Exception ex)
            {
                this.Log.SetLog("YF拉指令下载-" + ex.ToString());
                return true;
            }
        }

        /// <summary>
        /// Sends one employee to the device, or removes it, using the controller stored by
        /// CreateSocket rather than the serial argument. Returns false only when the controller is
        /// disabled or a delete fails; upload failures, missing templates and exceptions are logged
        /// and still return true.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                this.Log.SetLog("YZT下载-名称:" + vEmp.EmployeeName + ",开始");
                string ip = this.Controller.IP;
                int port = this.Controller.Port;
                bool enabled = this.Controller.Enable;
                int EmployeeID = (int)vEmp.EmployeeID;
                string EmployeeName = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;
                // The card number doubles as the employee number passed to AddEmp.
                string empno = vEmp.CardNo;
                string strPhotoBase64 = vEmp.photo;
                string reson = "";
                string fingerprint = "";

                bool bSupportWs = true;

                // A non-null TZ enables the employee only if some entry equals 1; for example {0,
                // 2} disables it, so it is deleted below, while a null TZ, as from pull commands,
                // leaves EmpEnable as is.
                if (TZ != null)
                {
                    bSupportWs = false;
                    foreach (byte t in TZ)
                    {
                        if (t == 1)
                        {
                            bSupportWs = true;
                            break;
                        }
                    }
                }
                if (!bSupportWs)
                {
                    vEmp.EmpEnable = false;
                }

                // Enable is the configured flag, not a live check; a disabled controller is logged
                // as not online and the call fails without touching the device.
                if (!enabled)
                {
                    string strShowlog1 = APExternal.SetShowString(DateTime.Now,
                    WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                    + " ：" + vEmp.EmployeeName + "，"
                    + WebServer.Controller.FaceLan.lan_Serial + "：" + this.Controller.Serial, "device is not online");
                    mmediator.ShowLog(strShowlog1, 0);
                    this.Log.SetLog(strShowlog1);
                    return false;
                }

                bool bret = false;

                lock (Busy)
                {
                    // Deleted and disabled employees are removed by EmployeeID, and the delete
                    // result is what the caller sees.
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        bret = aPI.DeleteEmp(new string[] { vEmp.EmployeeID.ToString() });
                        if (!bret)
                        {

                            string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                + "：" + vEmp.EmployeeName, aPI.LastError);
                            mmediator.ShowLog(strShowlog1, 0);
                            this.Log.SetLog(strShowlog1);
                        }
                        return bret;
                    }



                    // Templates are stored as a JSON string array in Palm_vein_template; only the
                    // first row returned for the EmpID is used.
                    DataTable dt = DALPalmVein.QueryOnePalmVein(vEmp.EmpID);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string templatedata = dt.Rows[0]["Palm_vein_template"].ToString();
                        string[] arr = APExternal.JsonToModel<string[]>(templatedata);
                        
                        bret = aPI.AddEmp(EmployeeID.ToString(), vEmp.EmployeeCode, EmployeeName, empno, arr);
                        if (!bret)
                        {
                            string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                    + "：" + vEmp.EmployeeName, "YZT："+ aPI.LastError);
                            this.Log.SetLog(strShowlog1);
                            mmediator.ShowLog(strShowlog1, 0);
                            return true;
                        }
                    }
                    else
                    {
                        string strShowlog1 = APExternal.SetShowString(DateTime.Now, WebServer.Controller.FaceLan.lan_CardNo + "：" + vEmp.CardNo + WebServer.Controller.FaceLan.lan_EmpName
                                    + "：" + vEmp.EmployeeName, "No template");
                        this.Log.SetLog(strShowlog1);
                        mmediator.ShowLog(strShowlog1, 0);
                        return true;
                    }

                    if (!bret)
                    {
                        return true;
                    }
                    this.Log.SetLog("YZT下载-名称:" + vEmp.EmployeeName + ",下载完成");
                    // Paces successive uploads: a delay below 50, such as 30, becomes 100 ms,
                    // while 80 stays 80.
                    int t = APExternal.ToInt(delay, 0);
                    if (t < 50)
                        t = 100;
                    System.Threading.Thread.Sleep(t);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged through FaceLog and reported as success.
                FaceLog.SetLog("AddCard:" + ex.Message);
                return true;
            }

        }

        /// <summary>
        /// flag is fixed at -1, so this always returns false.
        /// </summary>
        public override bool SetControl(RController Data)
        {
            int flag = -1;
            if (flag == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Door, time-zone and clock settings report success without contacting the device, while
        /// the door and alarm commands below report failure.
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

        public static object PublicHeartLock = new object();
    }
}
