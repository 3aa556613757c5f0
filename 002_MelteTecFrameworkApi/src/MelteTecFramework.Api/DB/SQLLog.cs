/*
 * Appends timestamped text lines to Log/SQLLog.txt under the application's base directory. SetLog
 * only queues the write on the thread pool and returns at once. Log does the work and swallows
 * every exception, so logging never blocks or fails the caller.
 */
using System;
using System.IO;

namespace NorleVo
{
    public class SQLLog
    {
        /// <summary>
        /// 当前日志路径
        /// </summary>
        static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/SQLLog.txt";
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="LogTxt"></param>
        public static void SetLog(string LogTxt)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(Log), LogTxt);
        }
        /// <summary>
        /// 多线程处理日志
        /// </summary>
        private static void Log(object o)
        {
            try
            {
                //判断这个文件是否存在，不存在则创建
                if (!File.Exists(path))
                {
                    File.Create(path).Close();
                }

                //创建一个文件流，用以写入或者读取一个文件   
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    //开始写入值
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (o != null ? o.ToString() : null));
                }

                long FileLen = 0;
                using (FileStream LogFile = File.OpenRead(path))
                {
                    FileLen = LogFile.Length;
                }

                // After each write the file length is checked; once it exceeds 2 MB (2 × 1024 ×
                // 1024 = 2,097,152 bytes), the whole file is deleted and the next entry starts a
                // new one.
                if (FileLen > 1024 * 1024 * 2)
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
