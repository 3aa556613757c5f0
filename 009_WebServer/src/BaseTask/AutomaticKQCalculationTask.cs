/*
 * Runs a background loop that starts attendance calculation for the previous day at configured
 * clock times. Start reads isOpen and a comma list of "HH:mm" times from GlobalAPConfig. It fills
 * the shared times list and starts the loop once, guarded by IsRun. Every 40 seconds the loop
 * compares the current minute with each entry, and on a match it passes yesterday's full-day range
 * to Mediator. IsOpen controls whether the loop keeps running.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    public class AutomaticKQCalculationTask
    {
        private static bool IsRun = false;
        private static bool IsOpen = false;
        private static int intervalTime = 40000;
        /// <summary>
        /// Filled only while IsRun is false, so the list is built once per process; calling Start
        /// again does not add duplicates.
        /// </summary>
        private static List<string> times = new List<string>();
        static AutomaticKQCalculationTask()
        {
            Log = new PrivateBaseLog("AutomaticKQCalculationTask", 2);
        }
        private static PrivateBaseLog Log;

        public static void Start()
        {
            IsOpen = GlobalAPConfig.AutomaticKQCalculation.DataModel.isOpen == "1";
            if (IsOpen == false)
            {
                return;
            }
            else
            {
                if (!IsRun)
                {
                    string times = GlobalAPConfig.AutomaticKQCalculation.DataModel.times;
                    if (string.IsNullOrEmpty(times))
                    {
                        return;
                    }
                    // Entries are compared exactly and are not trimmed, so "08:00, 20:00" yields "
                    // 20:00", which never equals a formatted time.
                    var parts=times.Split(',');
                    if (parts.Length==0)
                    {
                        return;
                    }
                    foreach (var item in parts)
                    {
                        AutomaticKQCalculationTask.times.Add(item);
                    }
                
                    IsRun = true;
                    Task.Factory.StartNew(task1);
                }
            }
        }
        private static void task1()
        {
            // The 40-second sleep is shorter than a minute, so each configured minute is seen at
            // least once, and it can be seen twice.
            while (IsOpen)
            {
                try
                {
                    string txtTime = DateTime.Now.ToString("HH:mm");
                    foreach (var item in times)
                    {
                        if (txtTime == item)
                        {
                            Hashtable hashtable = new Hashtable();
                            // Both ends use yesterday's date, giving a range from the start to the
                            // end of the previous day.
                            hashtable["FrmTime"] = DateTime.Now.AddDays(-1).ToString(AcsTime.TimeShortFormat + " 00:00:00");
                            hashtable["ToTime"] = DateTime.Now.AddDays(-1).ToString(AcsTime.TimeShortFormat + " 23:59:59");
                            hashtable["UserID"] = "1";
                            Mediator.GetMediator().BulkCopyKQInfoNoThread(hashtable.Encode());
                            // Stops after the first match, so a time listed twice still triggers
                            // only one calculation per poll.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.SetLog("task1:" + ex.ToString());
                }
                Thread.Sleep(intervalTime);
            }
        }

    }
}
