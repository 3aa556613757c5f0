/*
 * Keeps a live view of every access controller and its doors. Start launches a background poller
 * that each second reads all hardware from the Mediator and builds a ControlData per controller
 * with its online flag, fire and alarm markers and door states, then publishes the list for
 * GetDoorData. The fire and alarm markers come from two dictionaries keyed by controller ID, which
 * SetAlarm fills and DeleteAlarm clears. The poller also compares each controller against
 * DControlStateData by serial and flags changed entries with IsUpdate. FireData, AlarmData and
 * DControlStateData are locked on themselves wherever they are touched here.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebServer.BaseTask.Model;
using WebServer.FaceCallBack;
using WebServer.ExternalData.Model;

namespace WebServer.ExternalData
{
    public class DoorDataHandle
    {
        #region 门禁实时状态
        /// <summary>
        /// Latest published controller list; the poller swaps in a whole new list on each pass, so
        /// readers of GetDoorData get a complete list rather than one being filled.
        /// </summary>
        private static ArrayList data = new ArrayList();
        /// <summary>
        /// State keyed by controller serial; the poller only updates entries that already exist,
        /// setting IsUpdate to 1 on any change and never clearing it.
        /// </summary>
        public static Dictionary<string, MControlStateData> DControlStateData = new Dictionary<string, MControlStateData>();//添加控制器状态数据
        public static Queue<MControlStateData> QControlStateDatas = new Queue<MControlStateData>();//添加控制器状态数据
        /// <summary>
        /// Latest fire event per controller ID; a newer one replaces the old one, and only
        /// DeleteAlarm removes it.
        /// </summary>
        private static Dictionary<int, Alarm> FireData = new Dictionary<int, Alarm>();
        /// <summary>
        /// The same arrangement for the other alarm types.
        /// </summary>
        private static Dictionary<int, Alarm> AlarmData = new Dictionary<int, Alarm>();

        //门禁状态参数
        //BYTE
        //1第一位for Door1 关/开
        //2第二位for Door2 关/开
        //4第三位for Door3 关/开
        //8第四位for Door4 关/开
        //16第五位forDoor1 上锁 / 解锁
        //32第六位forDoor2 上锁 / 解锁
        //64第七位for Door3 上锁 / 解锁
        //128第八位for Door4 上锁 / 解锁
        private static bool IsStart = false;
        #endregion

        public static void Start()
        {
            // Once the poller is running, later calls do nothing; nothing here sets IsStart back,
            // so the poller runs for the life of the process.
            if (!IsStart)
            {
                IsStart = true;
                Task.Factory.StartNew(() => {
                    QueryDoorDataTask(null);
                });
            }
        }

        /// <summary>
        /// Sorts the event: fireproof alarms go to FireData, the listed door and output alarms go
        /// to AlarmData, and any other type is dropped. Only the controller ID keys the entry, so
        /// the door and time kept are those of the latest event for that controller. Errors are
        /// logged, not thrown.
        /// </summary>
        public static void SetAlarm(int strControlID, int intDoor, int intEventType, DateTime deEventTime)
        {
            try
            {
                Alarm a = new Alarm();
                a.EventType = intEventType;
                a.EventDate = deEventTime;
                a.Door = intDoor;
                int m = 0;
                switch (intEventType)
                {
                    case (int)OpReportType.Alarm_Fireproof: m = 1; break;
                    case (int)OpReportType.Door_Alarm_Close:
                    case (int)OpReportType.Door_Illegal_Invasion:
                    case (int)OpReportType.Door_Passage_Timeout:
                    case (int)OpReportType.Door_Pushbutton_Unlock:
                    case (int)OpReportType.Door_Illegal_Locked:
                    case (int)OpReportType.Door_Long_Time_Locked:
                    case (int)OpReportType.Door_Duress_Alarm:
                    case (int)OpReportType.AlarmOutput:
                    case (int)OpReportType.Voltage_Reversed: m = 2; break;
                }
                if (m == 1)
                {
                    lock (FireData) FireData[strControlID] = a;
                }
                else if (m == 2)
                {
                    lock (AlarmData) AlarmData[strControlID] = a;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("SetAlarm:" + ex.Message);
            }
        }
        /// <summary>
        /// isFire picks the table: 1 clears the fire marker, 2 clears the alarm marker, and any
        /// other value does nothing.
        /// </summary>
        public static void DeleteAlarm(int strControlID, int isFire)
        {
            if (isFire == 1)
            {
                lock (FireData) FireData.Remove(strControlID);
            }
            else if (isFire == 2)
            {
                lock (AlarmData) AlarmData.Remove(strControlID);
            }
        }

        #region 数据获取

        /// <summary>
        /// Runs forever on the task from Start and takes one snapshot per second; after any
        /// exception it logs and pauses 60 seconds before the usual one-second wait.
        /// </summary>
        private static void QueryDoorDataTask(Object o)
        {

            while (true)
            {
                try
                {
                    Dictionary<int, APControl> controlDict = Mediator.GetMediator().GetAllHardware();
                    ArrayList temp = new ArrayList();
                    foreach (APControl apc in controlDict.Values)
                    {
                        ControlData controlData = new ControlData();
                        controlData.ID = apc.Data.ControlID;
                        controlData.Serial = apc.Data.Serial;
                        controlData.ControlName = apc.Data.Name;
                        controlData.Online = apc.Status.Online ? "1" : "0";
                        try
                        {
                            // Fire is locked before alarm here. A controller with no entry keeps
                            // the ControlData defaults for Fire and Alarm, and any failure here is
                            // swallowed so the doors are still read.
                            lock (FireData) lock (AlarmData)
                            {
                            if (FireData.ContainsKey(controlData.ID))
                            {
                                Alarm a = FireData[controlData.ID];
                                controlData.Fire = 1;
                                controlData.FireDate = a.EventDate.ToString(AcsSystem.AcsTime.TimeLongFormat);
                            }
                            if (AlarmData.ContainsKey(controlData.ID))
                            {
                                Alarm a = AlarmData[controlData.ID];
                                controlData.Alarm = 1;
                                controlData.AlarmDate = a.EventDate.ToString(AcsSystem.AcsTime.TimeLongFormat);
                            }
                            }
                        }
                        catch
                        {

                        }
                        // GetDoorList builds the door rows from the status byte and the online
                        // flag; the state and lock bits of each row are then decoded by
                        // SetDoorStatus.
                        List<Hashtable> list = apc.GetDoorList(apc.Status.DoorStatus, apc.Status.Online);
                        foreach (Hashtable ht in list)
                        {
                            DoorData dd = new DoorData();
                            dd.DoorNumber = APExternal.ToInt(ht["DoorAddress"], 0);
                            dd.DoorName = APExternal.ToString(ht["DoorName"], "");
                            SetDoorStatus(dd, apc.Status.DoorStatus);
                            controlData.DoorData.Add(dd);
                        }
                        lock (DControlStateData)
                        {
                            // Only serials already in DControlStateData are compared; other
                            // controllers are skipped at this step, though their ControlData is
                            // still published.
                            if (DControlStateData.ContainsKey(controlData.Serial))
                            {
                                MControlStateData dcsd = DControlStateData[controlData.Serial];
                                // ControlData holds Online as the text "1" or "0", hence the parse
                                // before comparing.
                                if (dcsd.Online != int.Parse(controlData.Online))
                                {
                                    dcsd.Online = int.Parse(controlData.Online);
                                    dcsd.IsUpdate = 1;
                                }
                                if (dcsd.Fire != controlData.Fire)
                                {
                                    dcsd.Fire = controlData.Fire;
                                    dcsd.FireDate = controlData.FireDate;
                                    dcsd.IsUpdate = 1;
                                }
                                if (dcsd.Alarm != controlData.Alarm)
                                {
                                    dcsd.Alarm = controlData.Alarm;
                                    dcsd.AlarmDate = controlData.AlarmDate;
                                    dcsd.IsUpdate = 1;
                                }
                                // A changed door count replaces the whole list. Otherwise doors
                                // are matched by DoorNumber and their state and lock are copied
                                // one by one, and doors missing from the new list are left as they
                                // were.
                                if (dcsd.DoorData.Count != controlData.DoorData.Count)
                                {
                                    dcsd.DoorData = controlData.DoorData;
                                    dcsd.IsUpdate = 1;
                                }
                                else
                                {
                                    foreach (DoorData olddd in dcsd.DoorData)
                                    {
                                        DoorData dd = controlData.DoorData.Where(t => t.DoorNumber == olddd.DoorNumber).FirstOrDefault();
                                        if (dd != null)
                                        {
                                            if (olddd.DoorState != dd.DoorState)
                                            {
                                                olddd.DoorState = dd.DoorState;
                                                dcsd.IsUpdate = 1;
                                            }
                                            if (olddd.DoorLock != dd.DoorLock)
                                            {
                                                olddd.DoorLock = dd.DoorLock;
                                                dcsd.IsUpdate = 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        temp.Add(controlData);
                    }
                    lock (data)
                    {
                        data = temp;
                    }
                }
                catch (Exception ex)
                {
                    WebServerLog.SetLog("QueryDoorDataTask:" + ex.ToString());
                    Thread.Sleep(60 * 1000);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Door numbers 0 to 3 use bits 1, 2, 4 and 8 for state and 16, 32, 64 and 128 for lock. A
        /// set state bit writes DoorState 0 and a set lock bit writes DoorLock 1; clear bits leave
        /// the fields as they were, and other door numbers are untouched. E.g. status 33 (1 + 32)
        /// gives door 0 DoorState 0 and door 1 DoorLock 1.
        /// </summary>
        private static void SetDoorStatus(DoorData d, byte status)
        {
            if (d.DoorNumber == 0)
            {
                if ((status & 1) == 1)
                {
                    d.DoorState = 0;
                }
                if ((status & 16) == 16)
                {
                    d.DoorLock = 1;
                }
            }
            else if (d.DoorNumber == 1)
            {
                if ((status & 2) == 2)
                {
                    d.DoorState = 0;
                }
                if ((status & 32) == 32)
                {
                    d.DoorLock = 1;
                }
            }
            else if (d.DoorNumber == 2)
            {
                if ((status & 4) == 4)
                {
                    d.DoorState = 0;
                }
                if ((status & 64) == 64)
                {
                    d.DoorLock = 1;
                }
            }
            else if (d.DoorNumber == 3)
            {
                if ((status & 8) == 8)
                {
                    d.DoorState = 0;
                }
                if ((status & 128) == 128)
                {
                    d.DoorLock = 1;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the last published list as it is; before the first poll finishes, that is the
        /// empty initial list.
        /// </summary>
        public static ArrayList GetDoorData(string json)
        {
            return data;
        }
    }
}
