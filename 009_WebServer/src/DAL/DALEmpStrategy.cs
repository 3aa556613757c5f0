/*
 * Adds, updates, deletes and reads EmpStrategy rows, each holding a numeric SType and a JsonData
 * text. Each write that DBSys reports as successful returns 1 and is followed by
 * MemoryTBHandle.EmpStrategy.QueryData(). A failed write returns 0 and skips that call. Reads go
 * straight to the table, by ID or by SType.
 */
using System;
using System.Data.SqlClient;

using System.Data;

namespace WebServer.DAL
{
	public class DALEmpStrategy
	{
		public static int AddOneEmpStrategy(Model.MEmpStrategy m)
		{
            String sql = @"INSERT INTO EmpStrategy(SType,JsonData) VALUES(@SType,@JsonData)";

			SqlParameter[] parameters = new SqlParameter[2]; 
            parameters[0] = new SqlParameter("@SType",SqlDbType.Int,10); 
            // Text has no declared length, so JsonData of any size is bound.
            parameters[1] = new SqlParameter("@JsonData",SqlDbType.Text); 

			parameters[0].Value = m.SType;
			parameters[1].Value = m.JsonData;

            int result = DBSys.ExecuteParameter(sql,parameters)?1:0;
            // QueryData runs only after success, which keeps the call out of the failure path; the
            // update and delete follow the same pattern.
            if (result == 1){
				MemoryTBHandle.EmpStrategy.QueryData(); 
            }
            return result; 
		}

		public static  int UpdateOneEmpStrategy(Model.MEmpStrategy m)
		{
            // Every column but ID is overwritten, so the model must carry the current SType and
            // JsonData, not only the field being changed.
            string sql = @"UPDATE EmpStrategy SET SType = @SType,JsonData = @JsonData WHERE ID=@ID";

			SqlParameter[] parameters = new SqlParameter[3]; 
            parameters[0] = new SqlParameter("@ID",SqlDbType.Int,10); 
            parameters[1] = new SqlParameter("@SType",SqlDbType.Int,10); 
            parameters[2] = new SqlParameter("@JsonData",SqlDbType.Text); 

			parameters[0].Value = m.ID;
			parameters[1].Value = m.SType;
			parameters[2].Value = m.JsonData;

            int result = DBSys.ExecuteParameter(sql,parameters)?1:0;
            if (result == 1){
				MemoryTBHandle.EmpStrategy.QueryData(); 
            }
            return result; 
		}

        public static int DeleteOneEmpStrategy(int ID)
		{
            string sql = @"DELETE FROM EmpStrategy WHERE ID=@ID";
            
			SqlParameter[] parameters = new SqlParameter[1]; 
            parameters[0] = new SqlParameter("@ID",SqlDbType.Int); 

			parameters[0].Value = ID;

            int result = DBSys.ExecuteParameter(sql,parameters)?1:0;
            if (result == 1){
				MemoryTBHandle.EmpStrategy.QueryData(); 
            }
            return result; 
		}

        public static DataTable QueryOneEmpStrategy(int id)
        {
            string sql = "SELECT * FROM EmpStrategy WHERE [ID]=@ID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@ID", SqlDbType.Int);
            parameters[0].Value = id;

            return DBSys.QueryDataTable(sql, parameters);
        }

        public static DataTable QueryEmpStrategyList(int type)
        {
            string sql = "SELECT * FROM EmpStrategy WHERE SType=@SType";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@SType", SqlDbType.Int,10);
            parameters[0].Value = type;

            return DBSys.QueryDataTable(sql, parameters);
        }
    }
}
