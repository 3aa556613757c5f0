/*
 * Writes each message to a rolling log named AuthorityUpdateLog, then forwards it to the
 * mediator's SaveLog with a localized caption looked up under that same key.
 */
using WebServer;

namespace WebServer.Log
{
    /// <summary>
    /// 权限下发到设备中的日志，如果设备没有响应则记录如果设备有响应则不记录
    /// </summary>
    public class AuthorityUpdateLog
    {
        private static NewBaseLog baseLog = new NewBaseLog("AuthorityUpdateLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value,false);
            Mediator.GetMediator().SaveLog(value, AcsLanguage.ChangeLang.GetBackstageString("AuthorityUpdateLog", "Backstage", ""), true);
        }
    }
    
}
