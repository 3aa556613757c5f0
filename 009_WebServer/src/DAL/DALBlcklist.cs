/*
 * Checks the Blcklist table for a person by code or by phone and reports any match as a boolean.
 */
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    public class DALBlcklist
    {

        public static bool QueryIsBlcklist(string PersonCode, string Phone)
        {
            SqlParameter[] sqlParameters = new SqlParameter[]{
                new SqlParameter("@PersonCode",SqlDbType.NVarChar,50),
                new SqlParameter("@Phone",SqlDbType.NVarChar,50),
            };

            sqlParameters[0].Value = PersonCode;
            sqlParameters[1].Value = Phone;

            // OR means either field alone is enough, so an empty Phone matches any row whose Phone
            // is also empty. A null table or a table with no rows gives false.
            string sql = "SELECT * FROM Blcklist b WHERE b.PersonCode=@PersonCode OR b.Phone=@Phone";

            DataTable dataTable = DBSys.QueryDataTable(sql, sqlParameters);
            if (dataTable != null && dataTable.Rows.Count >0 )
            {
                return true;
            }

            return false;
        }

    }
}
