/*
 * Buffers stored events in a FIFO list and processes them one at a time on a single pool thread
 * that never exits. The static constructor loads the live-map filter before it starts the worker.
 * For each event the worker runs, in order, the auto download, then AddMapHandle, then the UI
 * send. That order matters because Send uses the photo URL and colours set by AddMapHandle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WebServer.CardEventRecord.Model;
namespace WebServer.CardEventRecord
{
    /// <summary>
    /// 进行记录显示
    /// </summary>
    public class CardEventRecordShowUI
    {
        static List<MTEvent> list = new List<MTEvent>();
        static CardEventRecordShowUI()
        {
            CardEventUIMessage.LoadMMapFilter();

            ThreadPool.QueueUserWorkItem(task);
        }

        public static void Add(MTEvent m)
        {
            lock (list)
            {
                list.Add(m);
            }
        }

        static void task(object o)
        {
            while (true)
            {
                try
                {
                    TaskHandle();
                }
                catch (Exception ex)
                {
                    BaseLog.SetLog(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Removes at most one event under the lock and handles it outside the lock, so Add is not
        /// blocked by slow handlers; an empty list costs a 10 ms sleep.
        /// </summary>
        static void TaskHandle()
        {
            MTEvent m = null;
            int count;
            lock (list)
            {
                count = list.Count;
                if (count > 0)
                {
                    m = list[0];
                    list.RemoveAt(0);
                }
            }
            if (count > 0)
            {
                if (m == null)
                {
                    return;
                }
                AutoDownloadCardHandle.AutoDownloadCard(m);
                RAcsEvent rae = CardEventMapHandle.AddMapHandle(m);
                CardEventUIMessage.Send(m, rae);
            }
            else
            {
                Thread.Sleep(10);
            }
        }
    }
}
