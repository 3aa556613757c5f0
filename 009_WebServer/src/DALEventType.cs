/*
 * Reads and edits the event-type table through parameterized SQL. Every write reloads the
 * in-memory EventType cache, so a new name or color is used without a restart. The restore methods
 * copy the Default* columns back over the current name and color.
 */
using System;
using System.Collections;
using System.Data;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 事件类型 TEventType: 名称/颜色/是否通知, Default* 为出厂值
    /// </summary>
    public class DALEventType
    {
        /// <summary>
        /// 事件类型列表; data 可带 key(名称模糊)、IsAlarm
        /// </summary>
        public static DataTable QueryEventTypeList(Hashtable data)
        {
            // EventID is returned a second time as id for callers that expect that column name.
            string sql = "select EventID,Event,DefaultEvent,FrontColor,DefaultFrontColor,IsAlarm,IsNotify,Voice,EventID as id from TEventType where 1=1";
            Hashtable hs = new Hashtable();
            if (data != null)
            {
                string key = APExternal.ToString(data["key"], "");
                if (key != "")
                {
                    // One key matches either the current or the factory name, anywhere in the
                    // text.
                    sql += " and (Event like '%' + @key + '%' or DefaultEvent like '%' + @key + '%')";
                    hs["key"] = key;
                }
                string isAlarm = APExternal.ToString(data["IsAlarm"], "");
                if (isAlarm != "")
                {
                    sql += " and IsAlarm=@IsAlarm";
                    // An IsAlarm value that is not numeric filters on 0.
                    hs["IsAlarm"] = APExternal.ToInt(isAlarm, 0);
                }
            }
            sql += " order by EventID";
            return DBSys.Query(sql, hs).Tables[0];
        }

        /// <summary>
        /// 改一条: {EventID, Event, FrontColor, IsNotify, Voice}
        /// </summary>
        public static bool UpdateEventType(Hashtable data)
        {
            if (data == null) return false;
            string sql = "update TEventType set Event=@Event,FrontColor=@FrontColor,IsNotify=@IsNotify,Voice=@Voice where EventID=@EventID";
            Hashtable hs = new Hashtable();
            // Either EventID or id is accepted; when both are missing the value is -1.
            hs["EventID"] = APExternal.ToInt(data["EventID"] ?? data["id"], -1);
            hs["Event"] = APExternal.ToString(data["Event"], "");
            hs["FrontColor"] = APExternal.ToString(data["FrontColor"], "");
            // A missing IsNotify is saved as 1.
            hs["IsNotify"] = APExternal.ToInt(data["IsNotify"], 1);
            hs["Voice"] = APExternal.ToString(data["Voice"], "");
            bool ok = DBSys.Execute(sql, hs);
            // The cache is reloaded even when the update fails.
            ReloadCache();
            return ok;
        }

        /// <summary>
        /// 恢复一条为出厂名称/颜色
        /// </summary>
        public static bool RestoreOneEventType(string strEventID)
        {
            Hashtable hs = new Hashtable();
            hs["EventID"] = APExternal.ToInt(strEventID, -1);
            bool ok = DBSys.Execute("update TEventType set Event=DefaultEvent,FrontColor=DefaultFrontColor where EventID=@EventID", hs);
            ReloadCache();
            return ok;
        }

        /// <summary>
        /// 全部恢复为出厂名称/颜色
        /// </summary>
        public static bool RestoreAllEventType()
        {
            bool ok = DBSys.Execute("update TEventType set Event=DefaultEvent,FrontColor=DefaultFrontColor", new Hashtable());
            ReloadCache();
            return ok;
        }

        /// <summary>
        /// Cache errors are swallowed, so the database result is still returned to the caller.
        /// </summary>
        private static void ReloadCache()
        {
            try
            {
                MemoryTBHandle.EventType.Load();
            }
            catch (Exception) { }
        }
    }
}
