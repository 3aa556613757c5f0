/*
 * Appends timestamped lines to Log/LanguageLog.txt under the application directory, off the
 * calling thread, and deletes the whole file once it grows past MaxDataSize megabytes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace AcsLanguage
{
    public class LanguageLog
    {
        protected static string path;//ini文件全路径
        protected static int MaxDataSize;
        static LanguageLog()
        {

            path = AppDomain.CurrentDomain.BaseDirectory + "Log/LanguageLog.txt"; //路径为应用程序路径
            MaxDataSize = 2;//MB

        }

        /// <summary>
        /// 将日志输出到文本里
        /// </summary>
        /// <param name="LogTxt"></param>
        public static void SetLog(string LogTxt)
        {
            // Fire-and-forget: the caller does not wait, lines from concurrent calls may land in
            // any order, and any failure is swallowed inside Log.
            Task.Factory.StartNew(() =>
            {
                Log(LogTxt);
            });
        }
        /// <summary>
        /// 输出到文本
        /// </summary>
        /// <param name="o"></param>
        private static void Log(object o)
        {
            try
            {
                // If the Log folder does not exist, File.Create throws and the catch drops the
                // line.
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }

                using (StreamWriter sw = new StreamWriter(path, true, Encoding.UTF8))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + o + "");
                }
                long filelength = 0L;
                using (FileStream fs = File.OpenRead(path))
                {
                    filelength = fs.Length;
                }
                // With MaxDataSize 2, the limit is 2 × 1048576 = 2097152 bytes; the check runs
                // after the write, so the line just written is deleted along with the file.
                if (filelength > 1048576 * MaxDataSize)
                {
                    //超过2M就删除
                    File.Delete(path);
                }
            }

            catch
            {

            }
        }
    }
}
