/*
 * Appends timestamped lines to a named text file under the application's Log folder. The whole
 * file is deleted once it grows past MaxDataSize megabytes, so logging starts again from an empty
 * file. SetLog can run each write on a thread pool task, and every IO error is swallowed.
 */
using System;
using System.IO;

namespace AcsTcp.Server
{
    public class NewBaseLog
    {
        private string path = "";
        int MaxDataSize = 2;

        public NewBaseLog(string strLogName, int intMaxDataSize = 2)
        {
            // The Log folder is not created here; if it is absent, the create call throws and the
            // line is dropped silently.
            path = AppDomain.CurrentDomain.BaseDirectory + "Log/" + strLogName + ".txt";
            MaxDataSize = intMaxDataSize;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        public void SetLog(string LogTxt, bool isTask = true)
        {
            // With isTask true, each line is written on its own task, so lines may reach the file
            // out of call order.
            if (isTask)
                System.Threading.Tasks.Task.Factory.StartNew(() => { Log(LogTxt); });
            else
                Log(LogTxt);
        }

        private void Log(object o)
        {
            try
            {
                if (!File.Exists(path))
                {
                    var fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }

                using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + o?.ToString());
                }
                long size = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    size = fs.Length;
                }
                // Example: MaxDataSize 2 gives a limit of 2,097,152 bytes. The write that crosses
                // it deletes the file, including the line just written.
                if (size > 1024 * 1024 * MaxDataSize)//如果大小大于MaxDataSize mb则删除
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
