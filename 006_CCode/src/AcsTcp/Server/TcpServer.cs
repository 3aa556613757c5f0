/*
 * TcpServer is DNServer under another name, with the same constructor. TCPLog is a static logger
 * that appends timestamped lines to Log/TCPLog.txt and deletes the file past 2 MB; DNServer writes
 * its start, restart and error messages here. Each line is queued to the thread pool, and failures
 * are swallowed.
 */
using System;
using AcsTcp.DotNettyServer;

namespace AcsTcp.Server
{
    public class TcpServer : DNServer
    {
        public TcpServer(string serial, TOnDisconnect OnDisconnect, TOnReceive OnReceive, bool enable = true) : base(serial, OnDisconnect, OnReceive, enable)
        {
        }
    }

    public class TCPLog
    {
        private static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/" + "TCPLog.txt";

        /// <summary>
        /// 写日志
        /// </summary>
        public static void SetLog(string LogTxt)
        {
            // Each call queues its own work item, so the order of lines is not guaranteed.
            System.Threading.ThreadPool.QueueUserWorkItem(Log, LogTxt);
        }

        private static void Log(object o)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    var fs = System.IO.File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }

                // This writer uses the default UTF-8 encoding without a byte order mark.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + o?.ToString());
                }
                long size = 0;
                using (System.IO.FileStream fs = System.IO.File.OpenRead(path))
                {
                    size = fs.Length;
                }
                // 2 MB is 2,097,152 bytes; crossing it deletes the whole file.
                if (size > 1024 * 1024 * 2)//如果大小大于2mb则删除
                {
                    System.IO.File.Delete(path);
                }
            }
            catch
            {
            }
        }
    }
}
