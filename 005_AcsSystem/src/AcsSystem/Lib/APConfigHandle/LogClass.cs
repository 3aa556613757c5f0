/*
 * Appends timestamped lines to Log/APConfigLog.txt under the application base directory. Each
 * write runs on a thread-pool thread, and every exception is swallowed.
 */
using System;
using System.IO;

namespace AcsSystem
{
    public class APConfigLog
    {

        private static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/APConfigLog.txt";


        public static void SetLog(string LogTxt)
        {
            // Returns at once, so lines queued close together may reach the file in any order.
            System.Threading.ThreadPool.QueueUserWorkItem(Log, LogTxt);
        }
        private static void Log(object o)
        {
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + (o == null ? null : o.ToString()));
                }

                //限制大小2M
                long loglength = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    loglength = fs.Length;
                }
                // Above 2 MiB (2,097,152 bytes) the whole file is deleted, including the line just
                // written, and the next call starts a new file.
                if (loglength > 2 * 1024 * 1024)
                {
                    File.Delete(path);
                }
            }
            catch { }
        }

    }
}
