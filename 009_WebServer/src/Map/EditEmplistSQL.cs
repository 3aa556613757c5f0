/*
 * Keeps the TMapCountTemp table in step with incoming access events; each row there is one
 * employee event counted against a map object. AddEmplist, UpdateEmpList and RemoveEmpList insert,
 * retime or drop rows, and each does nothing when no guid is passed. TestingMapCountProcess trims
 * each employee down to their latest row on a map object. GetMapCount then turns the remaining
 * rows into a count per labelCount map object. AddColumns and BatchAddTMapCountTemp work as a pair
 * for bulk loading, and TestingMapCount calls a stored procedure for one map object.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using WebServer;
using WebServer.Controller;

namespace WebServer.Map
{
    public class EditEmplistSQL
    {
        static Hashtable taskList = new Hashtable();    //改变人数的任务数量
        static Hashtable taskDeleteList = new Hashtable();    //改变人数的任务数量
        static Hashtable taskUpdateList = new Hashtable();    //改变人数的任务数量

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null passes through as null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 添加一条记录到临时表 
        /// </summary>
        /// <param name="Data">事件数据</param>
        /// <param name="Field">抓拍相关URL</param>
        /// <param name="ByGroup">分组字段</param>
        /// <param name="Name">分组字段描述</param>
        /// <param name="guid">通信标识符</param>
        public static void AddEmplist(ref RMapObject m_data, RAcsEvent Data, 
            string Field, string ByGroup, string Name, string guid = null)
        {
            try
            {
                // A null guid makes the call a no-op; any other value, including an empty string,
                // lets the insert run.
                if (guid == null)
                {
                    return;
                }

                // The Hashtable's keys share names with the @ placeholders in the INSERT, so each
                // value lines up with its parameter by name; SetRow stamps SysTime with the
                // current local time, formatted like EventTime.
                Hashtable row = new Hashtable();
                row = SetRow(ref m_data, Data, Field, ByGroup, Name, row);
               
                const string sql = "INSERT INTO TMapCountTemp(MapObjID,isAlarm,EmpID,EventType,EventStamp,EventTime,SysTime,ControlID,DoorID,Reader,Field,ByGroup,[Name]) VALUES(@MapObjID,@isAlarm,@EmpID,@EventType,@EventStamp,@EventTime,@SysTime,@ControlID,@DoorID,@Reader,@Field,@ByGroup,@Name)";

                // A false result is only logged, and exceptions are caught and logged too, so a
                // failed insert never reaches the caller.
                bool ret = DBSys.Execute(sql, row);
                if (!ret)
                {
                    WebServerLog.SetLog("EditEmplistSQL.Save:拷贝失败");
                }
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.AddEmplist:" + ex.ToString());
            }
        }

        public static void UpdateEmpList(string EmpID,string MapObjID,string EventTime ,string EventStamp, string guid = null)
        {
            try
            {
                if (guid == null)
                {
                    return;
                }
                // Changes the times on every row for this employee on this map object, not just
                // one row; each value is quote-escaped before it is placed in its literal.
                string sqlUpdate = string.Format(@"update TMapCountTemp set  EventTime='{0}',EventStamp='{1}' where EmpID='{2}' and MapObjID='{3}' ", EscapeSql(EventTime), EscapeSql(EventStamp), EscapeSql(EmpID), EscapeSql(MapObjID));
                DBSys.Execute(sqlUpdate, null);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.UpdateEmpList:" + ex.ToString());
            }

        }


        public static void RemoveEmpList(ref RMapObject m_data, string EventStamp, string MapObjID, 
            string guid = null, bool isCancelSame = true, string EmpID = "")
        {
            try
            {
                if (guid == null)
                {
                    return;
                }
                // Removes every row for this map object that carries the given event stamp;
                // escaping keeps a quote in either value from ending the literal early.
                string sqlDel = string.Format(@"delete TMapCountTemp where EventStamp='{0}' and MapObjID='{1}'", EscapeSql(EventStamp), EscapeSql(MapObjID));
                DBSys.Execute(sqlDel, null);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("EditEmplistSQL.RemoveEmpList:" + ex.ToString());
            }

        }

        public static void Save(string guid)
        {
        }
       
        /// <summary>
        /// Copies the event's fields into a DataRow under the TMapCountTemp column names; EventTime
        /// and SysTime are stored as text in AcsTime.TimeLongFormat.
        /// </summary>
        static DataRow SetRow(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, DataRow dr)
        {
            dr["MapObjID"] = m_data.id;
            dr["isAlarm"] = false;
            dr["EmpID"] = Data.Emp.EmpID;
            dr["EventType"] = Data.EventType;       
            dr["EventStamp"] = Data.SaveTimeStamp;
            dr["EventTime"] = Data.Datetime.ToString(AcsTime.TimeLongFormat);
            dr["SysTime"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            dr["ControlID"] = Data.ControlID;
            dr["DoorID"] = Data.DoorID;
            dr["Reader"] = Data.Reader;
            dr["Field"] = Field;
            dr["ByGroup"] = ByGroup;
            dr["Name"] = Name;
            return dr;
        }
        /// <summary>
        /// Same mapping as the DataRow overload, producing the named values that AddEmplist passes
        /// to DBSys.Execute.
        /// </summary>
        static Hashtable SetRow(ref RMapObject m_data, RAcsEvent Data, string Field, string ByGroup, string Name, Hashtable dr)
        {
            dr["MapObjID"] = m_data.id;
            dr["isAlarm"] = false;
            dr["EmpID"] = Data.Emp.EmpID;
            dr["EventType"] = Data.EventType;
            dr["EventStamp"] = Data.SaveTimeStamp;
            dr["EventTime"] = Data.Datetime.ToString(AcsTime.TimeLongFormat);
            dr["SysTime"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            dr["ControlID"] = Data.ControlID;
            dr["DoorID"] = Data.DoorID;
            dr["Reader"] = Data.Reader;
            dr["Field"] = Field;
            dr["ByGroup"] = ByGroup;
            dr["Name"] = Name;
            return dr;
        }


        /// <summary>
        /// Builds an empty table whose thirteen typed columns carry the names used by the INSERT in
        /// AddEmplist, so callers can fill rows and hand the table to BatchAddTMapCountTemp.
        /// </summary>
        public static DataTable AddColumns()
        {
            DataTable dr = new DataTable();

            dr.Columns.Add("MapObjID", typeof(string));
            dr.Columns.Add("isAlarm", typeof(int));
            dr.Columns.Add("EmpID", typeof(string));
            dr.Columns.Add("EventType", typeof(int));
            dr.Columns.Add("EventStamp", typeof(string));
            dr.Columns.Add("EventTime", typeof(DateTime));
            dr.Columns.Add("SysTime", typeof(DateTime));
            dr.Columns.Add("ControlID", typeof(int));
            dr.Columns.Add("DoorID", typeof(int));
            dr.Columns.Add("Reader", typeof(int));
            dr.Columns.Add("Field", typeof(string));
            dr.Columns.Add("ByGroup", typeof(string));
            dr.Columns.Add("Name", typeof(string));
            return dr;
        }

        /// <summary>
        /// 调相关存储过程
        /// </summary>
        /// <param name="strMapObjID"></param>
        public static void TestingMapCount(string strMapObjID)
        {
            // Passes the map object ID as an NVarChar(50) parameter to the TestingMapCount
            // procedure.
            System.Data.SqlClient.SqlParameter[] parameters ={
                new System.Data.SqlClient.SqlParameter("@MapObjID",System.Data.SqlDbType.NVarChar,50)};
            parameters[0].Value = strMapObjID;

            int outno;
            DBSys.RunProcedure("TestingMapCount", parameters, out outno);
        }

        public static void TestingMapCountProcess(string strMapObjID)
        {
            // One command returns two result sets: table 0 lists employees with more than one row
            // on this map object, and table 1 holds every row of that map object with its SysTime
            // and EventTime.
            string sql = @"SELECT a.EmpID,a.zs FROM ( SELECT tct.EmpID,COUNT(tct.EmpID) AS zs FROM TMapCountTemp tct 
            WHERE tct.MapObjID='" + EscapeSql(strMapObjID) + "' GROUP BY tct.EmpID)a WHERE zs>1 SELECT tct.MapObjID, tct.EmpID, tct.SysTime, tct.EventTime FROM TMapCountTemp tct WHERE tct.MapObjID='" + EscapeSql(strMapObjID) + "'";

            DataSet ds = DBSys.Query(sql);
            // Only table 0 is checked for rows; when no employee is duplicated, the method does
            // nothing.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataTable dt = ds.Tables[0];//大于1个的人员列表
                DataTable dt1 = ds.Tables[1];//考勤过程
                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in dt.Rows)//遍历大于1个人的集合
                {
                    string empid = APExternal.ToString(dr["EmpID"]);
                    // Orders this employee's rows by EventTime ascending, so the last row is the
                    // latest event.
                    var row = dt1.AsEnumerable().Where(t => t["EmpID"].ToString() == empid).OrderBy(t => DateTime.Parse(t["EventTime"].ToString()));
                    if(row.Count() > 0)
                    {
                        //此人下的考勤过程临时数据集合
                        DataTable dr1 = row.CopyToDataTable();
                        // Stops one short of the end, queuing a delete for every row except the
                        // latest; rows at 08:00, 09:00 and 10:00 yield deletes for 08:00 and 09:00
                        // and keep 10:00. Each delete also matches on SysTime, so only those
                        // earlier rows go.
                        for (int i = 0; i < dr1.Rows.Count - 1; i++)
                        {
                            DataRow dr2 = dr1.Rows[i];
                            sb.Append(" DELETE FROM TMapCountTemp WHERE MapObjID='" + EscapeSql(dr2["MapObjID"].ToString()) + "' AND EmpID='" + EscapeSql(dr2["EmpID"].ToString()) + "' AND SysTime='" + EscapeSql(dr2["SysTime"].ToString()) + "'");
                        }
                    }      
                }
                // All queued deletes run as one batch command.
                DBSys.Execute(sb.ToString(), null);
            }
        }

        public static DataTable GetMapCount()
        {
            // Counts rows per MapObjID and keeps only IDs that are labelCount entries in TUserMap;
            // a labelCount object with no rows is absent from the result rather than shown as
            // zero.
            string sql = @"SELECT * FROM (SELECT tct.MapObjID AS id,COUNT(tct.MapObjID) AS number FROM TMapCountTemp tct GROUP BY tct.MapObjID)a WHERE a.id IN(SELECT tm.id FROM TUserMap tm WHERE tm.MapType ='labelCount')";
            DataTable dt = DBSys.QueryDataTable(sql);
            return dt;
        }

        public static void DeleteTMapCountTemp(string empid, List<string> mapObjIDList)
        {
            // Returns early on a null or empty list, since an empty IN () would not be valid SQL.
            if (mapObjIDList == null || mapObjIDList.Count == 0)
            {
                return;
            }
            else
            {
                StringBuilder sb = new System.Text.StringBuilder();
                foreach (var item in mapObjIDList)
                {
                    // Each ID is quoted and prefixed with a comma, and Substring(1) below drops
                    // the first comma; e.g. a and b give ,'a','b' and then 'a','b'.
                    sb.Append(",'" + EscapeSql(item) + "'");
                }

                string sql = string.Format("DELETE FROM TMapCountTemp WHERE EmpID='" + EscapeSql(empid) + "' AND MapObjID IN({0})", sb.ToString().Substring(1));
                DBSys.Execute(sql, null);
            }
        }

        public static void BatchAddTMapCountTemp(DataTable dt)
        {
            // Copies the table's rows into TMapCountTemp in one bulk operation; a table from
            // AddColumns carries matching column names.
            DBSys.SqlBulkCopyByDatatable("TMapCountTemp", dt);
        }
    }
}
