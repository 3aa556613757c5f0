/*
 * Stores and reads holiday records in THoliday. SaveHoliday inserts or updates one row from a
 * JSON-like string, and the query methods return all holidays, those enabled for access control,
 * or those of a group that cover a given time.
 */
using System;
using System.Data;
using System.Collections;

namespace WebServer
{
    public class THoliday
    {
        private Mediator mediator;

        public THoliday(Mediator _mediator)
        {
            mediator = _mediator;
        }
        public void SaveHoliday(string json)
        {
            Hashtable data = APExternal.ToHashtable(json);
            string sql;
            Hashtable args1 = new Hashtable();
            // Any _state other than "edit" inserts a new row; only "edit" updates, keyed by
            // HolidayID.
            if (data["_state"].ToString().Equals("edit") == false)
            {
                sql = "INSERT INTO THoliday(HolidayName,HolidayNote,FrmTime,ToTime,[Group],ISEnableKQ,ISEnableAC) VALUES(@HolidayName,@HolidayNote,@FrmTime,@ToTime,@Group,@ISEnableKQ,@ISEnableAC)";
            }
            else
            {
                sql = "UPDATE THoliday SET HolidayName = @HolidayName,HolidayNote = @HolidayNote,FrmTime = @FrmTime,ToTime = @ToTime,[Group] = @Group,ISEnableKQ=@ISEnableKQ,ISEnableAC=@ISEnableAC WHERE HolidayID=@HolidayID";
                args1["HolidayID"] = data["HolidayID"];
            }
            args1["HolidayName"] = data["HolidayName"];
            args1["HolidayNote"] = data["HolidayNote"];
            // Both dates are reformatted with AcsTime.TimeShortFormat and given a 00:00:00 time
            // before storing.
            args1["FrmTime"] = DateTime.Parse(data["FrmTime"].ToString()).ToString(AcsSystem.AcsTime.TimeShortFormat) + " 00:00:00";
            args1["ToTime"] = DateTime.Parse(data["ToTime"].ToString()).ToString(AcsSystem.AcsTime.TimeShortFormat) + " 00:00:00";
            args1["Group"] = data["Group"];
            // Missing or non-numeric flags are stored as 0.
            args1["ISEnableKQ"] = APExternal.ToInt(data["ISEnableKQ"],0);
            args1["ISEnableAC"] = APExternal.ToInt(data["ISEnableAC"], 0);
            DBSys.Execute(sql, args1);
        }
        public string GetHolidayList()
        {
            string Sql = "SELECT * FROM THoliday";
            DataTable result = DBSys.Query(Sql, null).Tables[0];
            // Returns every holiday row encoded as one string.
            return APExternal.Encode(result);
        }

        /// <summary>
        /// 获取门禁启用的假日数据
        /// </summary>
        /// <returns></returns>
        public static DataTable GetHolidayISEnableACList()
        {
            string Sql = "SELECT * FROM THoliday where ISEnableAC=1";
            DataTable result = DBSys.Query(Sql, null).Tables[0];
            return result;
        }

        public void DeleteHoliday(string id)
        {
            string sql = "DELETE FROM THoliday WHERE HolidayID=@HolidayID";
            Hashtable args1 = new Hashtable();
            args1["HolidayID"] = id;
            DBSys.Execute(sql, args1);
        }
        public DataTable GetGroupHolidayList(string strGroup, string time)
        {
            // BETWEEN includes both ends; since ToTime is saved at 00:00:00, a time later on the
            // last day falls outside the range.
            string sql = "SELECT * FROM THoliday AS t WHERE t.[Group]=@Group AND @Time BETWEEN t.FrmTime AND t.ToTime";
            Hashtable args1 = new Hashtable();
            args1["Group"] = strGroup;
            args1["Time"] = time;
            return DBSys.Query(sql, args1).Tables[0];
        }




    }
}
