namespace LJFace
{
    /// <summary>
    /// 人脸设备下发人员日志：Log/FaceLog.txt
    /// </summary>
    public static class FaceLog
    {
        /// <summary>
        /// One logger instance shared by every caller of SetLog.
        /// </summary>
        private static readonly WebServer.NewBaseLog baseLog = new WebServer.NewBaseLog("FaceLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }
}
