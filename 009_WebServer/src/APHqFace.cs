/*
 * Drives a network face-recognition terminal through the HqAPI client in place of a packet-based
 * door controller, so most door, alarm and time-zone overrides return a fixed value. CreateSocket
 * starts a thread-pool loop that polls the device's online state, reports it through onchange and,
 * while the device is online, drains queued person commands via AddCard. AddCard adds, updates or
 * deletes one person on the device under the Busy lock and sets Suspend, which stops the polling
 * loop from reporting status during the transfer. Disconnect sets Exit to end the loop, and
 * DevCode, filled in by the online query, must be nonzero before Reset, Restart or SetControl go
 * past their first check.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Threading;
using NorleVo;
using AcsSystem;
using AcsTcp;
using LJFace;
using WebServer.Controller;
using WebServer.ControllerDistribute.Model;

namespace WebServer
{
    public class APHqFace : THardwareType
    {
        /// <summary>
        /// SDK client used for every device call; it is created once per instance in the
        /// constructor.
        /// </summary>
        private HqFace.HqAPI face;
        private RController Controller;
        private Mediator mmediator = null;
        /// <summary>
        /// Device code written by reference by GetOnlineState and then passed to every later device
        /// call; it stays 0 until the first online query has run.
        /// </summary>
        private int DevCode = 0;
        /// <summary>
        /// Set by Disconnect; OnlineCheck tests it at the top of each pass, so the loop ends within
        /// one heartbeat interval.
        /// </summary>
        private bool Exit;
        /// <summary>
        /// Lock that keeps the online query and the add, update or delete calls from reaching the
        /// device at the same time.
        /// </summary>
        private object Busy = new object();
        /// <summary>
        /// True while AddCard is talking to the device; OnlineCheck then skips its status event for
        /// that pass.
        /// </summary>
        private bool Suspend = false;
        private int cardAndFace = 0;
        private ACSFaceLog Log;
        /// <summary>
        /// Milliseconds to wait after a successful add or update; AddCard raises values under 50 to
        /// 100.
        /// </summary>
        private string delay = ConfigurationManager.AppSettings["delay"] ?? "50";
        private string onlinecheck = ConfigurationManager.AppSettings["onlinecheck"] ?? "1000";
        /// <summary>
        /// Interval in milliseconds between passes of the online-check loop.
        /// </summary>
        private int heartbeatTime = 12000;

        public APHqFace(Mediator mediator,
            OnStatusChange onchange,
            OnAlarm onalarm,
            OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {

            face = new HqFace.HqAPI();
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


        public static object PublicHeartLock = new object();


        /// <summary>
        /// Values under 500 ms are raised to 2000 ms; the default 12000 is left as it is. The
        /// controller record has to be stored before the loop is queued, because OnlineCheck reads
        /// Controller straight away.
        /// </summary>
        public override void CreateSocket(RController data, bool enabled, TOnDisconnect ondisconnect)
        {
            if (heartbeatTime < 500)
            {
                heartbeatTime = 2000;
            }

            Log = new ACSFaceLog(data.Serial);


            Controller = data;
            ThreadPool.QueueUserWorkItem(OnlineCheck);
        }


        /// <summary>
        /// Because count starts at 10, the first pass queries the device. After a successful query
        /// count drops to 0, so the next query comes 7 passes later; at 12000 ms that is once every
        /// 84 s. While the device is offline, every pass queries again. An exception ends this
        /// loop; after one interval a fresh loop is queued with the current count and result lost.
        /// </summary>
        private void OnlineCheck(object o)
        {
            try
            {
                int count = 10;
                bool result = false;
                while (!Exit)
                {
                    // A disabled controller ends the loop for good, with no final status event.
                    if (!Controller.Enable)
                    {
                        return;
                    }
                    if (count > 5)
                    {
                        lock (Busy)
                        {
                            count = 0;
              


                            result = face.GetOnlineState(Controller.IP, ref DevCode, Controller.Port + "");
                        }
                    }
                    else
                    {
                        count++;
                        // An offline result forces count back above 5, so the device is queried
                        // again on the next pass.
                        if (!result)
                        {
                            count = 10;
                        }
                    }
                    // Each pass reports the last known state, even when no query ran during that
                    // pass.
                    if (!Suspend)
                    {
                        RAcsEvent evt = new RAcsEvent();
                        evt.Online = result;
                        evt.Serial = Controller.Serial;
                        onchange(0, evt, "EventHandler");
                    }
                    if (result)
                    {
                        GetAckHeartPublic();
                    }
                    Thread.Sleep(heartbeatTime);
                }
            }
            catch (Exception)
            {
                Thread.Sleep(heartbeatTime);
                ThreadPool.QueueUserWorkItem(OnlineCheck);
            }
        }

        /// <summary>
        /// Pulls the queued person commands for this serial one at a time. Each request carries the
        /// ID of the last command handled and its outcome, with 1 for success and 0 for failure, so
        /// the queue can acknowledge it. The loop stops when no command is returned or when one
        /// fails; the failed result is not sent back until the next call.
        /// </summary>
        private void GetAckHeartPublic()
        {
            uint index = 0;
            byte result = 0;
            while (true)
            {
                PullCmd data = ControllerPullCmdTask.GetAckHeartPublic(Controller.Serial, index, result);
                if (data != null)
                {
                    bool res = AddCard(data);
                    index = data.ID;
                    result = res ? 1.ToByte() : 0.ToByte();
                    if (!res)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Turns one pulled command into a download record. The payload is decoded as UTF-8 and
        /// read as key/value pairs. A Status of 1 adds or updates the person; any other value
        /// deletes them. A missing or non-numeric Index makes uint.Parse throw, and that exception
        /// ends the current OnlineCheck loop.
        /// </summary>
        private bool AddCard(PullCmd pullcmd)
        {
            REmpDownload vEmp = new REmpDownload();
            byte[] result = pullcmd.CmdHex;
            string item = Encoding.UTF8.GetString(result);
            Hashtable info = item.ToHashtable();

            vEmp.EmployeeID = uint.Parse(info["Index"] + "");
            vEmp.EmployeeName = info["Name"].ToString("");
            vEmp.CardNo = info["CardNo"].ToString("");
            byte Status = info["Status"].ToByte();
            // The card number from the payload is dropped here; for additions it is taken from the
            // local employee table instead, and it stays empty if that lookup finds nothing.
            vEmp.CardNo = "";
            if (Status == 1)
            {
                vEmp.Deleted = false;
                vEmp.EmpEnable = true;
                vEmp.photo = info["photo"].ToString("");
                vEmp.PhotoBase64 = vEmp.photo.GetEmployeePhotoBase64();

                Hashtable emp = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(vEmp.EmployeeID.ToString());
                if (emp != null && emp.Count > 0)
                {
                    vEmp.CardNo = emp["CardNo"].ToString("");
                }
            }
            else
            {
                vEmp.Deleted = true;
                vEmp.EmpEnable = false;
                vEmp.photo = "";

            }
            return AddCard(null, vEmp, null, 0);
        }


        /// <summary>
        /// Sends each record at once rather than batching, so isSend is always set to true.
        /// </summary>
        public override bool AddCards(string serial, bool isLastRecord, ushort CardIndex, REmpDownload vEmp, byte[] TZ, byte Status, ref bool isSend, bool isLast = false)
        {
            isSend = true;
            return AddCard(serial, vEmp, TZ, Status);
        }

        /// <summary>
        /// Uses the device address, port and enable flag of the stored Controller; the serial
        /// argument is not used. A result of true means the record is handled, including the case
        /// where no photo exists, so the pull loop in GetAckHeartPublic moves on to the next
        /// command.
        /// </summary>
        public override bool AddCard(string serial, REmpDownload vEmp, byte[] TZ, byte Status)
        {
            try
            {
                string ip = Controller.IP;
                int port = Controller.Port;
                bool enable = Controller.Enable;
                int id = (int)vEmp.EmployeeID;
                string name = vEmp.EmployeeName;
                string cardno = vEmp.CardNo;
                string cardNo1 = vEmp.CardNo;
                string photo = vEmp.photo;
                string  errorMsg = "";
                bool hasTZ = true;
                bool result;
                // When time zones are given and none of them is 1, the person is treated as
                // disabled and falls through to the delete path below. A null TZ leaves the
                // person's enabled state unchanged.
                if (TZ != null)
                {
                    hasTZ = false;
                    foreach (byte t in TZ)
                    {
                        if (t == 1)
                        {
                            hasTZ = true;
                            break;
                        }
                    }
                }
                if (!hasTZ)
                {
                    vEmp.EmpEnable = false;
                }
                if (!enable)
                {
                    string msg = DateTime.Now.SetShowString(FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + " ：" + vEmp.EmployeeName + "，" + FaceLan.lan_Serial + "：" + Controller.Serial, FaceLan.tip1);
                    mmediator.ShowLog(msg, 0);
                    Log.SetLog(msg);
                    return false;
                }

                result = false;
                lock (Busy)
                {
                    // Suspend is cleared on every exit from the lock, including the exception
                    // handler, so status reporting in OnlineCheck resumes.
                    Suspend = true;
                    if (vEmp.Deleted || !vEmp.EmpEnable)
                    {
                        result = face.DeleteEmp(ip, id, DevCode, ref errorMsg, Controller.Port + "");

                        Suspend = false;
                        if (!result)
                        {
                            string msg = DateTime.Now.SetShowString(FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, "Failed to delete face :" + errorMsg.ToString());
                            mmediator.ShowLog(msg, 0);
                            Log.SetLog(msg);
                        }
                        else
                        {
                            string msg = DateTime.Now.SetShowString(FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, "Successfully deleted face");
                            mmediator.ShowLog(msg, 0);
                        }
                        return result;
                    }
                    photo = vEmp.PhotoBase64;
                    // A person with no photo cannot be enrolled; the case is logged and reported
                    // as success so that queue processing does not stall.
                    if (photo == "")
                    {
                        string msg = DateTime.Now.SetShowString(FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip2);
                        mmediator.ShowLog(msg, 0);
                        Log.SetLog(msg);
                        Suspend = false;
                        return true;
                    }
                    // Add is tried first, and Update is used when Add fails, e.g. because the ID
                    // already exists on the device; errorMsg then holds whichever call failed
                    // last.
                    result = face.AddEmp(ip, id, DevCode, cardno, name, photo, ref errorMsg, Controller.Port + "");
                    if (!result)
                    {
                        result = face.UpdateEmp(ip, id, DevCode, cardno, name, photo, ref errorMsg, Controller.Port + "");
                    }
                    if (!result)
                    {
                        string msg = DateTime.Now.SetShowString(FaceLan.lan_CardNo + "：" + vEmp.CardNo + FaceLan.lan_EmpName + "：" + vEmp.EmployeeName, FaceLan.tip3 + "：" + errorMsg);
                        mmediator.ShowLog(msg, 0);
                        Log.SetLog(msg);
                        Suspend = false;
                        return false;
                    }

                    if (!result)
                    {
                        Suspend = false;
                        return true;
                    }
                    Thread.Sleep(10);
                    // With the default "50" the pause is 10 + 50 ms; a setting of "30" or one that
                    // does not parse gives 10 + 100 ms. The pause happens inside the lock, which
                    // holds back the next device call.
                    int time = delay.ToInt(0);
                    if (time < 50) time = 100;

                    Thread.Sleep(time);

                    Suspend = false;
                }
                Suspend = false;
                return true;
            }
            catch (Exception e)
            {

                FaceLog.SetLog("AddCard:" + e.Message);
                Suspend = false;
                return false;
            }

        }


        string ToHexString(string cardno)
        {
            string strresult = string.Empty;
            if (cardno != "")
            {

                ulong i = (ulong)Convert.ToInt64(cardno);
                byte[] bytes3 = new byte[4];
                bytes3[0] = (byte)((i >> 24) & 0xFF);
                bytes3[1] = (byte)((i >> 16) & 0xFF);
                bytes3[2] = (byte)((i >> 8) & 0xFF);
                bytes3[3] = (byte)(i & 0xFF);
                i = ((i >> 24) & 0xFF) + ((i >> 16) & 0xFF) + ((i >> 8) & 0xFF) + (i & 0xFF);
                StringBuilder hexadecimalstring = new StringBuilder();
                for (int j = 0; j < 4; j++)
                    hexadecimalstring.Append(bytes3[j].ToString("X2"));

                strresult = hexadecimalstring.ToString();

            }

            return strresult;
        }

        public override bool Reset(string serial)
        {
            if (!Controller.Enable || DevCode == 0)
            {
                return false;
            }
            int result = -1;
            lock (Busy)
            {
            }
            return result == 0;
        }


        public override bool Restart(string serial)
        {
            if (!Controller.Enable || DevCode == 0)
            {
                return false;
            }
            int result = -1;
            lock (Busy)
            {
            }
            return result == 0;
        }

        /// <summary>
        /// Only ends the polling loop; no connection is closed here.
        /// </summary>
        public override void Disconnect(string serial)
        {
            Exit = true;
        }

        public override bool SetControl(RController Data)
        {
            if (!Data.Enable || DevCode == 0)
            {
                return false;
            }
            int result = -1;

            return result == 0;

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


        /// <summary>
        /// Sends the open command to the address in Data but with the port of the stored
        /// Controller. The outcome is written to the mediator log, and any exception returns false
        /// without being logged.
        /// </summary>
        public override bool Opendoor(RController Data, byte Door)
        {
            try
            {


                string msg = "";
                bool  result = false;



                result = face.OpenDoor(Data.IP, DevCode, ref msg, Controller.Port + "");
                if (result)
                {
                    msg = "开门成功";
                }
                else
                {
                    msg = "开门失败：" + msg;
                }

                string data = DateTime.Now.SetShowString("设备IP：" + Data.IP, " 人脸识别仪：" + msg);
                mmediator.ShowLog(data, 0);
                return result;
            }
            catch (Exception )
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
