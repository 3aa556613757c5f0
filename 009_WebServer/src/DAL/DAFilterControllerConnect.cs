/*
 * Stores, removes and lists TypeID rows in the FilterControllerConnect table through DBSys. The
 * add and delete calls turn its boolean result into 1 for success and 0 otherwise.
 */
using System;
using System.Data.SqlClient;

using System.Data;

namespace WebServer.DAL
{
    public class DAFilterControllerConnect
    {

        /// <summary>
        /// 添加读卡器类型ID至实时接口中
        /// </summary>
        /// <param name="typeid"></param>
        /// <returns></returns>
        public int AddFilterControllerConnect(int typeid)
        {
            String sql = "INSERT INTO FilterControllerConnect(TypeID) VALUES (@TypeID)";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@TypeID", SqlDbType.Int, 10);

            parameters[0].Value = typeid;

            return DBSys.ExecuteParameter(sql, parameters) ? 1 : 0;
        }


        /// <summary>
        /// Deletes every row carrying this TypeID, so any duplicates added earlier all go at once.
        /// Returns 1 when DBSys reports success and 0 otherwise.
        /// </summary>
        public int DeleteFilterControllerConnect(int typeid)
        {
            String sql = "DELETE FROM FilterControllerConnect WHERE TypeID=@TypeID";
           
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@TypeID", SqlDbType.Int, 10);

            parameters[0].Value = typeid;

            return DBSys.ExecuteParameter(sql, parameters) ? 1 : 0;
        }

        public System.Data.DataTable QueryFilterControllerConnectList()
        {
            // TypeName is an empty-string column made by the query itself, so callers get the
            // column but no value for it from this table.
            String sql = "SELECT fcc.TypeID,'' AS TypeName FROM FilterControllerConnect fcc";

            return DBSys.QueryDataTable(sql);
        }





    }
}
