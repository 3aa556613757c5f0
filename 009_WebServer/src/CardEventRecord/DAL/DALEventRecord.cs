/*
 * Writes card events to the TEvent table. AddOne inserts an event and deletes its temporary
 * TmpCardEvent row in a single command batch. DeleteTmpCardEvent removes only the temporary row.
 * SetPhotoFileName fills in a photo name later, matching rows by SaveTimeStamp. AddOne and
 * DeleteTmpCardEvent turn exceptions into false; SetPhotoFileName lets them reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.DAL
{
    public class DALEventRecord
    {

        /// <summary>
        /// 添加一条记录到事件表TEvent，然后删除对应的临时记录
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public bool AddOne(MTEvent m)
        {
            try
            {
                // RecordTime is set by the database server's getdate(), not by the application's
                // clock.
                string sql = @"INSERT INTO TEvent(EventTime,EmployeeID,CardNo,DoorID,ControlID,Reader,EventType,PhotoFileName,
                                    ESDValue,EmpID,SaveTimeStamp,Note,ESDResistance,ESDResult,ESDMode,RecordTime) VALUES
                                    (@EventTime,@EmployeeID,@CardNo,@DoorID,@ControlID,@Reader,@EventType,@PhotoFileName,
                                    @ESDValue,@EmpID,@SaveTimeStamp,@Note,@ESDResistance,@ESDResult,@ESDMode,getdate())
                                    DELETE FROM TmpCardEvent WHERE ID=@TmpCardEventID";
                // The array order must match the index assignments below; inserting a parameter
                // shifts every later index.
                SqlParameter[] parameters =
                {
                    new SqlParameter("@EventTime",SqlDbType.DateTime,23),
                    new SqlParameter("@EmployeeID",SqlDbType.Int,10),
                    new SqlParameter("@CardNo",SqlDbType.NVarChar,50),
                    new SqlParameter("@DoorID",SqlDbType.Int,10),
                    new SqlParameter("@ControlID",SqlDbType.Int,10),
                    new SqlParameter("@Reader",SqlDbType.Int,3),
                    new SqlParameter("@EventType",SqlDbType.Int,3),
                    new SqlParameter("@PhotoFileName",SqlDbType.NVarChar,50),
                    new SqlParameter("@ESDValue",SqlDbType.SmallInt,5),
                    new SqlParameter("@EmpID",SqlDbType.NVarChar,40),
                    new SqlParameter("@SaveTimeStamp",SqlDbType.NVarChar,40),
                    new SqlParameter("@Note",SqlDbType.NVarChar,100),
                    new SqlParameter("@ESDResistance",SqlDbType.VarChar,100),
                    new SqlParameter("@ESDResult",SqlDbType.VarChar,100),
                    new SqlParameter("@ESDMode",SqlDbType.VarChar,100),
                    new SqlParameter("@TmpCardEventID",SqlDbType.NVarChar,50),
                };
                // An EventTime left at its default DateTime.MinValue is before the range of SQL
                // datetime, so the insert fails and AddOne returns false.
                parameters[0].Value = m.EventTime;
                parameters[1].Value = m.EmployeeID;
                parameters[2].Value = m.CardNo;
                parameters[3].Value = m.DoorID;
                parameters[4].Value = m.ControlID;
                parameters[5].Value = m.Reader;
                parameters[6].Value = m.EventType;
                parameters[7].Value = m.PhotoFileName;
                parameters[8].Value = m.ESDValue;
                parameters[9].Value = m.EmpID;
                parameters[10].Value = m.SaveTimeStamp;
                parameters[11].Value = m.Note;
                parameters[12].Value = m.ESDResistance;
                parameters[13].Value = m.ESDResult;
                parameters[14].Value = m.ESDMode;
                // Null becomes "" because a SqlParameter whose Value is null counts as not
                // supplied and the command fails; the DELETE then matches ID "" instead.
                parameters[15].Value = m.TmpCardEventID ?? "";

                // The result of DBSys.ExecuteParameter is returned unchanged; the delete runs in
                // the same batch as the insert.
                return DBSys.ExecuteParameter(sql, parameters);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 删除临时记录
        /// </summary>
        /// <param name="tmpCardEventID"></param>
        /// <returns></returns>
        public bool DeleteTmpCardEvent(string tmpCardEventID)
        {
            try
            {
                string sql = @"DELETE FROM TmpCardEvent WHERE ID=@TmpCardEventID";
                SqlParameter[] parameters =
                {
                    new SqlParameter("@TmpCardEventID",SqlDbType.NVarChar,50)
                };
                parameters[0].Value = tmpCardEventID ?? "";

                return DBSys.ExecuteParameter(sql, parameters);
            }
            catch (Exception)
            {
                return false;
            }
        }



        public bool SetPhotoFileName(string SaveTimeStamp, string PhotoFileName)
        {
            // Every TEvent row sharing the SaveTimeStamp is updated, not just one.
            string sql = "UPDATE TEvent SET PhotoFileName = @PhotoFileName WHERE SaveTimeStamp=@SaveTimeStamp";


            SqlParameter[] p =
            {
                new SqlParameter("@PhotoFileName",SqlDbType.NVarChar,50),
                new SqlParameter("@SaveTimeStamp",SqlDbType.NVarChar,40)
            };
            p[0].Value = PhotoFileName;
            p[1].Value = SaveTimeStamp;

            return DBSys.ExecuteParameter(sql, p);
        }
    }
}
