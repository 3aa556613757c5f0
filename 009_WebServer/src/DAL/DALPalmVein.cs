/*
 * Reads, adds and deletes palm vein templates keyed by EmpID. Adding goes through the PalmVeinAdd
 * stored procedure, while reading and deleting use plain SQL. The return values of the add and
 * delete follow different conventions, noted at each call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    /// <summary>
    /// 掌静脉数据库操作
    /// </summary>
    public class DALPalmVein
    {
        /// <summary>
        /// 查询掌静脉
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public static DataTable QueryOnePalmVein(String EmpID)
        {
            String sql = "SELECT * FROM PalmVein WHERE EmpID=@EmpID";

            SqlParameter[] parameters = new SqlParameter[1];

            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[0].Value = EmpID;

            return DBSys.QueryDataTable(sql,parameters);

        }

        /// <summary>
        /// 添加掌静脉
        /// </summary>
        /// <param name="EmpID"></param>
        /// <param name="DataJson"></param>
        /// <returns></returns>
        public static int AddPalmVein(String EmpID,string DataJson)
        {
            SqlParameter[] parameters = new SqlParameter[2];

            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            // The template is bound as Text, so it has no declared length.
            parameters[1] = new SqlParameter("@Palm_vein_template", SqlDbType.Text);
       
            parameters[0].Value = EmpID;
            parameters[1].Value = DataJson;

            int result;

            IDataParameter[] models = parameters;
            // The int returned is whatever RunProcedure places in its out argument for
            // PalmVeinAdd; this method does not inspect it.
            DBSys.RunProcedure("PalmVeinAdd", models, out result);

            return result;
        }

        /// <summary>
        /// 删除掌静脉
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public static int DaletePalmVein(String EmpID)
        {
            String sql = "DELETE FROM PalmVein WHERE EmpID=@EmpID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);

            parameters[0].Value = EmpID;

            // Returns 0 when DBSys reports success and 1 otherwise, the opposite mapping to the
            // 1-on-success results in DAFilterControllerConnect and DALEmpStrategy.
            return DBSys.ExecuteParameter(sql, parameters) ? 0 : 1;
        }

    }
}
