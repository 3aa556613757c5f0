/*
 * Appends timestamped lines to Log/AllSendLedLog.txt under the application base directory. SetLog
 * only queues a thread-pool work item and returns, so callers never wait on file I/O. Log creates
 * the file if it is missing, appends one line, then reads the file length.
 */
using System;
using System.IO;
using System.Threading;

namespace TALSATOR
{
    public class AllSendLedLog
    {
        /// <summary>
        /// 日志文件目录路径
        /// </summary>
        static String path = AppDomain.CurrentDomain.BaseDirectory + "Log/AllSendLedLog.txt";
        /// <summary>
        /// 设置日志任务队列
        /// </summary>
        /// <param name="LogTxt">日志文本</param>
        public static void SetLog(string LogTxt)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Log), LogTxt);
        }
        private static void Log(object o)
        {
            // Any I/O exception is swallowed, for example when the Log folder does not exist, so a
            // logging failure never escapes the work item.
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
                long fileLength = 0;
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + o);
                }
                using (FileStream iFile = File.OpenRead(path))
                {
                    fileLength = iFile.Length;
                }
                // The limit is 1024*1024*2 = 2,097,152 bytes. Past it the whole file is deleted,
                // including the line just written, and the next write starts a new file.
                if (fileLength > 1024 * 1024 * 2)
                {
                    File.Delete(path);
                }
            }
            catch
            {

            }
        }
    }
}
