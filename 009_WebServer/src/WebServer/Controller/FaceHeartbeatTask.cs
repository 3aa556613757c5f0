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
        public static int Sleep = 60000;//人臉心跳任務
        static FaceHeartbeatTask()
        {
            heartbeatTaskList = new Dictionary<string, Action>();
            heartbeatTaskList.Clear();
            Task.Factory.StartNew(SendHeartbeat);
        }
        public  static void AddTask(string guid, Action ac)
        {
            heartbeatTaskList[guid] = ac;
        }
        public static void RemoveTask(string guid)
        {
            heartbeatTaskList.Remove(guid);
        }

        private static void SendHeartbeat()
        {
            while (true)
            {
                try
                {
                    foreach (Action task in heartbeatTaskList.Values)
                    {
                      Task t=  new Task(task);
                        t.Start();
                        t.Wait(2000);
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
