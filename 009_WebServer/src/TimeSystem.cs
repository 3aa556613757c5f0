/*
 * Reads and writes attendance schedule records for a web front end, taking JSON strings in and
 * returning JSON-encoded results through APExternal. Most queries go through DBSys with named
 * parameters held in a Hashtable. QueryObjectTimeSystem instead calls a stored procedure and hands
 * its DataSet to the Mediator, which lays the schedule out over the requested date range. Writes
 * return the boolean reported by DBSys.Execute.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace WebServer
{
    public class TimeSystem
    {
        /// <summary>
        /// Used only by QueryObjectTimeSystem; a null mediator fails only when that method runs.
        /// </summary>
        private Mediator mediator;
        public TimeSystem(Mediator _mediator)
        {
            mediator = _mediator;
        }

        public string GetTimeSystem(string type)
        {
            string oldStrSql = @"Select KQSystemID,KQObject,SPSelect,ID,ObjectName,BeginDate,EndDate,TimeStandID,
                    TimeStandName,IndexFirst,FieldName from VKQSystem";

            Hashtable data = null;
            // A null or empty type lists every record; otherwise the filter value is bound as a
            // parameter, not concatenated into the SQL.
            if (!string.IsNullOrEmpty(type))
            {
                oldStrSql += " where KQObject=@KQObject";
                data = new Hashtable();
                data["KQObject"] = type;
            }
            // Requests sorting by KQSystemID ascending from page 1; DBUtil wraps the SQL for this
            // order and shapes the result rows with the same page object.
            APPage page = new APPage("", "", "KQSystemID", "asc", 1, 0);
            string strSql = DBUtil.GetsortOrder(oldStrSql, page, "KQSystemID");

            ArrayList list = DBSys.Select(strSql, data);
            Hashtable rs = DBUtil.GetSelectRs(list, page);

            return APExternal.Encode(rs);
        }

        public bool AddTimeSystem(string json)
        {
            Hashtable jsondata = APExternal.ToHashtable(json);
            Hashtable addDatas;
            string strSql;
            // Any exception, such as a missing JSON key or an unparsable date, is swallowed and
            // the method returns false.
            try
            {
                addDatas = new Hashtable();
                addDatas["KQObject"] = jsondata["choiceType"];
                addDatas["ID"] = jsondata["choiceID"];
                // Both dates keep only their day part, rendered with AcsTime.TimeShortFormat, and
                // the time is fixed at 00:00:00.
                addDatas["BeginDate"] = DateTime.Parse(jsondata["FrmTime"].ToString()).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                addDatas["EndDate"] = DateTime.Parse(jsondata["ToTime"].ToString()).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                addDatas["TimeStandID"] = jsondata["TimeStandID"];
                addDatas["IndexFirst"] = jsondata["IndexFirst"];
                // Only the exact text "true" maps to 1; any other text, including other casings,
                // maps to 0.
                addDatas["SPSelect"] = jsondata["Only2"].ToString() == "true" ? 1 : 0;

                // A _state of "edit" updates the row named by KQSystemID; any other value inserts
                // a new row.
                if (jsondata["_state"].ToString() == "edit")//编辑返回数据
                {

                    addDatas["KQSystemID"] = jsondata["KQSystemID"];
                    strSql = "UPDATE TKQTimeSystem SET KQObject = @KQObject,ID = @ID,BeginDate = @BeginDate,EndDate = @EndDate,TimeStandID = @TimeStandID,IndexFirst = @IndexFirst,SPSelect = @SPSelect WHERE KQSystemID=@KQSystemID";

                }
                else
                {
                    strSql = "INSERT INTO TKQTimeSystem(KQObject,ID,BeginDate,EndDate,TimeStandID,IndexFirst,SPSelect) VALUES(@KQObject,@ID,@BeginDate,@EndDate,@TimeStandID,@IndexFirst,@SPSelect)";
                }
                return DBSys.Execute(strSql, addDatas);
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 查询指定对象在时间段内的排班
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string QueryObjectTimeSystem(string json)
        {
            // Nothing here catches, so a missing or non-numeric field throws to the caller.
            Hashtable jsondata = APExternal.ToHashtable(json);
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@ID", SqlDbType.Int),
                new SqlParameter("@JobID", SqlDbType.Int),
                new SqlParameter("@DeptID", SqlDbType.Int),
                new SqlParameter("@KQObject", SqlDbType.Int),
                new SqlParameter("@STime", SqlDbType.DateTime),
                new SqlParameter("@ETime", SqlDbType.DateTime)};
            param[0].Value = int.Parse(jsondata["ID"].ToString());
            param[1].Value = int.Parse(jsondata["JobID"].ToString());
            param[2].Value = int.Parse(jsondata["DeptID"].ToString());
            param[3].Value = int.Parse(jsondata["KQObject"].ToString());
            // The times are passed as strings for ADO.NET to convert to DateTime; the same strings
            // are parsed again below to bound the schedule.
            param[4].Value = jsondata["sTime"].ToString();
            param[5].Value = jsondata["eTime"].ToString();
            DataSet ds = DBSys.RunProcedure("QueryObjectTimeSystem", param, "ds1");
            DataTable dataTable = mediator.SchedulingShow(ds, DateTime.Parse(jsondata["sTime"].ToString()), DateTime.Parse(jsondata["eTime"].ToString()));
            return APExternal.Encode(dataTable); ;
        }


        public string QueryObjectTimeSystemList(string json)
        {
            Hashtable jsondata = APExternal.ToHashtable(json);
            Hashtable data = new Hashtable();
            data["ID"] = jsondata["ID"];
            data["KQObject"] = jsondata["KQObject"];
            // Only the date format code is concatenated into the SQL, while ID and KQObject stay
            // parameters; the inner joins drop schedules whose stand or matching field (Item equal
            // to IndexFirst) is missing, and rows come ordered by BeginDate descending.
            string strSql = @"SELECT KQSystemID,KQObject,DeptLevel,ID,CONVERT(varchar(100), BeginDate, " + AcsTime.SqlShortFormatType + @")AS BeginDate,CONVERT(varchar(100), EndDate, " + AcsTime.SqlShortFormatType + @")AS EndDate,TKQTimeSystem.TimeStandID,IndexFirst,SPSelect,ts.TimeStandName,tf.FieldName FROM TKQTimeSystem JOIN TKQTimeStand ts ON ts.TimeStandID=TKQTimeSystem.TimeStandID JOIN TKQTimeField tf ON tf.TimeStandID=ts.TimeStandID AND tf.Item=TKQTimeSystem.IndexFirst WHERE ID=@ID and KQObject=@KQObject ORDER BY BeginDate desc";
            ArrayList list = DBSys.Select(strSql, data);
            return APExternal.Encode(list);
        }

        /// <summary>
        /// 删除排班记录
        /// </summary>
        /// <returns></returns>
        public bool RemoveTimeSystem(string ID)
        {
            // Deletes by KQSystemID and returns whatever DBSys.Execute reports, including for an
            // ID that matches no row.
            Hashtable RowID = new Hashtable();
            RowID["KQSystemID"] = ID;
            string strSql = "DELETE FROM TKQTimeSystem WHERE KQSystemID=@KQSystemID";
            return DBSys.Execute(strSql, RowID);
        }
    }
}
