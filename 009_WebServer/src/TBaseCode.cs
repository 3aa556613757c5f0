/*
 * Processes card reads from door controllers. It has two jobs: recording swipe events and deciding
 * whether a person may pass. Subclasses override OnInsertCode and call OnSaveEvent. OnSaveEvent
 * puts the read on a per-instance queue. A loop started by the constructor drains that queue in
 * batches of up to 20, running ThOnSaveEvent for each item in parallel. ThOnSaveEvent drops
 * repeated swipes, builds the event, runs the three-swipe alarm, saves the event and raises
 * OnAddEventToShow. SelectChinaEmp and SelectEmpACS make access decisions. They check the door,
 * the employee and count limits. They then collect time-zone rows through the recursive group
 * lookups and test them in CheckEmpAcs, returning a result table built by GetCardEvent.
 */
using AcsSystem.APConfigHandle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebServer.ExternalData;
using static WebServer.TDoor;

namespace WebServer
{
    public class TBaseCode
    {
        /// <summary>
        /// Mediator used for controller lookups, building employees, saving events, snapshots and
        /// logging.
        /// </summary>
        protected Mediator lr;
        protected const byte ChinaReader = 15;
        protected const string ChinaCardModel = "0";
        protected const int TimeOut = 10;
        protected const byte InValidSerial = 55;
        /// <summary>
        /// Event type codes, as strings, that the consecutive-swipe alarm ignores; only the keys
        /// are read. The table is static, so every instance shares it, and each constructor writes
        /// the same keys again.
        /// </summary>
        protected static Hashtable rightCard = new Hashtable();

        /// <summary>
        /// State of the consecutive-swipe alarm: the card being counted, the end of its one-minute
        /// window and the count. Being static, it is shared by all instances and all controllers,
        /// so swipes from different doors interleave in one count.
        /// </summary>
        protected static string thirdCard = "";
        protected static DateTime cardTime = DateTime.Now;
        protected static int nums = 0;
        protected const int OutDoor = 10;
        protected const int InDoor = 11;

        /// <summary>
        /// Raised at the end of ThOnSaveEvent with the finished event, once for each event that
        /// gets saved.
        /// </summary>
        public event AddEventShow OnAddEventToShow;

        public TBaseCode(Mediator _mediator)
        {
            lr = _mediator;
            rightCard["0"] = 0;
            rightCard["6"] = 0;
            rightCard["7"] = 0;
            rightCard["10"] = 0;
            rightCard["11"] = 0;
            rightCard["12"] = 0;
            rightCard["13"] = 0;
            rightCard["14"] = 0;
            rightCard["15"] = 0;
            rightCard["20"] = 0;
            rightCard["21"] = 0;
            rightCard["22"] = 0;
            rightCard["23"] = 0;
            rightCard["24"] = 0;
            rightCard["25"] = 0;
            rightCard["26"] = 0;
            rightCard["27"] = 0;
            rightCard["32"] = 0;
            rightCard["33"] = 0;
            // Starts this instance's queue-draining loop. OnSaveEventTK never returns, so it holds
            // a pool thread for as long as the process runs.
            Task.Factory.StartNew(() =>
            {
                OnSaveEventTK(null);
            });
        }

        /// <summary>
        /// Last employee id seen at a controller, and the time of the last swipe that was not
        /// suppressed.
        /// </summary>
        class HistoryIgnoreTime
        {
            public int id { get; set; }
            public DateTime time { get; set; }
        }
        /// <summary>
        /// Keyed by controller serial. ThOnSaveEvent runs on several tasks at once and reads it
        /// only under a lock on this dictionary.
        /// </summary>
        Dictionary<string, HistoryIgnoreTime> HistoryIgnoreTimeList = new Dictionary<string, HistoryIgnoreTime>();

        /// <summary>
        /// 证件卡
        /// </summary>
        /// <param name="data"></param>
        /// <param name="relay"></param>
        /// <param name="OpenDoor"></param>
        /// <param name="Ack"></param>
        /// <param name="EventIndex"></param>
        /// <param name="json"></param>
        public virtual void OnInsertCode(RCodeData data, out byte relay, out bool OpenDoor, out bool Ack, ref UInt32 EventIndex, string json = null)
        {
            // Default for card types without their own handling: no acknowledgement, no door
            // opening, relay 0.
            Ack = false;
            OpenDoor = false;
            relay = 0;
        }

        /// <summary>
        /// Returns true when the same employee swipes again at the same controller within
        /// HistoryIgnoreTime seconds. Example with a 5 s window: employee 7 at 10:00:00 is
        /// recorded. At 10:00:03 the check is 10:00:05 &gt; 10:00:03, so the swipe is ignored. At
        /// 10:00:06 it passes and becomes the new start.
        /// </summary>
        private bool IsHistoryIgnoreTime(string serial, int id, DateTime time)
        {
            // Unknown people (id 0 or less) are never suppressed and are not tracked.
            if (id < 1)
            {
                return false;
            }
            if (HistoryIgnoreTimeList.ContainsKey(serial))
            {
                HistoryIgnoreTime item = HistoryIgnoreTimeList[serial];
                // A different employee at this controller replaces the stored entry and is not
                // suppressed.
                if (item.id != id)
                {
                    item.id = id;
                    item.time = time;
                    return false;
                }
                // The stored time only moves when a swipe is let through, so repeated swiping does
                // not stretch the window.
                var ret = item.time.AddSeconds(AcsSystem.GlobalAPConfig.ACSBaseConfig.DataModel.HistoryIgnoreTime) > time;
                if (!ret)
                {
                    item.time = time;
                }
                return ret;
            }
            else
            {
                var item = new HistoryIgnoreTime();
                item.id = id;
                item.time = time;
                HistoryIgnoreTimeList[serial] = item;
                return false;
            }
        }

