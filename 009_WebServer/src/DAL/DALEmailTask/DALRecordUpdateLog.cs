/*
 * Writes and reads RecordUpdateLog rows, each holding an old and a new time for one change. Adding
 * binds every field of MRecordUpdateLog and returns 1 or 0 from the DBSys result. Listing filters
 * by UpdateTime range and resolves door and user names.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebServer.DAL.Model;

namespace WebServer.DAL.DALEmailTask
{
    public class DALRecordUpdateLog
    {
        public int AddOneRecordUpdateLog(MRecordUpdateLog m)
        {
            string sql = @"INSERT INTO RecordUpdateLog(UserID,UpdateTime,OldTime,NewTime,OTpye,EmpID,Remarks,DoorID) VALUES(@UserID,@UpdateTime,@OldTime,@NewTime,@OTpye,@EmpID,@Remarks,@DoorID)";

            SqlParameter[] parameters = new SqlParameter[8];
            parameters[0] = new SqlParameter("@UserID", SqlDbType.Int, 10);
            parameters[1] = new SqlParameter("@UpdateTime", SqlDbType.DateTime, 23);
            parameters[2] = new SqlParameter("@OldTime", SqlDbType.DateTime, 23);
            parameters[3] = new SqlParameter("@NewTime", SqlDbType.DateTime, 23);
            parameters[4] = new SqlParameter("@OTpye", SqlDbType.Int, 10);
            parameters[5] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[6] = new SqlParameter("@Remarks", SqlDbType.NVarChar, 50);
            parameters[7] = new SqlParameter("@DoorID", SqlDbType.Int, 10);

            parameters[0].Value = m.UserID;
            parameters[1].Value = m.UpdateTime;
            parameters[2].Value = m.OldTime;
            parameters[3].Value = m.NewTime;
            parameters[4].Value = m.OTpye;
            parameters[5].Value = m.EmpID;
            parameters[6].Value = m.Remarks;
            parameters[7].Value = m.DoorID;

            int result = DBSys.ExecuteParameter(sql, parameters) ? 1 : 0;
   
            return result;
        }

        public DataTable QueryRecordUpdateLogList(DateTime stime, DateTime etime)
        {
            // The range bounds are formatted into the text with AcsTime.TimeLongFormat, and
            // BETWEEN includes both ends. CONVERT style 20 renders times as yyyy-mm-dd hh:mi:ss.
            // OTpyeString is an empty column made by the query, and LEFT JOIN keeps log rows whose
            // door or user no longer exists.
            string sql = @"SELECT CONVERT(nvarchar(50), a.UpdateTime, 20) as UpdateTime,CONVERT(nvarchar(50), a.OldTime, 20) as OldTime,CONVERT(nvarchar(50), a.NewTime, 20) as NewTime, a.OTpye,'' as OTpyeString, a.Remarks, TDoor.DoorName,TUser.UserName
  FROM(SELECT * FROM RecordUpdateLog WHERE UpdateTime BETWEEN '" + stime.ToString(AcsSystem.AcsTime.TimeLongFormat) + "' AND '" + etime.ToString(AcsSystem.AcsTime.TimeLongFormat) + "')a LEFT JOIN\r\n TDoor ON TDoor.DoorID = a.DoorID LEFT JOIN TUser ON TUser.UserID = a.UserID";

          
            SqlParameter[] parameters1 = new SqlParameter[1];
            parameters1[0] = new SqlParameter("@Type", SqlDbType.Int,10);

            parameters1[0].Value = 1;

            return DBSys.QueryDataTable(sql, parameters1);
        }
    }
}
