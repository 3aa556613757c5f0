/*
 * Resets every employee's current card-use count at a configured hour and minute. The static
 * constructor registers Start with GlobalConfigDataLoad. Start reads IsOpen, Hours and Minutes and
 * launches one loop if none is running. Every 40 seconds the loop compares the clock. On a match
 * it clears the counts in the database and, only if that succeeds, sets the in-memory counts to 0.
 */
using System;
using AcsSystem;
using System.Threading;
using System.Threading.Tasks;
using WebServer.DAL;
using WebServer.ExternalData;

namespace WebServer.BaseTask
{
    public class CardTimesNowClearTask
    {
        static bool IsRun = false;
        static bool IsOpen = false;
        static int intervalTime = 40000;
        static int Hours = 0;
        static int Minutes = 0;
        /// <summary>
        /// Runs once, the first time the type is used, so configuration reloads afterwards call
        /// Start again.
        /// </summary>
        static CardTimesNowClearTask()
        {
            GlobalConfigDataLoad.AddAction(Start);
        }
        public static void Start()
        {

            // A reload with IsOpen not 1 makes the loop exit; IsRun is then reset, so a later
            // Start can launch a new loop.
            IsOpen = GlobalAPConfig.CardTimesNowClear.DataModel.IsOpen == 1;
            if (IsOpen)
            {
                // Hours and Minutes are refreshed even when a loop is already running, so a reload
                // moves the reset time without restarting.
                Hours = GlobalAPConfig.CardTimesNowClear.DataModel.Hours;
                Minutes = GlobalAPConfig.CardTimesNowClear.DataModel.Minutes;
                if (!IsRun)
                {
                    IsRun = true;
                    Task.Factory.StartNew(task1);
                }
            }
        }
        private static void task1()
        {
            while (IsOpen)
            {
                try
                {

                    int hours = DateTime.Now.Hour;
                    int minutes = DateTime.Now.Minute;
                    if (Hours == hours && Minutes == minutes)
                    {
                        bool IsSuceess = DALEmployee.CardTimesNowClear();
                        if (IsSuceess)
                            MemoryTBHandle.VEmployee.SetAllCardTimesNow(0);
                    }
                }
                catch (Exception ex)
                {
                    TestLog.SetLog("CardTimesNowClearTask:" + ex.ToString());
                }
                Thread.Sleep(intervalTime);
            }
            IsRun = false;
      
        }

    }
}
