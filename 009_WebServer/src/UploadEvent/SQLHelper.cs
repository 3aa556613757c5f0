/*
 * Adds a full backup of the configured database to the shared SQL helper. The database name is the
 * Initial Catalog of the "SQL" connection string. The statement is built as text, with bracket
 * quoting for the name and string quoting for the path.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace UploadEvent
{
    /// <summary>
    /// 数据上传与备份用的数据库访问：即 NorleVo.SQLHelper（连接字符串 "SQL"），另加数据库备份
    /// </summary>
    public abstract class SQLHelper : NorleVo.SQLHelper
    {
        /// <summary>
        /// 把当前数据库完整备份到 fileName（由数据库服务器写入该路径），成功为 true
        /// </summary>
        public static bool ExcuteBackupDB(string fileName)
        {
            string conn = ConfigurationManager.ConnectionStrings["SQL"].ConnectionString;
            string db = new SqlConnectionStringBuilder(conn).InitialCatalog;
            // Doubling ] and ' keeps names containing ] and paths containing quotes inside their
            // brackets and literal. WITH INIT overwrites any backup sets already in the file.
            string sql = "BACKUP DATABASE [" + db.Replace("]", "]]") + "] TO DISK = N'" + fileName.Replace("'", "''") + "' WITH INIT";
            using (SqlConnection con = new SqlConnection(conn))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                // 0 removes the command timeout, since a backup can outlast the default.
                cmd.CommandTimeout = 0;
                con.Open();
                cmd.ExecuteNonQuery();
            }
            // Failures surface as exceptions, so this method never returns false.
            return true;
        }
    }
}
