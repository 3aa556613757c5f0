/*
 * Drops repeat swipes by the same employee on the same controller within HistoryIgnoreTime
 * seconds, remembering only the last employee and reference time for each serial.
 */
using System;
using System.Collections.Generic;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.RecordFilter
{
    /// <summary>
    /// 时间间隔表示
    /// </summary>
    public class RecordFilterTimeInterval : RecordFilterAbstract
    {

        /// <summary>
        /// 如果控制器上面的同一个人刷卡的时间小于设定的忽略时间，
        /// 则过滤掉记录保存数据库
        /// </summary>
        Dictionary<string, HistoryIgnoreTime> HistoryIgnoreTimeList = new Dictionary<string, HistoryIgnoreTime>();

        /// <summary>
        /// Example with HistoryIgnoreTime 30: employee 5 on serial S at 10:00:00 is kept and
        /// remembered. At 10:00:20 it is filtered, and the reference time stays 10:00:00. At
        /// 10:00:40 it is kept and becomes the new reference. A different employee on S replaces
        /// the entry and is kept. Events without an EmployeeID of at least 1 are never filtered and
        /// leave the state unchanged.
        /// </summary>
        public override bool IsFilter(MTEvent mte)
        {
            if (mte.EmpData == null || mte.EmpData.Count == 0)
            {
                return false;
            }
            int id = APExternal.ToInt(mte.EmpData["EmployeeID"], 0);
            string serial = mte.Serial;
            DateTime time = mte.EventTime;
            if (id < 1)
            {
                return false;
            }
            //能查询到最后一次刷卡信息
            if (HistoryIgnoreTimeList.ContainsKey(serial))
            {
                var LastEvent = HistoryIgnoreTimeList[serial];
                //如果不是同一个人，更新时间退出
                if (LastEvent.id != id)
                {
                    LastEvent.id = id;
                    LastEvent.time = time;
                    return false;
                }
                //如果时间在预计范围内,是最近刷卡的事件处理
                bool IsEvent = LastEvent.time.AddSeconds(AcsSystem.GlobalAPConfig.ACSBaseConfig.DataModel.HistoryIgnoreTime) > time;
                if (!IsEvent)
                {
                    LastEvent.time = time;
                }
                return IsEvent;
            }
            HistoryIgnoreTime HistoryIgnore = new HistoryIgnoreTime();
            HistoryIgnore.id = id;
            HistoryIgnore.time = time;
            HistoryIgnoreTimeList[serial] = HistoryIgnore;
            return false;
        }
        private class HistoryIgnoreTime
        {
            public int id { get; set; }
            public DateTime time { get; set; }
        }
    }
}
