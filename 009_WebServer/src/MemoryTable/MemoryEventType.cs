/*
 * Caches the TEventType table keyed by EventID and serves each event type's name, colour, alarm
 * flag and voice. QueryData starts a background reload that reads the whole table and swaps in a
 * newly built dictionary. Readers keep the old data until the new one is complete, and a failed
 * load leaves the old data in place. Name and colour fall back to their Default columns when
 * empty, and both return "" for an unknown type.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 事件类型 TEventType 缓存：事件名称、前景色、是否报警、语音
    /// </summary>
    public class MemoryEventType : MemoryTask
    {
        public MemoryEventType() : base()
        {
            // GetEventType looks rows up by DictionaryName[0], so this key must stay first.
            DictionaryName.Add("EventID");//主键
        }

        public override void QueryData()
        {
            // Returns at once; lookups made straight after still see the previous data.
            Task.Factory.StartNew(() => { Reload(); });
        }

        /// <summary>
        /// 同步重新加载
        /// </summary>
        void Reload()
        {
            try
            {
                string sql = "select * from TEventType";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                // A null table returns without logging and keeps the current cache.
                if (data == null)
                    return;
                CacheLog.SetLog("MemoryEventType:加载数量-" + data.Rows.Count.ToString());
                Dictionary<string, Hashtable> newData = new Dictionary<string, Hashtable>();
                DictionariesCache.Add(ref newData, DictionaryName, data);
                // Assigned only after newData is fully built, so readers never see a half-filled
                // dictionary.
                Data = newData;
            }
            catch (Exception ex)
            {
                CacheLog.SetLog("MemoryEventType-QueryData:" + ex.ToString());
            }
        }

        /// <summary>
        /// 事件类型的一行（没有时为 null）
        /// </summary>
        public Hashtable GetEventType(int eventType)
        {
            return DictionariesCache.GetData(Data, DictionaryName[0], eventType.ToString(), false);
        }

        /// <summary>
        /// 事件名称（Event 为空时用 DefaultEvent）
        /// </summary>
        public string GetCacheEventTypeString(string eventType)
        {
            // A non-numeric string becomes -1. For example, "abc" is looked up as event type -1.
            Hashtable row = GetEventType(APExternal.ToInt(eventType, -1));
            if (row == null)
                return "";
            string name = APExternal.ToString(row["Event"], "");
            return name != "" ? name : APExternal.ToString(row["DefaultEvent"], "");
        }

        /// <summary>
        /// 事件前景色（FrontColor 为空时用 DefaultFrontColor）
        /// </summary>
        public string GetEventFrontColor(int eventType)
        {
            Hashtable row = GetEventType(eventType);
            if (row == null)
                return "";
            string color = APExternal.ToString(row["FrontColor"], "");
            return color != "" ? color : APExternal.ToString(row["DefaultFrontColor"], "");
        }

        /// <summary>
        /// 按事件类型填写事件的名称、颜色、报警标志和语音
        /// </summary>
        public void SetEventData(ref RAcsEvent data, int eventType)
        {
            if (data == null)
                return;
            Hashtable row = GetEventType(eventType);
            // This call and GetEventFrontColor each look the row up again. When no row exists,
            // both set "" while isAlarm and Voice keep whatever values data already had.
            data.EventTypeStr = GetCacheEventTypeString(eventType.ToString());
            data.FrontColor = GetEventFrontColor(eventType);
            if (row != null)
            {
                // Only the value 1 sets the flag; a missing or non-numeric IsAlarm counts as 0.
                data.isAlarm = APExternal.ToInt(row["IsAlarm"], 0) == 1;
                data.Voice = APExternal.ToString(row["Voice"], "");
            }
        }
    }
}
