/*
 * First-in, first-out queue of controller serials waiting for a download, with no duplicates.
 * AddDownloadTask enqueues a serial only if it is not already pending. GetDownloadTaskSeria hands
 * out the oldest one and clears its pending mark so it can be queued again. An empty string means
 * nothing is pending.
 */
using System;
using System.Collections.Generic;
namespace WebServer.Controller
{
    public class DownloadHandle
    {
        /// <summary>
        /// Set of pending serials that blocks duplicates; the stored value is not read. It is also
        /// the lock for both collections.
        /// </summary>
        private static Dictionary<string, int> SerialList = new Dictionary<string, int>();
        private static Queue<string> SerialQueue = new Queue<string>();
        public static void AddDownloadTask(string serial)
        {
            lock (SerialList)
            {
                if (SerialList.ContainsKey(serial))
                {
                    return;
                }
                SerialList[serial] = 1;
                SerialQueue.Enqueue(serial);
            }
        }

        public static string GetDownloadTaskSeria()
        {
            // Count is read outside the lock only as a shortcut and is checked again inside.
            if (SerialQueue.Count > 0)
            {
                lock (SerialList)
                {
                    string serial = SerialQueue.Count > 0 ? SerialQueue.Dequeue() : "";
                    if (String.IsNullOrEmpty(serial))
                    {
                        return "";
                    }
                    // After removal the same serial can be queued again.
                    SerialList.Remove(serial);
                    return serial;
                }
            }
            else
            {
                return "";
            }
        }
    }
}