        /// <summary>
        /// 刷卡事件上传
        /// </summary>
        private void ThOnSaveEvent(object o)
        {

            // Turns one queued map from OnSaveEvent into an RAcsEvent, saves it and publishes it.
            // Several copies run at once, one per queued item in the current batch.
            try
            {
                Hashtable map = o as Hashtable;
                RCodeData data = map["data"] as RCodeData;

                // The EventIndex stored by OnSaveEvent, already incremented there; it is increased
                // once more below before being used.
                uint EventIndex = uint.Parse(APExternal.ToString(map["EventIndex"], "0"));
                string json = APExternal.ToString(map["json"], "");

                Hashtable emp = data.emp;
                // HTMP is a per-read value carried in the employee row; it is blanked in that row
                // after copying.
                string HTMP = APExternal.ToString(emp["HTMP"], "");

                string Serial = data.Serial;
                DateTime date = data.Datetime;
                string Card = data.Code;
                int Door = data.Door;
                byte EventType = data.EventType;
                uint CardIndex = data.CardIndex;
                byte Reader = data.Reader;

                RAcsEvent TEvent = new RAcsEvent();
                TEvent.Reader = Reader;

                APControl v = lr.GetControlBySerial(Serial);
                // The lock guards the dictionary against the other tasks of the same batch.
                lock (HistoryIgnoreTimeList)
                {
                    // A row without EmployeeID gives 0, which IsHistoryIgnoreTime never
                    // suppresses.
                    if (IsHistoryIgnoreTime(Serial, APExternal.ToInt(emp["EmployeeID"], 0), date))
                    {
                        return;
                    }
                }

                REvent Revent = new REvent();
                // With a known employee, the event's Emp is built from the row. Otherwise the
                // existing Emp object of the new event is filled with zero ids and the card
                // number.
                if (emp.Count > 0)
                {
                    TEvent.Emp = lr.BuildEmp(emp);
                    TEvent.Emp.CardNo = Card;
                }
                else
                {
                    TEvent.Emp.CardNo = Card;
                    TEvent.Emp.EmployeeID = 0;
                    TEvent.Emp.EmpID = "";
                    TEvent.Emp.JobID = 0;
                    TEvent.Emp.DeptID = 0;
                }
                TEvent.Emp.isVisitor = APExternal.ToInt(emp["isVisitor"], 0);
                // Door, controller and event-type details are filled from the memory caches before
                // the fields below are set.
                MemoryTBHandle.VDoor.SetDoorData(ref TEvent, Serial, Door, lr, v.Data.ControlID.ToString());
                MemoryTBHandle.EventType.SetEventData(ref TEvent, EventType);
                // Example: a caller counter of 41 was stored as 42 by OnSaveEvent, and this event
                // gets index 43. Only the local copy changes here.
                EventIndex++;
                Revent.Index = EventIndex;
                TEvent.Datetime = date;
                TEvent.Door = Door;
                TEvent.EventType = EventType;
                TEvent.CardNo = Card;
                TEvent.isAlarm = false;
                TEvent.HasData = true;
                TEvent.Index = EventIndex;
                TEvent.HTMP = HTMP;
                if (data.e != null)
                {
                    TEvent.ESDValues = data.e.ESDValues;
                }
                // Snapshot data may be set here; a FaceSnap value in the employee row overrides it
                // just below.
                lr.SnapVedio(ref TEvent);
                string FaceSnap = "";
                FaceSnap = APExternal.ToString(emp["FaceSnap"], "");
                // When the controller has a capture device, the event is only logged. It is not
                // saved, not alarmed and not shown here.
                if (v.Data.CaptureDeviceID > 0)
                {
                    var str_ = APExternal.SetShowString(DateTime.Now, "刷卡事件-名称:" + TEvent.Emp.EmployeeName + ", 事件:" + TEvent.EventTypeStr, "");
                    lr.ShowLog(str_, 0);
                    return;
                }
                if (!string.IsNullOrEmpty(FaceSnap))
                {
                    // "-1" means no snapshot: both the file name and the snap list are cleared.
                    if (FaceSnap == "-1")
                    {
                        TEvent.Snapfilename = "";
                        TEvent.Snaps.Clear();
                    }
                    else
                    {
                        TEvent.Snapfilename = FaceSnap;
                        TEvent.Snaps.Clear();
                        // The path is relative and uses the folder of the current day, not the day
                        // of the event.
                        TEvent.Snaps.Add(GetSnapPath() + FaceSnap + ".jpg");
                    }

                }
                // The employee's ControlID fills in only when the door data left the event without
                // one.
                if (string.IsNullOrEmpty(TEvent.ControlID) && APExternal.ToString(emp["ControlID"], "") != "")
                {
                    TEvent.ControlID = APExternal.ToString(emp["ControlID"], "");
                }
                // These per-read values are cleared in the employee table once copied, so a later
                // read that passes in the same table does not carry them again.
                emp["FaceSnap"] = "";
                emp["HTMP"] = "";

                SetESDValues(TEvent, json);
                #region 连续刷卡报警
                // Counts swipes by one card within a one-minute window for event types not in
                // rightCard. Example: card A swipes three times within a minute: nums goes 1, 2,
                // 3, and the third swipe raises the alarm and restarts the window. nums stays 3,
                // so a fourth swipe inside the new window alarms again. A different card, or a
                // swipe after the window, restarts the count at 1.
                if (AcsSystem.GlobalAPConfig.UIMessage.DataModel.ThirdAlarm == 1)
                {
                    if (!rightCard.ContainsKey(APExternal.ToString(EventType, "")))
                    {
                        // nums is 0 only before the first counted swipe, so this opens the first
                        // window.
                        if (nums == 0)
                        {
                            cardTime = date.AddMinutes(1);
                            thirdCard = Card;
                        }
                        if (date < cardTime)
                        {
                            if (thirdCard == Card)
                            {
                                nums++;
                                if (nums >= 3)
                                {
                                    string EmployeeName = "";
                                    if (!string.IsNullOrEmpty(TEvent.Emp.EmployeeName))
                                    {
                                        EmployeeName = TEvent.Emp.EmployeeName;
                                    }
                                    else
                                    {
                                        EmployeeName = Card;
                                    }
                                    Mediator.CreateSingleInstance().GetPool().ShowUIMessage("连续三次无效刷卡报警：" + EmployeeName, TEvent.ControlName, Serial, "", "6");
                                    cardTime = date.AddMinutes(1);
                                }
                            }
                            else
                            {
                                thirdCard = Card;
                                cardTime = date.AddMinutes(1);
                                nums = 1;
                            }
                        }
                        else
                        {
                            nums = 1;
                            cardTime = date.AddMinutes(1);
                            thirdCard = Card;
                        }
                    }


                }
                #endregion

                // When NotShowBadEvent is on, event types 1, 16 and 17 return here. Such events
                // are then neither saved nor shown.
                int[] ids = new int[3] { 1, 16, 17 };
                if (AcsSystem.GlobalAPConfig.NotShowBadEvent.DataModel != null)
                {
                    if (AcsSystem.GlobalAPConfig.NotShowBadEvent.DataModel.isOpen == 1 && ids.Contains(AcsSystem.APSystem.ToInt(TEvent.EventType, 0)))
                    {
                        return;
                    }
                }
                // Saved with the raw card number; the display form is applied only after saving.
                lr.SaveCardEvent(TEvent, Card);

                TEvent.CardNo = DBSys.Card2ShowStr(TEvent.CardNo);
                TEvent.Emp.CardNo = TEvent.CardNo;

                Revent.HasData = true;
                Revent.isAlarm = false;
                Revent.Event = TEvent;
                string Voice = APExternal.ToString(emp["Voice"], "");
                if (Voice != "")
                {
                    Revent.Event.Voice = Voice;
                }
                // The HTMP suffix goes on the name after saving, so only the mapped, forwarded,
                // logged and shown copies carry it.
                if (!string.IsNullOrEmpty(Revent.Event.HTMP))
                {
                    Revent.Event.Emp.EmployeeName = Revent.Event.Emp.EmployeeName + "(" + Revent.Event.HTMP + ")";
                }
                MapDataHandle.SetEventData(APExternal.Encode(Revent.Event));
                // Pushes the event through WXHandle using the display card number and the long
                // time format.
                WXHandle.SendCardEventToUserTask(TEvent.Emp.EmpID, TEvent.CardNo, TEvent.Emp.EmployeeName, TEvent.DoorName, Revent.Event.EventTypeStr, TEvent.EventTime.ToString(AcsSystem.AcsTime.TimeLongFormat));
                TestLog.SetLog(APExternal.Encode(Revent));
                // Subscribers receive the REvent, whose Event is the same object that was saved.
                OnAddEventToShow(Revent);
            }
            catch (Exception ex)
            {
                // Any failure is logged and the event is dropped; nothing is retried or re-queued.
                WebSocketLog.SetLog("保存刷卡事件：" + ex.ToString());
            }
        }

