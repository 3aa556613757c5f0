/*
 * Writes one row per operation into TLog, stamped with the server's current time, and turns
 * database errors into a false result.
 */
using System;
using System.Collections;

namespace WebServer
{
    /// <summary>
    /// 系统操作日志 TLog
    /// </summary>
    public class DALSystem
    {
        /// <summary>
        /// 写一条操作日志 (Caption 为事件名, Log 为内容)
        /// </summary>
        public static bool DoSaveLog(string Log, string Caption, string computer, string usercode, bool result)
        {
            string sql = "insert into TLog(LogDateTime,UserCode,Event,msg,Computer,Result) values(@LogDateTime,@UserCode,@Event,@msg,@Computer,@Result)";
            Hashtable hs = new Hashtable();
            hs["LogDateTime"] = DateTime.Now;
            hs["UserCode"] = usercode ?? "";
            hs["Event"] = Caption ?? "";
            hs["msg"] = Log ?? "";
            hs["Computer"] = computer ?? "";
            // Result is stored as 1 for success and 0 for failure; null text arguments are stored
            // as empty strings.
            hs["Result"] = result ? 1 : 0;
            // Errors are logged through WebServerLog and reported as false, so a failed log write
            // does not propagate into the caller's operation.
            try
            {
                return DBSys.Execute(sql, hs);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("DoSaveLog:" + ex.Message);
                return false;
            }
        }
    }
}
