/*
 * Periodically applies a timeout cancellation to employee records. Start reads IsOpen, SyncTime
 * and Expire (hours, default 120) from section "base" of INI/CH_AutomaticLogOutTask.ini. If the
 * file is missing nothing starts. When IsOpen is "1", one background loop is started, guarded by
 * IsRun. Each minute the loop checks whether the clock matches SyncTime and, if so, passes a
 * cutoff of now minus Expire hours to DALEmployee.TimeoutCancellation.
 */
using AcsSystem;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    /// <summary>
    /// 自动注销任务
    /// </summary>
    public class CH_AutomaticLogOutTask
    {
        static bool IsRun = false;
        static int intExpire = 120;
        static string SyncTime = "00:00";

        public static void Start()
        {
            try
            {
                string FilePath = AppDomain.CurrentDomain.BaseDirectory + "INI/CH_AutomaticLogOutTask.ini";
                if (File.Exists(FilePath))
                {
                    TALSATOR.IniHandle iniFile = new TALSATOR.IniHandle(FilePath);
                    string sec = "base";
                    string IsOpen = APExternal.ToString(iniFile.IniReadValue(sec, "IsOpen"), "");
                    // A missing key gives an empty string here, which never equals a formatted
                    // "HH:mm" time, so the loop runs but never acts.
                    SyncTime = APExternal.ToString(iniFile.IniReadValue(sec, "SyncTime"), "");
                    intExpire = APExternal.ToInt(iniFile.IniReadValue(sec, "Expire"), 120);


                    if (IsOpen == "1") //自动同步
                    {
                        if (!IsRun)
                        {
                            IsRun = true;
                            Task.Factory.StartNew(task1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while reading the INI file are only logged; the task then stays stopped.
                TestLog.SetLog(ex.ToString());
            }
        }

        private static void task1()
        {
            while (IsRun)
            {
                try
                {
                    if (DateTime.Now.ToString("HH:mm") == SyncTime)
                    {
                        // With Expire 120 the cutoff is 120 hours, five days, before the moment
                        // SyncTime matched.
                        string dateTime = DateTime.Now.AddHours(-intExpire).ToString("yyyy-MM-dd HH:mm:ss");
                        DALEmployee.TimeoutCancellation(dateTime);
                    }
                }
                catch (Exception ex)
                {
                    TestLog.SetLog("CH_AutomaticLogOutTask:" + ex.ToString());
                }
                Thread.Sleep(60000);
            }
            IsRun = false;
        }

    }
}
