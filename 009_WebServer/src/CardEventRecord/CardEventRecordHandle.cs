/*
 * Stages incoming card events in a temporary table and drains that table into full event records
 * on background threads. Add normalises the time, skips a repeat of the last time stored for a
 * serial, and writes the row. Only a failed write with isAddTask set is queued in memory, for a
 * second loop that retries every 30 seconds; every other outcome sets TaskIndex to 100. TaskSave
 * then calls LoadData about every ten seconds, or on its next tick after that reset. LoadData
 * passes each row to one shared CardEventRecordSaveBase. Both loops start in the static
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using WebServer.CardEventRecord.Model;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace WebServer.CardEventRecord
{
    public class CardEventRecordHandle
    {

        static WebServer.CardEventRecord.DAL.DALTmpCardEvent dalTmpCardEvent = new DAL.DALTmpCardEvent();
        static CardEventRecordSaveBase carsb = new CardEventRecordSaveBase();

        /// <summary>
        /// Counts roughly 100 ms ticks of TaskSave, and reaching 100 runs LoadData. Starting at 100
        /// makes the first pass load at once, and Add resets it to 100 to force an immediate load.
        /// </summary>
        static int TaskIndex = 100;
        /// <summary>
        /// 临时存储保存失败的指令数据
        /// </summary>
        static Queue<MTmpCardEvent> mTmpCardEvents = new Queue<MTmpCardEvent>();

        /// <summary>
        /// Holds the last stored event time per controller serial, which Add uses to skip an upload
        /// that repeats it. Only the latest time is kept, so a repeat of an older event is not
        /// detected.
        /// </summary>
        static ConcurrentDictionary<string, string> DicCardEventTime = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 刷卡保存日志
        /// </summary>
        static BaseHandleLog AddEventLog = new BaseHandleLog("AddEventLog", 10);

        /// <summary>
        /// Has no body, but calling it still forces the static constructor to run and start both
        /// worker loops.
        /// </summary>
        public static void Start()
        {
        }

        static CardEventRecordHandle()
        {
            ThreadPool.QueueUserWorkItem(TaskSave);

            Task.Factory.StartNew(TaskAddTmpCardEvent);
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        static void LoadData()
        {
            // Reads every staged row and converts it. On the first failed save it waits 10 seconds
            // and stops, leaving the remaining rows for the next LoadData pass. An exception
            // inside one row is logged and the loop moves on to the next row.
            DataTable dt = dalTmpCardEvent.QueryAllTmpCardEvent();
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    MTmpCardEvent cardEvent = new MTmpCardEvent();
                    cardEvent.ID = dr["ID"].ToString();
                    cardEvent.Serial = dr["Serial"].ToString();
                    cardEvent.CardNo = dr["CardNo"].ToString();
                    // Rewrites the stored time as yyyy-MM-dd HH:mm:ss.fff, so for example 3.2
                    // seconds past the minute prints as 03.200, giving Save one uniform format to
                    // parse.
                    cardEvent.EventTime = DateTime.Parse(dr["EventTime"].ToString()).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    cardEvent.EventType = APExternal.ToInt(dr["EventType"], 0);
                    cardEvent.Reader = APExternal.ToInt(dr["Reader"], 0);
                    cardEvent.PhotoFileName = APExternal.ToString(dr["PhotoFileName"], "");
                    cardEvent.HTMP = APExternal.ToString(dr["HTMP"], "");
                    cardEvent.Other = APExternal.ToString(dr["Other"], "");
                    cardEvent.HttpEventType = APExternal.ToInt(dr["HttpEventType"], 0);
                    cardEvent.ESD = APExternal.ToString(dr["ESD"], "");
                    cardEvent.DoorIndex = APExternal.ToInt(dr["DoorIndex"], 0);
                    bool result = carsb.Save(cardEvent);
                    if (!result)
                    {
                        Thread.Sleep(10000);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog(ex.ToString());
                }
            }
        }

        /// <summary>
        /// 添加临时指令
        /// </summary>
        /// <returns></returns>
        public static bool Add(MTmpCardEvent m, bool isAddTask = false)
        {
            try
            {
                bool isLimitWeb = GlobalDataHandle.WebLimitStatusCheck.GetWebLimitStatusCheck();

                // When the check returns false, the event is rejected before anything is stored or
                // queued.
                if (!isLimitWeb)
                {
                    return false;
                }
                // Normalisation happens before the duplicate check, so stored and incoming times
                // are compared as the same string form.
                m.EventTime = ToDateTime(m.EventTime);
                // Example: serial S was last stored with time T. A second upload for S with
                // exactly T is logged and reported as success without a new row, while any other
                // time string is stored.
                if (DicCardEventTime.ContainsKey(m.Serial))
                {
                    if (DicCardEventTime[m.Serial] == m.EventTime)
                    {
                        AddEventLog.SetLog(m.Serial + ",CardNo=" + APExternal.ToString(m.CardNo, "") + ",Time=" + m.EventTime + "重复上传", true, false);
                        return true;
                    }
                }
                // A new Guid is assigned on every attempt, including queued retries, so the ID
                // changes between retries.
                m.ID = Guid.NewGuid().ToString();
                bool result = dalTmpCardEvent.Add(m);
                if (result)
                {
                    DicCardEventTime[m.Serial] = m.EventTime;
                }
                // A failed write without isAddTask also lands in the else branch, so it too resets
                // TaskIndex and triggers a load.
                if (!result & isAddTask)
                {
                    lock (mTmpCardEvents) mTmpCardEvents.Enqueue(m);
                }
                else
                {
                    TaskIndex = 100;
                }
                return result;
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
                return false;
            }

        }

        /// <summary>
        /// Every 30 seconds this drains the retry queue. Each retry calls Add with isAddTask true,
        /// so an event that fails again goes back to the tail and the loop pauses 10 seconds before
        /// taking the next one. The inner loop runs until the queue is empty.
        /// </summary>
        static void TaskAddTmpCardEvent()
        {
            while (true)
            {
                try
                {

                    if (mTmpCardEvents.Count != 0)
                    {
                        while (mTmpCardEvents.Count != 0)
                        {
                            MTmpCardEvent m;
                            lock (mTmpCardEvents) m = mTmpCardEvents.Dequeue();
                            if (m != null)
                            {
                                bool result = Add(m, true);
                                if (!result)
                                {
                                    Thread.Sleep(10000);
                                    continue;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog("TaskAddTmpCardEvent:" + ex.ToString());
                }
                // Shrinks the queue's backing array once a burst of retries has been drained.
                lock (mTmpCardEvents) mTmpCardEvents.TrimExcess();
                Thread.Sleep(1000 * 30);
            }

        }

        /// <summary>
        /// 时间处理
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        static string ToDateTime(string time)
        {
            // Returns the input string unchanged when it parses to 2000-01-01 or later. An earlier
            // date, such as 1999-12-31 23:59:59, or an unparseable string is replaced by the
            // current time in TimeLongFormat.
            try
            {
                DateTime d = DateTime.Parse(time);
                if (d < DateTime.Parse("2000-01-01 00:00:00"))
                {
                    DateTime d2 = DateTime.Now;
                    return d2.ToString(AcsSystem.AcsTime.TimeLongFormat);
                }
                else
                {
                    return time;
                }
            }
            catch (Exception ex)
            {
                BaseLog.SetLog(ex.ToString());
                DateTime d2 = DateTime.Now;
                return d2.ToString(AcsSystem.AcsTime.TimeLongFormat);
            }
        }


        /// <summary>
        /// 临时指令保存储
        /// </summary>
        /// <param name="o"></param>
        static void TaskSave(object o)
        {
            while (true)
            {
                try
                {
                    // Each tick without a load sleeps 100 ms, so with no resets LoadData runs
                    // roughly every 10 seconds plus its own running time.
                    TaskIndex++;
                    if (TaskIndex >= 100)
                    {
                        TaskIndex = 0;
                        LoadData();
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog(ex.ToString());
                }
            }
        }

        private class MDicEmp
        {
            public string CardNo { get; set; } = "";
            public string Time { get; set; } = "";
        }
    }
}
