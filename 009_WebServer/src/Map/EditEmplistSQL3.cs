/*
 * Builds T-SQL text for changes to TMapCountTemp, queues it per guid in two static lists, and runs
 * it in Save. BJtaskList collects the delete-then-insert from AddBJEmplist together with the
 * DeleteEmp, RemoveBJEmpList and UpdateEmpList statements. taskList collects the plain inserts
 * from AddEmplist and the oldest-row deletes from RemoveEmpList. Save runs BJtaskList's statements
 * first and taskList's second, each as one command, or in groups of ten once the text reaches 4000
 * characters. Recalculate queues inserts for the latest event of the day per employee, saves them,
 * and reloads the map object's items through DALMapItemSub. Statements are queued only when a guid
 * is given.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace WebServer.Map
{
    public class EditEmplistSQL3
    {
        /// <summary>
        /// Maps each guid to a List&lt;string&gt; of SQL statements. Save runs this list before
        /// taskList.
        /// </summary>
        private static System.Collections.Hashtable BJtaskList = new System.Collections.Hashtable();
        /// <summary>
        /// Queues one entry that first deletes every row for (MapObjID, EmpID) and then inserts the
        /// new one, so that pair is left holding the freshly inserted row.
        /// </summary>
        public static void AddBJEmplist(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, string guid = null)
        {
            try
            {
                string delSql = string.Format(" DELETE FROM TMapCountTemp WHERE MapObjID='{0}' AND EmpID='{1}'", SqlText(m_data.id), SqlText(Data.Emp.EmpID));

                // isAlarm is written as the literal 0, times are formatted with
                // AcsTime.TimeLongFormat, and numeric fields go in unquoted. Each statement starts
                // with a space so queued statements can be joined directly.
                string insertSql = string.Format(" INSERT INTO TMapCountTemp(MapObjID,isAlarm,EmpID,EventType,EventStamp,EventTime,SysTime,ControlID,DoorID,Reader,Field,ByGroup,[Name])  VALUES ('{0}',{1},'{2}',{3},'{4}','{5}','{6}',{7},{8},{9},'{10}','{11}','{12}')", SqlText(m_data.id), 0, SqlText(Data.Emp.EmpID), Data.EventType, SqlText(Data.SaveTimeStamp), Data.Datetime.ToString(AcsTime.TimeLongFormat), DateTime.Now.ToString(AcsTime.TimeLongFormat), Data.ControlID, Data.DoorID, Data.Reader, SqlText(Field), SqlText(ByGroup), SqlText(Name));

                // The SQL is built even when guid is null, but it is queued only when a guid is
                // given.
                if (guid != null)
                {
                    List<string> tasklistItem = BJtaskList[guid] as List<string>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<string>();
                    }
                    tasklistItem.Add(delSql + insertSql);
                    BJtaskList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.AddEmplist:" + ex.ToString());
            }
        }


        /// <summary>
        /// Queues a delete of every row for the (MapObjID, EmpID) pair. Unlike the other queuing
        /// methods, it has no try/catch.
        /// </summary>
        public static void DeleteEmp(string oid, string empid, string guid = null)
        {
            string delSql = string.Format(" DELETE FROM TMapCountTemp WHERE MapObjID='{0}' AND EmpID='{1}'", SqlText(oid), SqlText(empid));
            if (guid != null)
            {
                List<string> tasklistItem = BJtaskList[guid] as List<string>;
                if (tasklistItem == null)
                {
                    tasklistItem = new List<string>();
                }
                tasklistItem.Add(delSql);
                BJtaskList[guid] = tasklistItem;
            }
        }

        /// <summary>
        /// Second queue of statements per guid; Save runs it after BJtaskList.
        /// </summary>
        private static Hashtable taskList = new System.Collections.Hashtable();
        /// <summary>
        /// Queues a plain INSERT with no delete first, so repeated calls for the same pair add more
        /// rows.
        /// </summary>
        public static void AddEmplist(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, string guid = null)
        {
            try
            {
                string insertSql = string.Format(" INSERT INTO TMapCountTemp(MapObjID,isAlarm,EmpID,EventType,EventStamp,EventTime,SysTime,ControlID,DoorID,Reader,Field,ByGroup,[Name])  VALUES ('{0}',{1},'{2}',{3},'{4}','{5}','{6}',{7},{8},{9},'{10}','{11}','{12}')", SqlText(m_data.id), 0, SqlText(Data.Emp.EmpID), Data.EventType, SqlText(Data.SaveTimeStamp), Data.Datetime.ToString(AcsTime.TimeLongFormat), DateTime.Now.ToString(AcsTime.TimeLongFormat), Data.ControlID, Data.DoorID, Data.Reader, SqlText(Field), SqlText(ByGroup), SqlText(Name));

                if (guid != null)
                {

                    List<string> tasklistItem = taskList[guid] as List<string>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<string>();
                    }
                    tasklistItem.Add(insertSql);

                    taskList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.AddEmplist:" + ex.ToString());
            }
        }

        /// <summary>
        /// Queues a delete that matches on EmpID and MapObjID only; the EventStamp argument does
        /// not appear in the SQL.
        /// </summary>
        public static void RemoveBJEmpList(ref RMapObject m_data, string EventStamp, string MapObjID, string guid = null, bool isCancelSame = true, string EmpID = "")
        {
            try
            {
                string sql = string.Format(" delete TMapCountTemp where EmpID='{0}' and MapObjID='{1}'", SqlText(EmpID), SqlText(MapObjID));
                if (guid != null)
                {
                    List<string> tasklistItem = BJtaskList[guid] as List<string>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<string>();
                    }
                    tasklistItem.Add(sql);
                    BJtaskList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.RemoveEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Queues a delete on MapObjID for rows whose EventStamp equals that of this employee's
        /// oldest row (by EventTime) on the object. Example: E1 has rows S1 at 08:00 and S2 at
        /// 09:00, so rows stamped S1 on that object are deleted.
        /// </summary>
        public static void RemoveEmpList(ref RMapObject m_data, string EventStamp, string MapObjID, string guid = null, bool isCancelSame = true, string EmpID = "")
        {
            try
            {
                // {0} is EmpID and {1} is MapObjID, used in both the outer and the inner query.
                // The outer WHERE does not filter on EmpID.
                string sql = string.Format(" DELETE FROM TMapCountTemp WHERE MapObjID='{1}' AND EventStamp IN (SELECT TOP 1 TMapCountTemp.EventStamp FROM TMapCountTemp where EmpID='{0}' and MapObjID='{1}' ORDER BY TMapCountTemp.EventTime ASC)", SqlText(EmpID), SqlText(MapObjID));

                if (guid != null)
                {
                    List<string> tasklistItem = taskList[guid] as List<string>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<string>();
                    }
                    tasklistItem.Add(sql);
                    taskList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.RemoveEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Sets only EventTime; the EventStamp argument is not written. The statement goes to
        /// BJtaskList, so it runs before any taskList inserts in the same Save.
        /// </summary>
        public static void UpdateEmpList(string EmpID, string MapObjID, string EventTime, string EventStamp, string guid = null)
        {
            try
            {
                string updateSql = string.Format(" update TMapCountTemp set  EventTime='{0}' where EmpID='{1}' and MapObjID='{2}'", SqlText(EventTime), SqlText(EmpID), SqlText(MapObjID));
                if (guid != null)
                {
                    List<string> tasklistItem = BJtaskList[guid] as List<string>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<string>();
                    }
                    tasklistItem.Add(updateSql);
                    BJtaskList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.UpdateEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs and clears both queues for a guid; a null or empty guid does nothing.
        /// </summary>
        public static void Save(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }

            try
            {
                lock (BJtaskList)
                {
                    List<string> schedule = BJtaskList[guid] as List<string>;
                    // The entry is removed right after it is read, so a later Save for the same
                    // guid will not run these statements again, even if execution fails.
                    BJtaskList.Remove(guid);
                    if (schedule == null)
                    {
                        schedule = new List<string>();
                    }
                    if (schedule.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        bool b = false;
                        foreach (string s in schedule)
                        {
                            sb.Append(s);
                        }

                        string sbstring = sb.ToString();
                        // Text under 4000 characters is sent in one Execute; longer text is sent
                        // in groups of ten statements. Example: 25 statements totalling 5000
                        // characters run as 10, 10 and 5.
                        if (sbstring.Length >= 4000)
                        {
                            sb.Clear();
                            //如果文字大于4000，就每10条执行一次
                            int sbc = 0;
                            foreach (string s in schedule)
                            {
                                sb.Append(s);
                                sbc++;
                                if (sbc == 10)
                                {
                                    b = DBSys.Execute(sb.ToString());
                                    sbc = 0;
                                    sb.Clear();
                                }
                            }
                            if (sbc > 0)
                            {
                                b = DBSys.Execute(sb.ToString());
                            }
                        }
                        else
                        {
                            b = DBSys.Execute(sbstring);
                        }

                        // b holds only the result of the last Execute call. The log line carries
                        // the full joined text, even when the text was sent in groups.
                        if (!b)
                        {
                            WebServerLog.SetLog("EditEmplistSQL.Save:失败" + sbstring);
                        }
                    }
                }

                // Same procedure for taskList. Its inserts and oldest-row deletes therefore run
                // after everything queued on BJtaskList.
                lock (taskList)
                {
                    List<string> schedule = taskList[guid] as List<string>;
                    taskList.Remove(guid);
                    if (schedule == null)
                    {
                        schedule = new List<string>();
                    }
                    if (schedule.Count > 0)
                    {
                        StringBuilder sb = new StringBuilder();
                        bool b = false;
                        foreach (string s in schedule)
                        {
                            sb.Append(s);
                        }

                        string sbstring = sb.ToString();
                        if (sbstring.Length >= 4000)
                        {
                            sb.Clear();
                            //如果文字大于4000，就每10条执行一次
                            int sbc = 0;
                            foreach (string s in schedule)
                            {
                                sb.Append(s);
                                sbc++;
                                if (sbc == 10)
                                {
                                    b = DBSys.Execute(sb.ToString());
                                    sbc = 0;
                                    sb.Clear();
                                }
                            }
                            if (sbc > 0)
                            {
                                b = DBSys.Execute(sb.ToString());
                            }
                        }
                        else
                        {
                            b = DBSys.Execute(sbstring);
                        }

                        if (!b)
                        {
                            WebServerLog.SetLog("EditEmplistSQL.Save:失败2" + sbstring);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.Save:" + ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a '...' literal and turns null into "". Example:
        /// O'Brien becomes O''Brien.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Fills a DataRow from the event; here EventTime is stored as text formatted with
        /// AcsTime.TimeLongFormat.
        /// </summary>
        private static DataRow SetRow(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, DataRow dr)
        {
            dr["MapObjID"] = m_data.id;
            dr["isAlarm"] = false;
            dr["EmpID"] = Data.Emp.EmpID;
            dr["EventType"] = Data.EventType;
            dr["EventStamp"] = Data.SaveTimeStamp;
            dr["EventTime"] = Data.Datetime.ToString(AcsTime.TimeLongFormat);
            dr["SysTime"] = DateTime.Now;
            dr["ControlID"] = Data.ControlID;
            dr["DoorID"] = Data.DoorID;
            dr["Reader"] = Data.Reader;
            dr["Field"] = Field;
            dr["ByGroup"] = ByGroup;
            dr["Name"] = Name;
            return dr;
        }

        /// <summary>
        /// Column layout for TMapCountTemp rows: MapObjID, EmpID, EventStamp, Field, ByGroup and
        /// Name are strings, EventTime and SysTime are DateTime, and the rest are int.
        /// </summary>
        private static DataTable AddColumns()
        {
            var dt = new DataTable();
            dt.Columns.Add("MapObjID", typeof(string));
            dt.Columns.Add("isAlarm", typeof(int));
            dt.Columns.Add("EmpID", typeof(string));
            dt.Columns.Add("EventType", typeof(int));
            dt.Columns.Add("EventStamp", typeof(string));
            dt.Columns.Add("EventTime", typeof(DateTime));
            dt.Columns.Add("SysTime", typeof(DateTime));
            dt.Columns.Add("ControlID", typeof(int));
            dt.Columns.Add("DoorID", typeof(int));
            dt.Columns.Add("Reader", typeof(int));
            dt.Columns.Add("Field", typeof(string));
            dt.Columns.Add("ByGroup", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            return dt;
        }

        /// <summary>
        /// Rebuilds the object's counts from today's events, then reloads its Items from
        /// DALMapItemSub.
        /// </summary>
        public static void Recalculate(ref RMapObject m_data, string strWhere, string guid = null)
        {
            // A non-empty strWhere is added as " and " plus the caller's condition, applied after
            // the join, so it can refer to aliases c or t.
            if (strWhere != "")
            {
                strWhere = " and " + strWhere;
            }

            // For each EmployeeID other than 0, picks the event after midnight today that has no
            // later event for that employee. These rows are joined to TEmployee and kept only
            // where that latest event has Reader 0.
            var sql = "SELECT * FROM (select a.* from TEvent a WHERE a.EventTime > '" + DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 00:00:00' AND a.EmployeeID<>0 \r\nAND not exists(select 1 from TEvent b where b.EmployeeID=a.EmployeeID and b.EventTime>a.EventTime))c LEFT JOIN TEmployee t ON t.EmployeeID=c.EmployeeID WHERE c.Reader=0" + strWhere;
            // A null result leaves the queues, Items and Value unchanged.
            var dt = DBSys.QueryDataTable(sql);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    var Data = new RAcsEvent();
                    Data.Emp = new REmp();
                    Data.Emp.EmpID = APExternal.ToString(dr["EmpID"], "");
                    Data.EventType = APExternal.ToByte(dr["EventType"]);
                    Data.SaveTimeStamp = APExternal.ToString(dr["SaveTimeStamp"], "");
                    // DateTime.Parse throws on an empty or unparseable EventTime. With no
                    // try/catch in this method, that exception leaves Recalculate.
                    Data.Datetime = DateTime.Parse(APExternal.ToString(dr["EventTime"], ""));
                    Data.ControlID = APExternal.ToString(dr["ControlID"], "");
                    Data.DoorID = APExternal.ToString(dr["DoorID"], "");
                    Data.Reader = APExternal.ToByte(dr["Reader"]);
                    // Each row becomes an "in" entry grouped by "EmpID". With a null guid,
                    // AddEmplist queues nothing and Save returns at once.
                    AddEmplist(ref m_data, Data, "in", "EmpID", APExternal.ToString(dr["EmployeeName"], ""), guid);
                }
                // Save runs every statement queued for this guid, including any BJtaskList
                // statements added before this call.
                Save(guid);

                // Items is cleared first, so an empty list from DALMapItemSub returns with Items
                // empty and Value unchanged.
                m_data.Items.Clear();
                ArrayList List = DALMapItemSub.GetbyItemId(m_data.id);
                if (List.Count == 0) { return; }
                // Value is increased, not replaced. Example: Value 3 and 5 rows give 8, with
                // Result "8".
                m_data.Value += List.Count;
                m_data.Result = m_data.Value.ToString();
                foreach (Hashtable r in List)
                {
                    RMapTempObj o = new RMapTempObj();
                    o.MapObjID = APExternal.ToString(r["MapObjID"], "");
                    o.isAlarm = APExternal.ToBoolean(r["isAlarm"]);
                    o.EmpID = APExternal.ToString(r["EmpID"], "");
                    o.EventType = Convert.ToByte(r["EventType"]);
                    o.EventStamp = APExternal.ToString(r["EventStamp"], "");
                    o.EventTime = APExternal.ToDate(r["EventTime"], DateTime.Now);
                    o.ControlID = APExternal.ToInt(r["ControlID"], 0);
                    o.DoorID = APExternal.ToInt(r["DoorID"], 0);
                    o.Reader = Convert.ToByte(r["Reader"]);
                    o.Field = APExternal.ToString(r["Field"], "");
                    o.ByGroup = APExternal.ToString(r["ByGroup"], "");
                    o.Name = APExternal.ToString(r["Name"], "");
                    o.SysTime = APExternal.ToDate(r["SysTime"], DateTime.Now);
                    if (m_data.Items != null)
                    {
                        // Each item is keyed as MapObjID + "_" + EventStamp, for example "M1_S1".
                        m_data.Items.Add(o.MapObjID + "_" + o.EventStamp, o);
                    }
                }
            }
        }
    }
}
