/*
 * Appends timestamped lines to Log/FaceCallBackDogLog.txt under the application base folder.
 * SetLog queues each line to the thread pool and returns at once, so writes happen later and in no
 * fixed order.
 */
using System;
using System.Web.Services;
using System.IO;
using System.Threading;
using AcsSystem;
using System.Web.SessionState;
using System.Security.Cryptography;
using AcsLanguage;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace AcsBS
{
    public class FaceCallBackDogLog
    {

        static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/FaceCallBackDogLog.txt";

        public static void SetLog(string LogTxt)
        {
            ThreadPool.QueueUserWorkItem(Log, LogTxt);
        }

        static void Log(object o)
        {
            // Any exception, such as a missing Log folder or the file being open in another queued
            // write, is caught, and that line is lost.
            try
            {
                if (!File.Exists(path))
                {
                    var f = File.Create(path);
                    f.Close();
                    f.Dispose();
                }
                using (var sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString(AcsTime.TimeLongFormat) + " " + o);
                }
                long len = 0;
                using (var sr = File.OpenRead(path))
                {
                    len = sr.Length;
                }
                // The size is checked after the append, so once the file passes 2,097,152 bytes it
                // is deleted together with the line just written; the next write starts a new
                // file.
                if (len > 2 * 1024 * 1024)//2M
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
