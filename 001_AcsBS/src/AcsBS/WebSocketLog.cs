/*
 * Logs to Log/WXLog.txt in the application base directory. SetLog queues the write on the thread
 * pool and returns at once, and the worker appends one timestamped line.
 */
using System;
using System.IO;
using AcsSystem;
using System.Threading;

namespace AcsBS
{

    public class WXLog
    {
        private static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/WXLog.txt";


        public static void SetLog(string LogTxt)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(Log, LogTxt);
        }
        private static void Log(object o)
        {
            try
            {
                if (!File.Exists(path))
                {
                    FileStream fileStream = File.Create(path);
                    fileStream.Close();
                    fileStream.Dispose();
                }
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString(AcsTime.TimeLongFormat) + " " + o?.ToString());

                }
                long length = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    length = fs.Length;

                }

                // Above 2 * 1024 * 1024 = 2,097,152 bytes the whole file is deleted, not trimmed,
                // so earlier lines are lost and the next write recreates the file. Errors are
                // swallowed and that line is dropped.
                if (length > 2 * 1024 * 1024)
                    File.Delete(path);

            }
            catch
            {

            }
        }
    }
}
