/*
 * Data access for the EmailTask table through DBSys, using parameterized SQL. Insert, update and
 * delete return 1 when DBSys.ExecuteParameter reports success and 0 otherwise. Only on success do
 * they call ESDEmailTaskHandle.Reload. The queries return DataTables. The LastUploadTime update
 * does not call Reload.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WebServer.DAL.Model;
using WebServer.ESD;
namespace WebServer.DAL.DALEmailTask
{
    public class DALEmailTask
    {
        #region ADD
        public static int AddOneEmailTask(MEmailTask m)
        {
            // The insert sets only Type and JsonText; ID is not supplied by this statement.
            string sql = "INSERT INTO EmailTask([Type],JsonText) VALUES(@Type,@JsonText)";
            SqlParameter[] prams = {
                                           new SqlParameter("@Type",SqlDbType.Int,10),
                                           new SqlParameter("@JsonText", SqlDbType.Text)
						               };
            prams[0].Value = m.Type;
            prams[1].Value = m.JsonText;
            // A result of false gives 0 and skips the Reload call.
            int res = DBSys.ExecuteParameter(sql, prams) ? 1 : 0;
            if (res == 1)
            {
                ESDEmailTaskHandle.Reload();
            }
            return res;
        }
        #endregion
        #region 修改一條EmailTask
        public static int UpdateOneEmailTask(MEmailTask m)
        {
            // Type and JsonText are both overwritten for the given ID. LastUploadTime is left as
            // it was.
            string sql = "UPDATE EmailTask SET [Type] = @Type,JsonText = @JsonText WHERE ID=@ID";
            SqlParameter[] prams = {
                                           new SqlParameter("@Type",SqlDbType.Int,10),
                                           new SqlParameter("@JsonText", SqlDbType.Text),
                                           new SqlParameter ("@ID",SqlDbType.Int)
						               };
            prams[0].Value = m.Type;
            prams[1].Value = m.JsonText;
            prams[2].Value = m.ID;
            // Reload is called only when the update reports success.
            int res = DBSys.ExecuteParameter(sql, prams) ? 1 : 0;
            if (res == 1)
            {
                ESDEmailTaskHandle.Reload();
            }
            return res;
        }
        #endregion
        #region 刪除一條ESD任務
        public static int DeleteOneEmailTask(int ID)
        {
            // Removes the row with this ID; Reload follows only when the call reports success.
            string sql = "DELETE FROM EmailTask WHERE ID=@ID";
            SqlParameter[] prams = {
                                    new SqlParameter("@ID",SqlDbType.Int)
                                   };
            prams[0].Value = ID;
            int res = DBSys.ExecuteParameter(sql, prams) ? 1 : 0;
            if (res == 1)
            {
                ESDEmailTaskHandle.Reload();
            }
            return res;
        }
        #endregion
        #region 返回單條EmailTask
        public static DataTable QueryOneEmailTask(int id)
        {
            // Returns every column of the row with this ID.
            string sql = "SELECT * FROM EmailTask WHERE [ID]=@ID";
            SqlParameter[] prams = {
                                    new SqlParameter("@ID",SqlDbType.Int),
                                   };
            prams[0].Value = id;
            return DBSys.QueryDataTable(sql, prams);
        }
        #endregion
        #region 返回EmailTask列表
        public static DataTable QueryEmailTaskList(int type)
        {
            // Returns every task of the given Type, with all columns.
            string sql = "SELECT * FROM EmailTask WHERE [Type]=@Type";
            SqlParameter[] prams ={
                                      new SqlParameter("@Type",SqlDbType.Int,10)
                                  };
            prams[0].Value = type;
            return DBSys.QueryDataTable(sql, prams);
        }
        #endregion
        /// <summary>
        /// Records the last upload time for one task without calling Reload, unlike the other
        /// writes.
        /// </summary>
        public static int UpdateEmailTaskLastUploadTime (string ID , DateTime time)
        {
            string sql = "UPDATE EmailTask SET LastUploadTime = @LastUploadTime WHERE ID=@ID";
            SqlParameter[] prams = {
                                           new SqlParameter("@LastUploadTime",SqlDbType.DateTime),
                                           new SqlParameter ("@ID",SqlDbType.Int)
						               };
            prams[0].Value = time;
            // The ID arrives as text but is bound to an Int parameter, so it must be numeric text;
            // it is converted when the command runs.
            prams[1].Value = ID;
            int res = DBSys.ExecuteParameter(sql,prams)? 1 : 0;
            return res;
        }
    }
}
