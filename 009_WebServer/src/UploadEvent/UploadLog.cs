/*
 * Sends upload log messages to one shared NewBaseLog named UploadLog, created once with 10 as its
 * second argument.
 */
namespace UploadEvent
{
    /// <summary>
    /// 第三方数据上传日志：Log/UploadLog.txt
    /// </summary>
    public static class UploadLog
    {
        private static readonly WebServer.NewBaseLog baseLog = new WebServer.NewBaseLog("UploadLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }
}
