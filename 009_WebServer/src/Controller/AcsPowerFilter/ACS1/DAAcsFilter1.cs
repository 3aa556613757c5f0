/*
 * Reads and writes one row per employee in the DZAcsFilter1 table, which holds a door 1 time and
 * times for doors 3 and 4. Every method builds its SQL by concatenation, passes EmpID through
 * Quote, and runs the statement through DBSys. The fixed 2000-01-01 timestamp is the value these
 * methods write to mark the door 3 and door 4 times as cleared.
 */
using System.Data;
using AcsSystem;

namespace WebServer.Controller.AcsPowerFilter.ACS1
{
    public class DAAcsFilter1
    {
        /// <summary>
        /// Doubles each single quote so the ID stays inside the quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. A null ID passes through and concatenates as an empty string,
        /// giving EmpID=''.
        /// </summary>
        private static string Quote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        public DataTable GetDZAcsFilter1(string EmpID)
        {
            string sql = "SELECT * FROM DZAcsFilter1 WHERE EmpID='"+Quote(EmpID)+"'";
            DataSet ds = DBSys.Query(sql, null);
            // Returns an empty table rather than null when the query yields no result set, so
            // callers can test Rows.Count directly.
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return new DataTable();
            }
        }
        //成功进门的时候，插入数据
        public void SetDZAcsFilter1(string EmpID)
        {
            string sql = "INSERT INTO DZAcsFilter1(EmpID,Door1Time,Door3Time,Door4Time) VALUES('"+Quote(EmpID)+"',GETDATE(),'2000-01-01 00:00:00','2000-01-01 00:00:00')";
            DBSys.Execute(sql, null);
        }
        //更新时间，同时更新出门的时间
        public void UpdateDoor1Time(string EmpID)
        {
            string sql = "UPDATE DZAcsFilter1 SET Door1Time=GETDATE(),Door3Time='2000-01-01 00:00:00',Door4Time='2000-01-01 00:00:00' WHERE EmpID='"+Quote(EmpID)+"'";
            DBSys.Execute(sql, null);
        }
        //重置门3、门4的时间
        public void UpdateDoor34Time(string EmpID)
        {
            string sql = "UPDATE DZAcsFilter1 SET Door3Time='2000-01-01 00:00:00',Door4Time='2000-01-01 00:00:00' WHERE EmpID='" + Quote(EmpID) + "'";
            DBSys.Execute(sql, null);
        }
        public void UpdateDoor3Time(string EmpID,System.DateTime time)
        {
            // The time is formatted with AcsTime.TimeLongFormat and embedded as a quoted string
            // literal, unlike the reset methods, which use GETDATE() or the fixed 2000-01-01
            // value.
            string sql = "UPDATE DZAcsFilter1 SET Door3Time='"+time.ToString(AcsTime.TimeLongFormat)+"' WHERE EmpID='"+Quote(EmpID)+"'";
            DBSys.Execute(sql, null);
        }
        public void UpdateDoor4Time(string EmpID, System.DateTime time)
        {
            string sql = "UPDATE DZAcsFilter1 SET Door4Time='" + time.ToString(AcsTime.TimeLongFormat) + "' WHERE EmpID='" + Quote(EmpID) + "'";
            DBSys.Execute(sql, null);
        }
    }
}
