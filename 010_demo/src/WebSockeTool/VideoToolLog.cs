/*
 * Appends timestamped lines to Log/VideoToolLog.txt under the application folder, writing on
 * thread-pool threads. SetLog returns at once and any write error is swallowed. After a write, the
 * file is deleted once it exceeds 2 MB, so the log starts again empty instead of being trimmed.
 */
using System;
using System.IO;

namespace WebSockeTool
{
    public class VideoToolLog
    {
        private static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/VideoToolLog.txt";

        public static void SetLog(string LogTxt)
        {
            // Each call is queued separately, so lines from concurrent calls can land in any
            // order.
            System.Threading.ThreadPool.QueueUserWorkItem(Log, LogTxt);
        }

        private static void Log(object o)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + (o == null ? null : o.ToString()));
                }

                //限制大小2M
                if (new FileInfo(path).Length > 2 * 1024 * 1024)
                {
                    File.Delete(path);
                }
            }
            catch { }
        }
    }
}
