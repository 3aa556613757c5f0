/*
 * Appends each message to a log named InterfaceEmpUpdateLog through one static NewBaseLog that all
 * callers share.
 */
using WebServer;

namespace WebServer.Log
{
    /// <summary>
    /// 保存人员接口调用日志
    /// </summary>
    public class InterfaceEmpUpdateLog
    {
        private static NewBaseLog baseLog = new NewBaseLog("InterfaceEmpUpdateLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value,false);
        } 
    }
}
