/*
 * Keeps a log of timestamped text lines in Log/SqlCreateLog.txt under the application base
 * directory. SetLog appends through Log, which deletes the file once it grows past a size limit.
 * ReadFile and GetSqlLog return the lines, and ClearTXT empties the file.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace NorleVo
{
    public class SqlCreateLog
    {
        static string path = AppDomain.CurrentDomain.BaseDirectory + "Log/SqlCreateLog.txt";

        public static void SetLog(string LogTxt)
        {
            Log(LogTxt);
        }
        public static void ClearTXT()
        {
            // OpenOrCreate creates the file when it is missing, so clearing a log that does not
            // exist leaves an empty file.
            FileStream fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.Write);   //设置为覆盖方式
            fs.Seek(0, SeekOrigin.Begin); //将文件的读写指针设为0（使其从文件头开始）
            fs.SetLength(0);  //设置文件末尾，从文件头开始覆盖，所以就相当于清空了文件
            fs.Close();

        }


        public static List<string> GetSqlLog()
        {
            // Passes ReadFile's result through unchanged, including null when the file does not
            // exist.
            List<string> arrayList = ReadFile();
            if (arrayList != null)
            {

                return arrayList;

            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 读取文件
        /// </summary>
        /// <returns></returns>
        public static List<string> ReadFile()
        {
            List<string> list = new List<string>();
            // A missing file gives null rather than an empty list.
            if (!File.Exists(path))
                return null;
            string str = "";
            StreamReader sr = File.OpenText(path);
            while ((str = sr.ReadLine()) != null)
            {
                list.Add(str);
            }
            sr.Close();
            return list;
        }
        private static void Log(object x)
        {
            try
            {
                // If the Log folder itself is missing, creating the file throws and the catch
                // below drops the entry silently.
                if (!File.Exists(path))
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    fs.Dispose();
                }
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    // Each line is the local time as yyyy-MM-dd HH:mm:ss, one space, then the
                    // message, with null written as an empty string.
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + (x ?? "").ToString());
                    sw.Close();
                }
                long len = 0;
                using (FileStream fs = File.OpenRead(path))
                {
                    len = fs.Length;
                    fs.Close();
                }
                // The limit is 5120 * 1024 * 4 = 20,971,520 bytes; once an append pushes the file
                // past it, the whole file is deleted and the next call starts a new one.
                if (len > 5120 * 1024 * 4)
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
