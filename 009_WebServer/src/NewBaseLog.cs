/*
 * Appends timestamped lines to text logs under the application's Log folder, one file per name,
 * optionally writing on a background task. All instances share a static map from file path to lock
 * object, so separate objects for the same name serialize their writes and deletes. After each
 * append the file is deleted once it exceeds the size limit, so the log starts again empty on the
 * next write. PrivateBaseLog, BaseHandleLog and ACSFaceLog only fix the name or add a level and a
 * console echo on top of the same writer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WebServer
{
    /// <summary>
    /// 文本日志：写入 Log/名称.txt，超过 MaxDataSize(MB) 则删除重写（同 AcsTcp.Server.NewBaseLog）
    /// </summary>
    public class NewBaseLog
    {
        /// <summary>
        /// Keyed by full file path rather than by name, and entries are never removed. Access is
        /// guarded by locking the dictionary itself in GetLock.
        /// </summary>
        private static readonly Dictionary<string, object> locks = new Dictionary<string, object>();
        private readonly string path = "";
        /// <summary>
        /// Size limit in megabytes. The constructor replaces zero or negative values with 2.
        /// </summary>
        private readonly int MaxDataSize = 2;

        /// <summary>
        /// 日志文件名（不含扩展名）
        /// </summary>
        public string Name { get; private set; }

        public NewBaseLog(string strLogName, int intMaxDataSize = 2)
        {
            Name = strLogName;
            path = GetPath(strLogName);
            MaxDataSize = intMaxDataSize <= 0 ? 2 : intMaxDataSize;
        }

        /// <summary>
        /// 日志文件的完整路径
        /// </summary>
        public string FilePath { get { return path; } }

        /// <summary>
        /// 名称对应的日志路径 Log/名称.txt（去掉文件名中不允许的字符）
        /// </summary>
        public static string GetPath(string strLogName)
        {
            string name = strLogName ?? "";
            // Every character not allowed in file names becomes '_'. For example, "a/b" becomes
            // "a_b.txt", and a null name gives ".txt".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", name + ".txt");
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="LogTxt">日志文本</param>
        /// <param name="isTask">是否在后台任务中写</param>
        public void SetLog(string LogTxt, bool isTask = true)
        {
            // The timestamp is taken when SetLog is called, so a line written later by a task
            // still shows the call time. Lines queued as tasks may reach the file out of call
            // order.
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + LogTxt;
            if (isTask)
                System.Threading.Tasks.Task.Factory.StartNew(() => { Write(line); });
            else
                Write(line);
        }

        /// <summary>
        /// 删除日志文件
        /// </summary>
        public void DeleteTXT()
        {
            lock (GetLock(path))
            {
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch
                {
                }
            }
        }

        private static object GetLock(string p)
        {
            lock (locks)
            {
                object o;
                if (!locks.TryGetValue(p, out o))
                {
                    o = new object();
                    locks[p] = o;
                }
                return o;
            }
        }

        private void Write(string line)
        {
            lock (GetLock(path))
            {
                // Any I/O error drops the line silently, so failures while writing do not reach
                // callers.
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (StreamWriter sw = new StreamWriter(path, true, System.Text.Encoding.UTF8))
                    {
                        sw.WriteLine(line);
                    }
                    // Checked after the write, so the line just appended is removed along with the
                    // rest when it crosses the limit. With MaxDataSize 2, the file is deleted once
                    // it exceeds 2,097,152 bytes.
                    if (new FileInfo(path).Length > 1024L * 1024 * MaxDataSize)//如果大小大于MaxDataSize mb则删除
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

    /// <summary>
    /// 带名称的私有日志（同 NewBaseLog）
    /// </summary>
    public class PrivateBaseLog : NewBaseLog
    {
        public PrivateBaseLog(string strLogName, int intMaxDataSize = 2) : base(strLogName, intMaxDataSize)
        {
        }
    }

    /// <summary>
    /// 处理过程日志：名称 + 大小(MB) 或日志级别
    /// </summary>
    public class BaseHandleLog : NewBaseLog
    {
        /// <summary>
        /// 日志级别
        /// </summary>
        public Logger.EventTypeLog Level { get; private set; }

        public BaseHandleLog(string strLogName, int intMaxDataSize = 2) : base(strLogName, intMaxDataSize)
        {
            // The level is only stored here; the SetLog overloads in these classes do not read it.
            Level = Logger.EventTypeLog.EL_INFO;
        }

        public BaseHandleLog(string strLogName, Logger.EventTypeLog level) : base(strLogName, 2)
        {
            Level = level;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="LogTxt">日志文本</param>
        /// <param name="isTask">是否在后台任务中写</param>
        /// <param name="isConsole">是否同时输出到控制台</param>
        public void SetLog(string LogTxt, bool isTask, bool isConsole)
        {
            // The console echo happens immediately, before the file write, which may still be
            // queued.
            if (isConsole)
                Console.WriteLine(Name + ": " + LogTxt);
            SetLog(LogTxt, isTask);
        }
    }

    /// <summary>
    /// 人脸设备日志，每台设备（序列号/IP）一个文件 Log/ACSFaceLog-序列号.txt
    /// </summary>
    public class ACSFaceLog : NewBaseLog
    {
        /// <summary>
        /// The serial is placed directly in the name, and GetPath replaces any characters in it
        /// that are invalid in file names.
        /// </summary>
        public ACSFaceLog(string serial) : base("ACSFaceLog-" + serial, 2)
        {
        }
    }
}

namespace Logger
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum EventTypeLog
    {
        EL_DEBUG = 0,
        EL_INFO = 1,
        EL_WARN = 2,
        EL_ERROR = 3
    }
}
