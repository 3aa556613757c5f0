/*
 * A static table maps each key to an action, and one background task started by the static
 * constructor runs every action in it each round, pausing 10 ms between rounds. AddTask replaces
 * any action under the same key and RemoveTask drops it. Both lock the dictionary, and the runner
 * copies the values under that lock so actions run without holding it. An exception in one action
 * abandons the rest of that round.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Threading.Tasks;

namespace WebServer
{
    /// <summary>
    /// 队列化异步调用
    /// </summary>
    public class QueueOnEventTask
    {
        private static Dictionary<string, Action> eventTaskList = new Dictionary<string, Action>();
        /// <summary>
        /// 构造静态函数
        /// </summary>
        static QueueOnEventTask()
        {
            eventTaskList.Clear();
            Task.Factory.StartNew(EventTask);
        }
        /// <summary>
        /// 添加异步调用任务并启动
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="ac"></param>
        public static void AddTask(string guid, Action ac)
        {
            // An action removed after a round's snapshot was taken can still run once in that
            // round.
            lock (eventTaskList) eventTaskList[guid] = ac;
        }
        /// <summary>
        /// 移除异步调用
        /// </summary>
        /// <param name="guid"></param>
        public static void RemoveTask(string guid)
        {
            lock (eventTaskList) eventTaskList.Remove(guid);
        }

        /// <summary>
        /// 事件异步调用
        /// </summary>
        private static void EventTask()
        {


            while (true)
            {
                try
                {
                    List<Action> snapshot;
                    lock (eventTaskList) snapshot = new List<Action>(eventTaskList.Values);
                    foreach (var ac in snapshot)
                    {
                        ac.Invoke();
                    }
                }
                catch (Exception)
                {

                }
                System.Threading.Thread.Sleep(10);
            }
        }


    }
}
