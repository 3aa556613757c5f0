/*
 * Keeps one log file per device serial, appending lines with millisecond timestamps and deleting
 * the file on request. All I/O errors are ignored.
 */
using System;
using System.IO;

namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// 人脸机下载日志 Log/ACSHKLog_{序列号}.txt
    /// </summary>
    public class ACSHKLog
    {
        private string path = "";

        public ACSHKLog(string serial)
        {
            // The serial is used as given, so an empty one yields ACSHKLog_.txt.
            path = AppDomain.CurrentDomain.BaseDirectory + "Log/ACSHKLog_" + serial + ".txt";
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public void SetLog(string LogTxt)
        {
            try
            {
                // Each line is appended in UTF-8 and the file is closed afterwards. The Log folder
                // is not created here, so if it is absent the write fails and the line is dropped.
                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + LogTxt);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除日志
        /// </summary>
        public void DeleteTXT()
        {
            try
            {
                if (File.Exists(path))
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
