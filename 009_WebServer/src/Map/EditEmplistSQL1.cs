/*
 * Buffers changes to the TMapCountTemp table in memory, batch by batch, and writes each batch to
 * the database in Save. The guid names the batch, and a call with a null guid does nothing.
 * AddEmplist adds rows to a DataTable for the batch. UpdateEmpList and RemoveEmpList first try to
 * change or drop a row that is still waiting in that table; only if none matches do they queue an
 * update or delete entry. Save then bulk-copies the waiting rows, runs one combined delete, and
 * sends the updates in groups of ten, dropping the guid's entries as each phase ends. The three
 * static Hashtables are shared by every caller of the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace WebServer.Map
{
    public class EditEmplistSQL1
    {
        /// <summary>
        /// Maps each guid to a DataTable of rows waiting to be bulk-copied. The table is built by
        /// AddColumns on the first add for that guid.
        /// </summary>
        private static System.Collections.Hashtable taskList = new System.Collections.Hashtable();
        /// <summary>
        /// Maps each guid to an ArrayList of Hashtables holding EventStamp and MapObjID. Save turns
        /// each entry into one OR term of a single delete.
        /// </summary>
        private static System.Collections.Hashtable taskDeleteList = new System.Collections.Hashtable();
        /// <summary>
        /// Maps each guid to a List of Hashtables with MapObjID, EmpID, EventTime and EventStamp.
        /// UpdateEmpList overwrites an existing match, so the list holds at most one entry per
        /// (MapObjID, EmpID) pair.
        /// </summary>
        private static System.Collections.Hashtable taskUpdateList = new System.Collections.Hashtable();
        /// <summary>
        /// Appends one row built from the event to the guid's waiting table. Any exception is
        /// logged and not rethrown, so callers never see a failure here.
        /// </summary>
        public static void AddEmplist(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, string guid = null)
        {
            try
            {
                if (guid != null)
                {
                    DataTable dt = taskList[guid] as DataTable;
                    // The first add for a guid creates the table; later adds reuse the one already
                    // stored.
                    if (dt == null)
                    {
                        dt = AddColumns();
                    }

                    DataRow dr = dt.NewRow();

                    dr = SetRow(ref m_data, Data, Field, ByGroup, Name, dr);
                    dt.Rows.Add(dr);

                    // Storing the table back matters only when it was just created; for an
                    // existing table it reassigns the same object.
                    taskList[guid] = dt;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.AddEmplist:" + ex.ToString());
            }
        }

        /// <summary>
        /// Records a new EventTime and EventStamp for an employee on a map object, choosing the
        /// cheapest place to apply it.
        /// </summary>
        public static void UpdateEmpList(string EmpID, string MapObjID, string EventTime, string EventStamp, string guid = null)
        {
            try
            {
                if (guid != null)
                {
                    List<Hashtable> tasklistItem = taskUpdateList[guid] as List<Hashtable>;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new List<Hashtable>();

                    }
                    var plist = taskList[guid] as DataTable;

                    // A row still waiting for the bulk copy is edited in place and the method
                    // returns. Example: AddEmplist for EmpID "E1" on "M1", then
                    // UpdateEmpList("E1","M1",...) before Save, changes that row, and no UPDATE is
                    // queued.
                    if (plist != null)
                    {
                        var l = from t in plist.AsEnumerable()
                                where t["MapObjID"].ToString() == MapObjID && t["EmpID"].ToString() == EmpID
                                select t;
                        if (l.Count() > 0)
                        {
                            var r = l.First();
                            r["EventTime"] = EventTime;
                            r["EventStamp"] = EventStamp;
                            return;
                        }
                    }


                    // Otherwise an update already queued for the same pair is overwritten, so only
                    // the latest time and stamp reach the database.
                    var res = from t in tasklistItem
                              where t["MapObjID"].ToString() == MapObjID && t["EmpID"].ToString() == EmpID
                              select t;
                    if (res.Count() > 0)
                    {
                        var hs = res.First();
                        hs["EventTime"] = EventTime;
                        hs["EventStamp"] = EventStamp;

                    }
                    else
                    {
                        var hs = new Hashtable();
                        hs["MapObjID"] = MapObjID;
                        hs["EventTime"] = EventTime;
                        hs["EventStamp"] = EventStamp;
                        hs["EmpID"] = EmpID;
                        tasklistItem.Add(hs);
                    }
                    taskUpdateList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.UpdateEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Drops a pending row if one matches; otherwise queues a database delete. EmpID defaults
        /// to "", so the pending-row check finds only rows with an empty EmpID unless the caller
        /// passes one.
        /// </summary>
        public static void RemoveEmpList(ref RMapObject m_data, string EventStamp, string MapObjID, string guid = null, bool isCancelSame = true, string EmpID = "")
        {
            try
            {
                if (guid != null)
                {
                    System.Collections.ArrayList tasklistItem = taskDeleteList[guid] as System.Collections.ArrayList;
                    if (tasklistItem == null)
                    {
                        tasklistItem = new System.Collections.ArrayList();
                    }

                    DataTable dt = taskList[guid] as DataTable;
                    if (dt != null)
                    {
                        var l = from t in dt.AsEnumerable()
                                where t["MapObjID"].ToString() == MapObjID && t["EmpID"].ToString() == EmpID
                                select t;
                        // Only the first matching pending row is removed. Because that row never
                        // reached the database, nothing is queued for it.
                        if (l.Count() > 0)
                        {
                            var r = l.First();
                            dt.Rows.Remove(r);
                            return;
                        }
                    }
                    // The queued delete is keyed on EventStamp and MapObjID only; EmpID is not
                    // part of it.
                    Hashtable ht = new Hashtable();
                    ht["EventStamp"] = EventStamp;
                    ht["MapObjID"] = MapObjID;
                    tasklistItem.Add(ht);
                    taskDeleteList[guid] = tasklistItem;
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.RemoveEmpList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Flushes one batch in three phases, in this order: bulk copy, then delete, then update.
        /// </summary>
        public static void Save(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return;
            }

            try
            {
                #region 拷贝
                DataTable dt = taskList[guid] as DataTable;
                if (dt != null)
                {
                    // Any rows in the table are copied into TMapCountTemp. If the copy fails, it
                    // is logged and the rows are still discarded on the next line.
                    bool b = DBSys.SqlBulkCopyByDatatable("TMapCountTemp", dt);
                    if (!b)
                    {
                        WebServerLog.SetLog("EditEmplistSQL.Save:拷贝失败");
                    }
                    // An exception before this point skips the later phases, and those phases'
                    // entries for the guid stay in their tables.
                    taskList.Remove(guid);
                }
                #endregion

                #region 删除单条
                var removeItem = taskDeleteList[guid] as System.Collections.ArrayList;
                if (removeItem == null)
                {
                    removeItem = new System.Collections.ArrayList();
                }

                if (removeItem.Count > 0)
                {
                    var sql = new StringBuilder();
                    // The terms are wrapped in one parenthesised OR group. Example: entries
                    // (S1,M1) and (S2,M1) give "delete TMapCountTemp where 1=1  and
                    // ((EventStamp='S1' and MapObjID='M1') or (EventStamp='S2' and
                    // MapObjID='M1'))".
                    sql.Append("delete TMapCountTemp where 1=1  and (");

                    // k records whether the first term has been written, so only the later terms
                    // get the " or " prefix.
                    int k = 0;

                    foreach (Hashtable hs in removeItem)
                    {
                        if (k == 0) { sql.Append("(EventStamp='" + SqlText(hs["EventStamp"].ToString()) + "' and MapObjID='" + SqlText(hs["MapObjID"].ToString()) + "')"); k = 1; }
                        else
                        { sql.Append(" or (EventStamp='" + SqlText(hs["EventStamp"].ToString()) + "' and MapObjID='" + SqlText(hs["MapObjID"].ToString()) + "')"); }
                    }
                    sql.Append(")");

                    var b = DBSys.Execute(sql.ToString());
                    if (!b)
                    {
                        WebServerLog.SetLog("EditEmplistSQL.Save:删除失败" + sql);
                    }
                }
                // The delete entries are dropped whether or not the delete succeeded.
                taskDeleteList.Remove(guid);

                #endregion

                #region 更新

                var taskUpdateItem = taskUpdateList[guid] as List<Hashtable>;
                if (taskUpdateItem == null)
                {
                    // With no update list for the guid, Save ends here; the earlier phases have
                    // already cleared their entries.
                    return;
                }

                if (taskUpdateItem.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    int i = 0;

                    foreach (Hashtable ht in taskUpdateItem)
                    {
                        string mapobjid = ht["MapObjID"].ToString();
                        string eventTime = ht["EventTime"].ToString();
                        string eventStamp = ht["EventStamp"].ToString();
                        string empid = ht["EmpID"].ToString();
                        // Each UPDATE ends with a space, so statements can be concatenated into
                        // one command text.
                        sb.Append(string.Format("update TMapCountTemp set  EventTime='{0}',EventStamp='{1}' where EmpID='{2}' and MapObjID='{3}' ", SqlText(eventTime), SqlText(eventStamp), SqlText(empid), SqlText(mapobjid)));
                        i++;
                        // Every ten statements are sent as one Execute. Example: 23 updates run as
                        // batches of 10 and 10, then the remaining 3 below.
                        if (i == 10)
                        {
                            var b = DBSys.Execute(sb.ToString());
                            if (!b)
                            {
                                WebServerLog.SetLog("EditEmplistSQL.Save:更新失败");
                            }
                            i = 0;
                            sb = new StringBuilder();
                        }
                    }
                    if (sb.ToString().Length > 0)
                    {
                        var b = DBSys.Execute(sb.ToString());
                        if (!b)
                        {
                            WebServerLog.SetLog("EditEmplistSQL.Save:更新失败");
                        }
                    }
                }
                taskUpdateList.Remove(guid);


                #endregion

            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.Save:" + ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' literal, and turns null into
        /// "". Example: O'Brien becomes O''Brien.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Copies the event fields into the row. SysTime takes the current time when the row is
        /// added, not when it is saved.
        /// </summary>
        private static DataRow SetRow(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, DataRow dr)
        {
            dr["MapObjID"] = m_data.id;
            dr["isAlarm"] = false;
            dr["EmpID"] = Data.Emp.EmpID;
            dr["EventType"] = Data.EventType;
            dr["EventStamp"] = Data.SaveTimeStamp;
            dr["EventTime"] = Data.Datetime;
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
        /// Defines the column set of the DataTable that Save hands to SqlBulkCopyByDatatable;
        /// EventTime and SysTime are DateTime, and isAlarm, EventType, ControlID, DoorID and Reader
        /// are int.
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
    }
    public class DataMapEmpList
    {
        public ArrayList AddData = new ArrayList();
        public ArrayList DeleteData = new ArrayList();
    }
}