        private string GetSnapPath()
        {
            // Relative folder ending in a backslash, with the current day in yyyyMMdd form.
            string str_path = "ProjectData\\Snap\\" + DateTime.Now.ToString("yyyyMMdd") + "\\";
            return str_path;
        }


        /// <summary>
        /// Endless consumer of qu. Each pass dequeues up to 20 maps and starts one task per map. It
        /// then waits for all of them before the next pass, so at most 20 saves run at once. Passes
        /// are 10 ms apart. Errors are logged and the loop goes on.
        /// </summary>
        private void OnSaveEventTK(object o)
        {
            List<Task> ts = new List<Task>();
            bool isstart = false;
            while (true)
            {
                try
                {
                    isstart = false;
                    for (int i = 0; i < 20; i++)
                    {
                        // An empty queue ends the batch early; a pass with nothing queued only
                        // sleeps.
                        if (qu.Count == 0) break;
                        object ox = null;
                        try
                        {
                            lock (qu) ox = qu.Dequeue();
                        }
                        catch (Exception ex)
                        {
                            BaseLog.SetLog("OnSaveEventTK-qu.Dequeue()：" + ex.ToString());
                        }
                        if (ox != null) {
                            // ox is declared inside the loop, so each task captures its own map
                            // and not the last one dequeued.
                            var t = new Task(() =>
                            {
                                ThOnSaveEvent(ox);
                            });
                            t.Start();
                            ts.Add(t);
                            isstart = true;
                        }
                    }
                    if (isstart)
                    {
                        isstart = false;
                        // ThOnSaveEvent catches its own exceptions, so waiting on the batch
                        // normally returns once every save has finished.
                        Task.WaitAll(ts.ToArray());
                        ts = new List<Task>();
                    }
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog("OnSaveEventTK：" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Queue filled by OnSaveEvent and drained by OnSaveEventTK; enqueue and dequeue both lock
        /// on it.
        /// </summary>
        Queue qu = new Queue();
        /// <summary>
        /// Queues a read for background saving and returns at once. It returns true whenever the
        /// size limit was not hit, including when enqueueing threw and was only logged.
        /// </summary>
        public virtual bool OnSaveEvent(RCodeData data, ref UInt32 EventIndex, string json = null)
        {
            try
            {
                // Above 200 waiting items the read is refused. The bits of data.e.ReturnIndex are
                // inverted (for example 0x05 becomes 0xFA) and false is returned.
                if (qu.Count > 200)
                {
                    ControllerLog.SetLog("OnSaveEvent:队列超过3000");
                    data.e.ReturnIndex = (byte)~data.e.ReturnIndex;
                    return false;
                }
                // The caller's counter advances through the ref parameter, and the new value is
                // what the saver starts from.
                EventIndex++;
                Hashtable map = new Hashtable();
                map["data"] = data;
                map["EventIndex"] = EventIndex;
                map["json"] = json;
                lock (qu) qu.Enqueue(map);
            }
            catch (Exception ex)
            {
                BaseLog.SetLog("OnSaveEvent保存：" + ex.ToString());
            }
            return true;
        }


        /// <summary>
        /// 国标选择员工
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="Card"></param>
        /// <param name="DoorID"></param>
        /// <param name="Door"></param>
        /// <returns></returns>
        public virtual Hashtable SelectChinaEmp(Hashtable emp, string Card, string ControlID, string Door, byte Reader, byte inEvent, byte outEvent, out bool AcsOK)
        {
            // Access decision for ID cards. The checks run in order: door known, employee found,
            // enabled and not deleted, end date not passed, swipe count below the limit, a
            // matching time zone, and then pass-back. The first check that fails returns its event
            // code in the result. AcsOK becomes true only when a time zone grants access.
            string DoorID = "0";
            ArrayList Tzs;
            Hashtable re = new Hashtable();
            // Default result: no access and event "1", in case nothing below overwrites it.
            re = GetCardEvent(re, "0", "0", "", "", "1", "0", 0);
            // With no employee, or no InAndOut value, the pass-back comparison uses 1.
            int InAndOut = emp == null ? 1 : APExternal.ToInt(emp["InAndOut"], 1);
            AcsOK = false;
            // //根据物理地址与门号查询VDoor的门ID
            Hashtable vDoorInfo = MemoryTBHandle.VDoor.GetCacheVDoor(ControlID, Door);
            // An unknown controller and door pair ends here with InvalidDoor.
            if (vDoorInfo.Count == 0) return GetCardEvent(re, "0", "0", ControlID, "", UserVariant.InvalidDoor.ToString(), "0", 0);
            DoorID = vDoorInfo["DoorID"].ToString();//获取门ID
            string OpenTimes = vDoorInfo["OpenTime"].ToString();
            //未找到该员工
            if (emp == null)
            {

                return GetCardEvent(re, "0", DoorID, ControlID, "", UserVariant.InvalidCardNo, "0", 0);

            }
            else
            {
                //获取该员工号的Access
                //判断该员工号
                Hashtable re1 = emp;
                if (APExternal.ToBoolean(re1["EmpEnable"]) == false || APExternal.ToBoolean(re1["Deleted"]) == true)//员工无效或是否已被删除
                {

                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), UserVariant.InvalidCardNo, "0", 0);

                }
                else if (DateTime.Parse(re1["EndDate"].ToString()) < System.DateTime.Now)//时间判断
                {

                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), UserVariant.InvalidTZ, "0", 0);

                }
                else//其他继续检查;
                {
                    uint Empid = Convert.ToUInt32(re1["id"].ToString());
                    int CardTimesNow = 0;
                    int MaxCardTimes = -1;
                    bool CanUseChinaTimes = AcsSystem.GlobalAPConfig.ChinaCard.DataModel.UseCardTimes;
                    int ChinaTimesDefault = AcsSystem.GlobalAPConfig.ChinaCard.DataModel.ChinaTimesDefault;
                    int ChinaTimesInOut = AcsSystem.GlobalAPConfig.ChinaCard.DataModel.ChinaTimesInOut;

                    if (CanUseChinaTimes)   /*启用次数限制*/
                    {
                        // ChinaTimesInOut is a bit mask of reader numbers whose swipes are
                        // counted. Example: a mask of 3 counts readers 0 and 1; for reader 2, 4 &
                        // 3 is 0, so it is not counted.
                        if (((1 << Reader) & ChinaTimesInOut) > 0)
                        {
                            CardTimesNow = APExternal.ToInt(re1["CardTimesNow"], 0);
                            // A missing MaxCardTimes falls back to ChinaTimesDefault. A limit of 0
                            // or less means no limit.
                            MaxCardTimes = APExternal.ToInt(re1["MaxCardTimes"], ChinaTimesDefault);
                            if (MaxCardTimes > 0)
                            {
                                if (CardTimesNow >= MaxCardTimes)
                                {
                                    string msg = UserVariant.LimitEnterDoor;
                                    // Odd reader numbers report the exit limit and even ones the
                                    // entry limit.
                                    if ((Reader & 1) != 0)
                                    {
                                        msg = UserVariant.LimitExitDoor;
                                    }
                                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), msg, "0", 0);
                                }
                            }
                        }
                    }
                    //3,获取该员工号的有效权限

                    //用Access判断
                    //4,读取TZINDEX,获取TZ并组成周时间权限表
                    //5，比较该时间是否在该权限表内
                    byte CanAcs = Convert.ToByte(UserVariant.InvalidTZ);
                    byte AcsResult = (byte)0;
                    int ControlCABID = 0;

                    // ACCESSID above 0 selects that access group's cached rows. Otherwise the
                    // employee's own TEmpAccess rows are used.
                    ControlCABID = APExternal.ToInt(re1["ACCESSID"], 0);
                    Tzs = null;
                    if (Tzs == null)
                    {
                        if (ControlCABID > 0)
                        {
                            Tzs = SelectAcsTZList(ControlCABID.ToString(), ControlID, DoorID, Door, 0);
                        }
                        else/*查找员工访问权限组*/
                        {
                            Tzs = SelectEmpAcsTZList(re1["id"].ToString(), ControlID, DoorID, Door);
                        }
                    }
                    int tj = 0;
                    CheckAcs(ControlCABID.ToString(), Tzs, DoorID, ref CanAcs, ref AcsResult, Reader, InAndOut, ref tj);
                    // tj of 1 means CheckEmpAcs refused on pass-back. Reader 0 reports EntryRepeat
                    // and any other reader ExitRepeat.
                    if (tj == 1)
                    {
                        string msga = Reader == 0 ? UserVariant.EntryRepeat : UserVariant.ExitRepeat;
                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), msga, "0", tj);
                    }
                    // When granted, the event is Exit or Enter by reader parity. The count is
                    // stored as the current value plus one, but only for readers in the mask.
                    if (AcsResult == 1)//拥有权限
                    {
                        if ((Reader & 1) == 1)
                            CanAcs = UserVariant.ExitDoor;
                        if ((Reader & 1) == 0)
                            CanAcs = UserVariant.EnterDoor;
                        AcsOK = true;
                        //更新CardTimesNow
                        if (CanUseChinaTimes)
                            if (((1 << Reader) & ChinaTimesInOut) > 0)
                            {
                                MemoryTBHandle.VEmployee.SaveEmpTimes(Empid, CardTimesNow + 1);
                            }
                    }
                    // Acs is "1" or "0". CanAcs is the enter or exit code when granted. Otherwise
                    // it stays InvalidTZ, or InvalidDoor when CheckAcs found no time zone for the
                    // door.
                    return GetCardEvent(re, Convert.ToString(AcsResult), DoorID, ControlID, re1["EmployeeName"].ToString(), Convert.ToString(CanAcs), OpenTimes, tj);

                }
            }
        }

        private ArrayList SelectEmpAcsTZList(string EmployeeID, string ControlID, string DoorID, string Door)
        {
            // Both ids go through ToInt, so the query text contains only numbers. Rows are taken
            // for this controller, for rows that point to a nested group (accessnid > 0), or for
            // type 16 or 17.
            string SQL = "select *,EmpAcsID as id from TEmpAccess where (EmployeeID = " + APExternal.ToInt(EmployeeID, 0) + ") and ((ControlID=" + APExternal.ToInt(ControlID, 0) + " OR accessnid>0) or (type in (16,17) ))";
            ArrayList al = DBSys.Select(SQL, null);
            ArrayList data = new ArrayList();
            int level = 0;
            int AllIndex = 0;
            foreach (Hashtable rs in al)
            {
                // Only rows for this DoorID and door index are kept.
                CheckDoorIdAndIndex(rs, DoorID, Door, ref AllIndex, ref data);
                string _AccessNID = rs["AccessNID"].ToString();
                // Type 0 rows that name a nested group pull in that group's matching rows,
                // starting the recursion at level 1.
                if (_AccessNID != "0" && rs["Type"].ToString() == "0")
                {
                    ArrayList temp = SelectAcsTZList(_AccessNID, ControlID, DoorID, Door, level + 1);
                    foreach (Hashtable data1 in temp)
                    {
                        CheckDoorIdAndIndex(data1, DoorID, Door, ref AllIndex, ref data);
                    }
                }
            }
            return data;
        }

        private void CheckDoorIdAndIndex(Hashtable rs, string DoorID, string Door, ref int AllIndex, ref ArrayList data)
        {
            // Keeps a row only when both DoorID and DoorIndex match. AllIndex counts the kept
            // rows.
            if (AcsSystem.APSystem.IsEquals(rs["DoorID"], DoorID) && AcsSystem.APSystem.IsEquals(rs["DoorIndex"], Door))
            {
                AllIndex = AllIndex + 1;
                data.Add(rs);
            }
        }

        /// <summary>
        /// 递归查询时间组情况
        /// </summary>
        /// <param name="AccessID"></param>
        /// <returns></returns>
        private ArrayList SelectAcsTZList(string AccessID, string ControlID, string DoorID, string Door, int level)
        {
            // Rows come from the access-item cache. Any row with a nonzero AccessNID adds the
            // matching rows of that nested group. Past level 10 an empty list is returned, so a
            // group that refers back to itself stops after eleven levels.
            ArrayList data = new ArrayList();
            if (level > 10) return data;
            int AllIndex = 0;
            ArrayList al = MemoryTBHandle.AccessItems.GetCacheAccessItems(AccessID);
            foreach (Hashtable rs in al)
            {
                CheckDoorIdAndIndex(rs, DoorID, Door, ref AllIndex, ref data);
                string _AccessNID = rs["AccessNID"].ToString();
                if (_AccessNID != "0")
                {
                    ArrayList temp = SelectAcsTZList(_AccessNID, ControlID, DoorID, Door, level + 1);
                    foreach (Hashtable data1 in temp)
                    {
                        CheckDoorIdAndIndex(data1, DoorID, Door, ref AllIndex, ref data);
                    }
                }
            }
            return data;
        }
        public Hashtable GetCardEvent(Hashtable result, string Acs, string DoorID, string ControlID, string Name, string EventType, string OpenTime, int isPassBack = 0)
        {
            // Writes the result keys into the given table and returns that same table. Keys it
            // does not touch, such as "Card" in SelectEmpACS, keep their values.
            result["data"] = null;
            result["Acs"] = Acs;
            result["Name"] = Name;
            result["DoorID"] = DoorID;
            result["Event"] = EventType;
            // Note is the cached text for the event code, looked up from the string form of the
            // code.
            result["Note"] = MemoryTBHandle.EventType.GetCacheEventTypeString(EventType);

            result["OpenTime"] = OpenTime;
            result["isPassBack"] = isPassBack;
            return result;
        }
        /// <summary>
        /// 根据eventid获取event
        /// </summary>
        /// <param name="EventNO"></param>
        /// <returns></returns>
        private string SelectEventbyID(string EventID)
        {
            // Returns a single space when the event id has no row.
            string SQL = "select Event  from TEventType where EventID = " + APExternal.ToInt(EventID, 0);
            ArrayList temp = DBSys.Select(SQL, null);
            if (temp.Count > 0)
            {
                Hashtable tp = (Hashtable)temp[0];
                return tp["Event"].ToString();
            }
            else return " ";
        }
        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="EmpAcsID"></param>
        /// <returns></returns>
        private void CheckAcs(string AccessID, ArrayList data, string DoorID, ref byte eventtype, ref byte result, byte Reader, int empInAndOut, ref int isPassBack)
        {
            ArrayList Tz = null;
            if (Tz == null)
            {
                Tz = ClearAcsTZList(DoorID, data);
            }
            // No time zone of this door matched, so the event becomes InvalidDoor. CheckEmpAcs
            // still runs on the empty list and returns 0.
            if (Tz.Count == 0)
            {
                eventtype = UserVariant.InvalidDoor;
            }
            result = CheckEmpAcs(Tz, Reader, empInAndOut, ref isPassBack);
        }

        private ArrayList ClearAcsTZList(string DoorID, ArrayList dataAll)
        {
            // The access rows are passed through DBUtil.FilterDual keyed on DoorIndex and TzItem,
            // then matched against the door's own time rows.
            ArrayList Acstemp = DBUtil.FilterDual(dataAll, "DoorIndex", "TzItem");
            ArrayList DoorTemp = DALHardware.SelectDoorTimes(DoorID);
            return SelectTZ(DoorTemp, Acstemp);
        }

        /// <summary>
        /// 通过次数检查权限
        /// </summary>
        /// <param name="AccessID"></param>
        /// <returns></returns>
        private ArrayList SelectTZ(ArrayList Doortimes, ArrayList Tzs)
        {
            // Keeps each door time row whose Item equals a rule's TzItem. A door row is added once
            // for every rule that names it, and null rules are skipped.
            ArrayList data = new ArrayList();
            foreach (Hashtable rs in Tzs)
            {
                if (rs == null)
                {
                }
                else
                {
                    foreach (Hashtable Doortime in Doortimes)
                    {
                        if (rs["TzItem"].ToString() == Doortime["Item"].ToString())
                        {
                            data.Add(Doortime);
                        }
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// 按用户的小时,周,判断用户是否包含在时间表里
        /// </summary>
        /// <param name="alldata"></param>
        /// <returns></returns>
        private byte CheckEmpAcs(ArrayList alldata, byte Reader, int empInAndOut, ref int isPassBack)
        {
            // Grants access (returns 1) on the first time row that covers the current time of day
            // and today's weekday and is not refused by pass-back. isPassBack ends as 0 for a
            // plain grant, 2 for a grant on a pass-back row, and 1 when the last matching row
            // refused.
            DateTime st = DateTime.Now;
            DateTime end = DateTime.Now;
            byte result = (byte)0;
            //方法一：组件中自己检查
            foreach (Hashtable rs in alldata)
            {
                if (rs == null)
                {
                    continue;
                }
                st = FormatDate(rs["FrmTime"].ToString());
                end = FormatDate(rs["ToTime"].ToString());

                // FormatDate moves both limits to today, so only the time of day is compared, and
                // both ends count as inside.
                if (DateTime.Now >= st && DateTime.Now <= end)
                {
                    //比较周
                    int iWeek = (int)(DateTime.Today.DayOfWeek);
                    bool b = false;
                    // DayOfWeek gives Monday..Saturday as 1..6, which map to Week1..Week6; Sunday
                    // is 0 and maps to Week7.
                    if (iWeek > 0)
                        b = Convert.ToBoolean(rs["Week" + (iWeek).ToString()].ToString());
                    else
                        b = Convert.ToBoolean(rs["Week7"].ToString());

                    if (!b)
                    {
                        continue;
                    }

                    result = (byte)1;
                    isPassBack = 0;
                    //进门转出门判断
                    if (APExternal.ToInt(rs["PassBack"], 0) == 1)
                    {
                        // Example: with InAndOut 1, a swipe on reader 1 is refused (isPassBack 1)
                        // and the next row is tried, where a later grant resets isPassBack to 0. A
                        // swipe on reader 0 is granted with isPassBack 2.
                        if (Reader == empInAndOut)
                        {
                            isPassBack = 1;
                            result = (byte)0;
                            continue;
                        }
                        isPassBack = 2;
                    }
                    break;
                }

            }

            return result;
        }

        /// <summary>
        /// 格式化HH:MM:SS
        /// </summary>
        /// <param name="Time"></param>
        /// <returns></returns>
        private DateTime FormatDate(string Time)
        {
            // Keeps only the time of day. The value is parsed, formatted with the culture's long
            // time pattern, and parsed again, which gives that time on today's date. Example:
            // "1900-01-01 08:30:00" becomes 08:30:00 today. This depends on the current culture
            // reading back its own "T" format.
            DateTime tempTime = DateTime.Parse(Time);
            string str_HH_MM_SS = string.Format("{0:T}", tempTime);
            return DateTime.Parse(str_HH_MM_SS);
        }
        public virtual Hashtable SelectEmpACS(TCodeType type, Hashtable emp, string Card, string ControlID, string Door, byte Reader, out bool AcsOK)
        {
            // Access decision shared by card types. The type chooses the config: Identity reads
            // ChinaCard, others read Http. Beyond the SelectChinaEmp checks it also applies
            // HttpAcsFilter, address and age filters, a per-strategy minimum interval, visitor
            // counting and count resets. emp must not be null, because it is read before any
            // check.
            string DoorID = "0";
            ArrayList Tzs;
            Hashtable re = new Hashtable();
            re["data"] = null;
            re["Acs"] = "0";
            re["Name"] = "";
            re["DoorID"] = "0";
            re["Event"] = "1";
            re["Note"] = "";
            re["OpenTime"] = "0";
            // "Card" is not one of the keys GetCardEvent writes, so the card number stays in every
            // result.
            re["Card"] = Card;
            string OpenTimes = "0";

            int InAndOut = APExternal.ToInt(emp["InAndOut"], 1);
            AcsOK = false;
            // //根据物理地址与门号查询VDoor的门ID
            Hashtable vDoorInfo = MemoryTBHandle.VDoor.GetCacheVDoor(ControlID, Door);
            if (vDoorInfo.Count == 0)
            {
                return GetCardEvent(re, "0", "0", ControlID, "", UserVariant.InvalidDoor.ToString(), "0", 0);
            }
            DoorID = vDoorInfo["DoorID"].ToString();//获取门ID
            OpenTimes = vDoorInfo["OpenTime"].ToString();
            // An empty employee table gives event "1" on a known door.
            if (emp.Count == 0)
            {
                return GetCardEvent(re, "0", DoorID, ControlID, "", "1", "0", 0);
            }
            else
            {
                //获取该员工号的Access
                //判断该员工号
                Hashtable re1 = emp;
                if (APExternal.ToBoolean(re1["EmpEnable"]) == false || APExternal.ToBoolean(re1["Deleted"]) == true)//员工无效或是否已被删除
                {

                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), UserVariant.InvalidCardNo, "0", 0);

                }
                else if (DateTime.Parse(re1["EndDate"].ToString()) < System.DateTime.Now)//时间判断
                {

                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), UserVariant.InvalidTZ, "0", 0);

                }
                else//其他继续检查;
                {
                    int SuccessTimes = 0;
                    uint Empid = Convert.ToUInt32(re1["id"].ToString());
                    int CardTimesNow = 0;
                    int MaxCardTimes = -1;

                    Hashtable DataModel = new Hashtable();
                    if (TCodeType.Identity == type)
                    {
                        DataModel = AcsSystem.GlobalAPConfig.ChinaCard.GetData();
                        // The ChinaCard values are copied under the generic key names so the code
                        // below reads both configs the same way.
                        DataModel["CardTimesDefault"] = DataModel["ChinaTimesDefault"];
                        DataModel["CardTimesInOut"] = DataModel["ChinaTimesInOut"];
                    }
                    else
                    {
                        DataModel = AcsSystem.GlobalAPConfig.Http.GetData();
                    }
                    Hashtable evdata = new Hashtable();
                    evdata["Serial"] = lr.GetControlByID(ControlID).Data.Serial;
                    evdata["EmpID"] = emp["EmpID"].ToString();
                    evdata["Reader"] = Reader;

                    // A refusal by HttpAcsFilter, checked on controller serial, EmpID and reader,
                    // is reported as InvalidDoor.
                    if (!HttpAcsFilter.IsPassAcs(evdata))
                    {
                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), UserVariant.InvalidDoor.ToString(), "0", 0);
                    }
                    string isVisitor = APExternal.ToString(emp["isVisitor"], "");
                    bool CanUseChinaTimes = false;
                    // Visitors are always counted, whatever UseCardTimes says.
                    if (isVisitor == "1")
                    {
                        CanUseChinaTimes = true;
                    }
                    else
                    {
                        CanUseChinaTimes = APExternal.ToBoolean(DataModel["UseCardTimes"]);
                    }

                    int CardTimesDefault = APExternal.ToInt(DataModel["CardTimesDefault"], 0);
                    // Without a configured mask, 3 counts readers 0 and 1.
                    int CardTimesInOut = APExternal.ToInt(DataModel["CardTimesInOut"], 3);
                    // Number of hours after which a stored count is treated as zero; 0 turns the
                    // reset off.
                    int empClear = APExternal.ToInt(DataModel["ChinaTimesReset"], 0);
                    int empStrategyID = APExternal.ToInt(emp["EmpStrategyID"], 0);
                    bool isAddressFilter = MemoryTBHandle.EmpStrategy.GetIsAddressFilter(ControlID, APExternal.ToString(emp["Home"], ""));
                    if (isAddressFilter)
                    {
                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), "105", "0", 0);
                    }
                    // A missing birthday is checked as 2000-01-01.
                    bool isAgeFilter = MemoryTBHandle.EmpStrategy.GetIsAgeFilter(ControlID, APExternal.ToString(re1["Birthday"], "2000-01-01 00:00:00"));
                    if (isAgeFilter)
                    {
                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), "107", "0", 0);
                    }
                    if (empStrategyID != 0)
                    {
                        //人员有策略
                        var emppstrm = MemoryTBHandle.EmpStrategy.GetOneEmpStrategy(empStrategyID.ToString());
                        //有策略
                        if (emppstrm != null)
                        {
                            //验证时间段
                            int CardTimeInterval = APExternal.ToInt(emppstrm["CardTimeInterval"], 0);

                            object[] ids = emppstrm["ids"] as object[];
                            // The interval check applies only when the strategy lists this
                            // controller and sets an interval above 0. A missing EventTime counts
                            // as interval + 3 seconds ago, so it never blocks. Example: an
                            // interval of 30 and a last event 10 s ago gives 10 < 30, which
                            // returns "94".
                            if (ids != null && CardTimeInterval > 0)
                                if (ids.Where(t => (string)t == ControlID).Count() > 0)
                                {
                                    //有该设备ID
                                    DateTime date = APExternal.ToDate(re1["EventTime"], DateTime.Now.AddSeconds(-(CardTimeInterval + 3)));
                                    TimeSpan ts = DateTime.Now - date;
                                    if (ts.TotalSeconds < CardTimeInterval)
                                    {
                                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), "94", "0", 0);
                                    }
                                }
                        }
                    }

                    if (CanUseChinaTimes)   /*启用次数限制*/
                    {
                        if (((1 << Reader) & CardTimesInOut) > 0)
                        {
                            CardTimesNow = APExternal.ToInt(re1["CardTimesNow"], 0);
                            MaxCardTimes = APExternal.ToInt(re1["MaxCardTimes"], CardTimesDefault);
                            if (empClear > 0)
                            {
                                // A missing EventTime counts as now, so with a reset of at least
                                // one hour it never triggers. Example: a reset of 24 and a last
                                // event 30 hours ago gives 30 >= 24, and the count is reset.
                                DateTime et = APExternal.ToDate(re1["EventTime"], DateTime.Now);
                                var totalHours = (DateTime.Now - et).TotalHours;
                                if (totalHours >= empClear)
                                {
                                    //清零
                                    CardTimesNow = 0;
                                }
                            }
                            // A stored limit of 0 uses the default limit instead; a result of 0 or
                            // less still means no limit.
                            if (MaxCardTimes == 0) MaxCardTimes = CardTimesDefault;
                            if (MaxCardTimes > 0)
                            {
                                if (CardTimesNow >= MaxCardTimes)
                                {
                                    string msg = UserVariant.LimitEnterDoor;
                                    if ((Reader & 1) == 0)
                                    {
                                        msg = UserVariant.LimitEnterDoor;
                                    }
                                    else
                                        msg = UserVariant.LimitExitDoor;

                                    return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), msg, "0", 0);
                                }
                            }
                            // SuccessTimes keeps the count after any reset, so the saved value is
                            // the reset count plus one.
                            SuccessTimes = CardTimesNow;
                        }
                    }



                    //3,获取该员工号的有效权限

                    //用Access判断
                    //4,读取TZINDEX,获取TZ并组成周时间权限表
                    //5，比较该时间是否在该权限表内
                    byte CanAcs = 3;
                    byte AcsResult = (byte)0;
                    string CABID = APExternal.ToString(re1["ACCESSID"], "0");
                    // "-1" selects the employee's own access rows. Above 0 selects a group. Any
                    // other value leaves Tzs null for CheckAcs.
                    if (CABID == "-1")
                    {
                        Tzs = SelectEmpAcsTZList(re1["id"].ToString(), ControlID, DoorID, Door);
                    }
                    else
                    {
                        Tzs = null;
                        if (Tzs == null)
                        {
                            if (Convert.ToInt32(CABID) > 0)
                            {
                                Tzs = SelectAcsTZList(CABID, ControlID, DoorID, Door, 0);
                            }
                        }

                    }

                    int tj = 0;
                    CheckAcs(CABID, Tzs, DoorID, ref CanAcs, ref AcsResult, Reader, InAndOut, ref tj);
                    if (tj == 1)
                    {
                        string msg = Reader == 0 ? UserVariant.EntryRepeat : UserVariant.ExitRepeat;
                        // Pass-back refusal: reader 0 reports EntryRepeat and any other reader
                        // ExitRepeat.
                        return GetCardEvent(re, "0", DoorID, ControlID, re1["EmployeeName"].ToString(), msg, "0", 0);
                    }
                    if (AcsResult == 1)//拥有权限
                    {
                        if ((Reader & 1) == 1)
                            CanAcs = UserVariant.ExitDoor;
                        else
                            CanAcs = UserVariant.EnterDoor;
                        AcsOK = true;
                        // The count is saved only on a grant, and only for counted readers.
                        if (CanUseChinaTimes)
                            if (((1 << Reader) & CardTimesInOut) > 0)
                            {
                                MemoryTBHandle.VEmployee.SaveEmpTimes(Empid, SuccessTimes + 1);
                            }
                    }
                    // Reached for every request that passes the filters, whether access was
                    // granted or not.
                    MemoryTBHandle.VEmployee.UpdateCardEventTime(Empid.ToString(), Reader);
                    re = GetCardEvent(re, Convert.ToString(AcsResult), DoorID, ControlID, re1["EmployeeName"].ToString(), Convert.ToString(CanAcs), OpenTimes, tj);
                    return re;

                }

            }

        }

        /// <summary>
        /// Copies the values under "ESD" of the read's json onto the event. The "ESD" entry is
        /// converted to a string and parsed again as its own table. An empty json, an empty ESD
        /// table or any parse failure leaves the event as it was.
        /// </summary>
        private void SetESDValues(RAcsEvent acsEvent, string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }
                var data = APExternal.ToHashtable(json);
                var esddata = APExternal.ToHashtable(data["ESD"].ToString());
                if (esddata.Count > 0)
                {
                    acsEvent.ESDValues.SetESDValue(esddata);
                }
            }
            catch
            {

            }
        }
    }

}
