/*
 * Runs registered heartbeat actions in a background loop. The static constructor starts
 * SendHeartbeat when the class is first used, and callers add or remove actions by key. Every
 * Sleep milliseconds the loop copies the actions under the lock and runs each one as its own task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AcsSystem;
namespace WebServer.Controller
{
    public class FaceHeartbeatTask
    {
        private static Dictionary<string,Action> heartbeatTaskList;
        /// <summary>
        /// Public and read at every pass, so a new value applies after the current sleep ends.
        /// </summary>
        public static int Sleep = 60000;//人臉心跳任務
        static FaceHeartbeatTask()
        {
            heartbeatTaskList = new Dictionary<string, Action>();
            heartbeatTaskList.Clear();
            Task.Factory.StartNew(SendHeartbeat);
        }
        public  static void AddTask(string guid, Action ac)
        {
            // Adding with an existing key replaces that action.
            lock (heartbeatTaskList) heartbeatTaskList[guid] = ac;
        }
        public static void RemoveTask(string guid)
        {
            lock (heartbeatTaskList) heartbeatTaskList.Remove(guid);
        }

        private static void SendHeartbeat()
        {
            while (true)
            {
                try
                {
                    List<Action> tasks;
                    // The snapshot lets AddTask and RemoveTask run during a pass without
                    // disturbing the loop.
                    lock (heartbeatTaskList) tasks = new List<Action>(heartbeatTaskList.Values);
                    foreach (Action task in tasks)
                    {
                      Task t=  new Task(task);
                        t.Start();
                        // After 2 seconds the wait gives up without cancelling the task, so a slow
                        // action keeps running while the next one starts.
                        try { t.Wait(2000); } catch (Exception) { }
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(FaceHeartbeatTask.Sleep);
            }
           
        }

    }
}
