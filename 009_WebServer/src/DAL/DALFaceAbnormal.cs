/*
 * Replaces an employee's FaceAbnormal row. One batch deletes any existing rows for the EmpID and
 * inserts a single new one with Result, so repeated calls leave one row. A null EmpID is stored as
 * an empty string.
 */
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    public class DALFaceAbnormal
    {

        public static bool AddFaceAbnormal(string EmpID,int Result)
        {
            string sql = "DELETE FROM FaceAbnormal WHERE EmpID=@EmpID INSERT INTO FaceAbnormal(EmpID,Result) VALUES(@EmpID,@Result)";

            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar);
            parameters[1] = new SqlParameter("@Result", SqlDbType.Int);

            parameters[0].Value = (object)EmpID ?? "";
            parameters[1].Value = Result;

            return DBSys.ExecuteParameter(sql, parameters);
        }

    }

}
