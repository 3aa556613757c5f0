/*
 * Starts, once, a background loop that every second pushes the mediator's live map data to the LED
 * display, using the mediator singleton created on the loop's first run.
 */
using WebServer.ExternalData;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer
{
    /// <summary>
    ///  推送MAP中的实时数据 到LED
    /// </summary>
    public class MapDataToLedTask
    {
        private static bool IsStart = false;
        private static Mediator meditaor;
        /// <summary>
        /// 启动推送线程
        /// </summary>
        public static void Start()
        {
            if (IsStart == false)
            {
                IsStart = true;
                Task.Factory.StartNew(() =>
                {
                    StartTask();
                });
            }
        }
        static void StartTask()
        {
            if (meditaor == null)
            {
                meditaor = Mediator.CreateSingleInstance();
            }
            TestLog.SetLog("MapLED启动");
            while (IsStart)
            {
                try
                {
                    // Data is sent only while MapDataHandle is not running and the LED label
                    // reports started; otherwise the pass just waits.
                    if (MapDataHandle.IsRun == false)
                    {
                        if (MemoryTBHandle.LedConfigLabel.IsLedStart == true)
                        {
                            meditaor.SetMapRealDataSend();
                        }
                    }
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // Errors are logged and the loop goes on; IsStart is never cleared here, so it
                    // runs for the life of the process.
                    WebServerLog.SetLog(ex.ToString());
                }
            }
        }
    }
}
