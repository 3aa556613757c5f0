/*
 * Appends timestamped Debug and Error lines to one log file under the application base directory,
 * through the shared Instance.
 */
using System;
using System.IO;

namespace NorleVo
{
    /// <summary>
    /// 日志  Log/Logger.txt
    /// </summary>
    public class Logger
    {
        public static readonly Logger Instance = new Logger();
        static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/Logger.txt";
        /// <summary>
        /// One static lock serializes all writes in the process.
        /// </summary>
        static object locker = new object();

        public void Debug(string msg)
        {
            Log("Debug " + msg);
        }
        public void Error(string msg)
        {
            Log("Error " + msg);
        }
        private static void Log(string x)
        {
            try
            {
                lock (locker)
                {
                    // The folder is created on every write, so a deleted Log folder reappears. Any
                    // I/O failure is swallowed, so logging never throws.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + x + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}
