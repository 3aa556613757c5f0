/*
 * Declares one static facade class per log file. Each class forwards SetLog to a private
 * NewBaseLog that is created once per class with a file name and a number. Callers choose the
 * destination only by which class they call. The number is 2 for most logs and 10 for
 * EmpUpdateLog, DeleteLog, InterfaceLog, ImportEmployeeLog and both DownloadFaceLog writers; what
 * it controls is decided inside NewBaseLog. ImportEmployeeLog is the only class that passes a
 * second SetLog argument and the only one that exposes DeleteTXT. DownloadFaceLog is the only
 * class that holds two writers.
 */
namespace WebServer
{
    /// <summary>
    /// 服务核心日志：Log/WebServerLog.txt
    /// </summary>
    public static class WebServerLog
    {
        /// <summary>
        /// The field is static readonly, so every thread that calls WebServerLog shares this one
        /// writer. The file name string is the only link between a class and its file.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("WebServerLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 调试测试日志：Log/TestLog.txt
    /// </summary>
    public static class TestLog
    {
        /// <summary>
        /// Writer for TestLog. Message handlers such as ContentHandle.Content write through it.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("TestLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 基础处理日志（刷卡记录、任务等）：Log/BaseLog.txt
    /// </summary>
    public static class BaseLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("BaseLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// WebSocket 推送及界面消息日志：Log/WebSocketLog.txt
    /// </summary>
    public static class WebSocketLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("WebSocketLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 内存缓存加载日志：Log/CacheLog.txt
    /// </summary>
    public static class CacheLog
    {
        /// <summary>
        /// MemoryTBHandle.Load and MemoryVEmployee write their load counts and caught exceptions
        /// here, so cache failures are recorded in this log instead of being thrown.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("CacheLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 控制器通讯日志：Log/ControllerLog.txt
    /// </summary>
    public static class ControllerLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("ControllerLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// HTTP 设备（刷卡/人脸回调）日志：Log/ControllerHTTPLog.txt
    /// </summary>
    public static class ControllerHTTPLog
    {
        /// <summary>
        /// Same number and same forwarding shape as ControllerLog; only the file name differs, so
        /// controller traffic and HTTP device callbacks land in separate logs.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("ControllerHTTPLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 控制器下发指令日志：Log/ControllerDistributeLog.txt
    /// </summary>
    public static class ControllerDistributeLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("ControllerDistributeLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 邮件发送日志：Log/EmailLog.txt
    /// </summary>
    public static class EmailLog
    {
        /// <summary>
        /// Writer for EmailLog. Like the others, it is created on first use of the class and lives
        /// as long as the process.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("EmailLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 微信接口日志：Log/WXLog.txt
    /// </summary>
    public static class WXLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("WXLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 人员保存日志：Log/EmpLog.txt
    /// </summary>
    public static class EmpLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("EmpLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 人员修改日志：Log/EmpUpdateLog.txt
    /// </summary>
    public static class EmpUpdateLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("EmpUpdateLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 人员删除日志：Log/DeleteLog.txt
    /// </summary>
    public static class DeleteLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("DeleteLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 人员照片路径日志：Log/PhotoPathLog.txt
    /// </summary>
    public static class PhotoPathLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("PhotoPathLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 第三方接口调用日志：Log/InterfaceLog.txt
    /// </summary>
    public static class InterfaceLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("InterfaceLog", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 大华人脸 SDK 日志：Log/DHFaceSDKLog.txt
    /// </summary>
    public static class DHFaceSDKLog
    {
        /// <summary>
        /// Writer for DHFaceSDKLog. The class only forwards text, so any formatting or timestamp
        /// comes from NewBaseLog or from the caller.
        /// </summary>
        private static readonly NewBaseLog baseLog = new NewBaseLog("DHFaceSDKLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 设备校时日志：Log/SyncTimeLog.txt
    /// </summary>
    public static class SyncTimeLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("SyncTimeLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 服务启动时间记录：Log/RecordPCTimeLog.txt
    /// </summary>
    public static class RecordPCTimeLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("RecordPCTimeLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 数据库备份日志：Log/BackupDBlog.txt
    /// </summary>
    public static class BackupDBlog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("BackupDBlog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// LED 屏数据日志：Log/LedLog.txt
    /// </summary>
    public static class LedLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("LedLog", 2);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
    }

    /// <summary>
    /// 人员导入日志：Log/ImportEmployeeLog.txt，每次导入前清空
    /// </summary>
    public static class ImportEmployeeLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("ImportEmployeeLog", 10);
        public static void SetLog(string value)
        {
            // The second argument, false, is passed only here, unlike every other SetLog in these
            // classes.
            baseLog.SetLog(value, false);
        }
        /// <summary>
        /// 删除上次导入的日志
        /// </summary>
        public static void DeleteTXT()
        {
            // Acts on the same NewBaseLog instance that SetLog uses, so both work on the
            // ImportEmployeeLog writer.
            baseLog.DeleteTXT();
        }
    }

    /// <summary>
    /// 人脸下发日志：Log/DownloadFaceLog.txt；SetLogA 写下发指令明细 Log/DownloadFaceLogA.txt
    /// </summary>
    public static class DownloadFaceLog
    {
        private static readonly NewBaseLog baseLog = new NewBaseLog("DownloadFaceLog", 10);
        /// <summary>
        /// A second, separate writer with its own file name, so SetLogA entries go to a different
        /// NewBaseLog instance than SetLog entries.
        /// </summary>
        private static readonly NewBaseLog baseLogA = new NewBaseLog("DownloadFaceLogA", 10);
        public static void SetLog(string value)
        {
            baseLog.SetLog(value);
        }
        public static void SetLogA(string value)
        {
            // Writes only through baseLogA. Nothing here links a SetLogA entry to a matching
            // SetLog entry, so a caller must include any shared identifier itself.
            baseLogA.SetLog(value);
        }
    }
}
