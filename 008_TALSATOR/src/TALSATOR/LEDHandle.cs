/*
 * Keeps one LED display, addressed by IP, in step with display items that are keyed by id. The
 * constructor opens the connection and starts a background loop that resends the whole cache every
 * TaskAllTime milliseconds. Between those cycles, AddTaskList sends the full set when the item
 * count changes. Otherwise it passes each item to AddTask, which sends only new or changed items.
 * TaskList is both the cache and the lock object shared by all these paths and by Cleanup.
 */
using AcsSystem;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TALSATOR
{
    //所有的操作放到这里
    public class LEDHandle
    {
        //任务字典
        private Dictionary<string, MSendData> TaskList = new Dictionary<string, MSendData> { };
        //固定发送任务时间
        private int TaskAllTime = 30000;
        //最新的数据
        private List<MSendData> newTaskList = null;
        /// <summary>
        /// This IP is passed to every LEDSendMethod call to pick the display.
        /// </summary>
        private string prIP = "";
        //启动线程标志，防止二次启动线程
        private bool IsStart = false;
        /// <summary>
        /// 初始化创建连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        public LEDHandle(string ip, int port, int modelType)
        {
            prIP = ip;
            //创建连接
            LEDSendMethod.OpenLed(ip, port, modelType);
            //启动任务
            if (!IsStart)
            {
                // The value is in milliseconds. Empty keeps the 30000 default, and non-numeric
                // text makes int.Parse throw out of the constructor after OpenLed has already run.
                string LEDAllTime = GlobalAPConfig.LED.DataModel.TaskAllTime;
                if (!string.IsNullOrEmpty(LEDAllTime))
                {
                    TaskAllTime = int.Parse(LEDAllTime);
                }
                // This flag must be true before the loop starts, because SendAllData's while
                // condition reads it. Task.Factory.StartNew runs that loop on a pool thread.
                IsStart = true;
                Task.Factory.StartNew(SendAllData);
            }
        }
        /// <summary>
        /// 有数据时立即发送
        /// </summary>
        private void SendTask()
        {
            try
            {
                // This runs under the TaskList lock taken by AddTaskList. A null or empty list
                // sends nothing and leaves the cache unchanged.
                if (newTaskList != null && newTaskList.Count > 0)
                {
                    //数量不同，直接发送全部数据
                    bool IsSendAll = true;
                    // Equal counts do not mean equal ids. With cached ids A,B and new ids B,C,
                    // both counts are 2, so B and C go through AddTask one by one and A stays
                    // cached.
                    if (newTaskList.Count == TaskList.Count)
                    {
                        IsSendAll = false;
                    }
                    if (IsSendAll)
                    {
                        // The cache is rebuilt from the new list, and a duplicate id keeps the
                        // last item. The whole dictionary then goes out in one UpdteLeaf call.
                        TaskList.Clear();
                        foreach (MSendData m in newTaskList)
                        {
                            TaskList[m.id] = m;
                        }
                        LEDSendMethod.UpdteLeaf(prIP, TaskList);
                    }
                    else
                    {
                        foreach (MSendData m in newTaskList)
                        {
                            // AddTask locks TaskList again on the same thread. The C# lock is
                            // reentrant, so this does not block.
                            AddTask(m);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so AddTaskList returns normally.
                LedLog.SetLog(ex.ToString());
            }
        }
        /// <summary>
        /// 清除缓存，防止累积过多
        /// </summary>
        public void Cleanup()
        {
            lock (TaskList)
            {
                // Once the cache is empty, the next AddTask sends every item as new.
                TaskList.Clear();
            }
        }
        /// <summary>
        /// 关闭线程
        /// </summary>
        public void StopSendTask()
        {
            // The LED connection stays open. The loop ends only after its current sleep finishes.
            IsStart = false;
        }
        /// <summary>
        /// 接收最新数据
        /// </summary>
        /// <param name="lm"></param>
        public void AddTaskList(List<MSendData> lm)
        {
            lock (TaskList)
            {
                newTaskList = lm;
                SendTask();
            }
        }
        /// <summary>
        /// 单条任务发送
        /// </summary>
        /// <param name="m"></param>
        public void AddTask(MSendData m)
        {
            lock (TaskList)
            {
            // Only the fields listed below are compared. A change in any other field, such as
            // LaName, does not trigger a send.
            bool IsSend = false;
            //判断缓存是否存在
            if (TaskList.ContainsKey(m.id))
            {
                //判断数据是否有变化
                MSendData model = TaskList[m.id];
                if (model.width != m.width || model.height != m.height ||
                    model.left != m.left || model.top != m.top || model.strValue != m.strValue ||
                    model.inType != m.inType || model.fontsize != m.fontsize ||
                    model.fontcolor != m.fontcolor || model.TimeFormat != m.TimeFormat)
                {
                    IsSend = true;
                    LedLog.SetLog(m.LaName + ":" + m.strValue);
                }
            }
            else
            {
                IsSend = true;
            }
            if (IsSend)
            {
                //保存缓存
                TaskList[m.id] = m;
                //发送数据
                LEDSendMethod.SnedOneObject(prIP, m);
            }
            }
        }
        /// <summary>
        /// 固定时间发送全量数据
        /// </summary>
        private void SendAllData()
        {
            // The flag is checked once per cycle, so stopping can take up to TaskAllTime
            // milliseconds.
            while (IsStart)
            {
                try
                {
                    lock (TaskList)
                    {
                    StringBuilder AllSendData = new StringBuilder();
                    // The latest list is merged into the cache without clearing it. Ids dropped
                    // from newer lists keep going out in the periodic full send until the
                    // count-change path or Cleanup clears them.
                    foreach (MSendData m in newTaskList ?? new List<MSendData>())
                    {
                        TaskList[m.id] = m;
                        AllSendData.Append(m.LaName + ":" + m.strValue + ",");
                    }
                    AllSendLedLog.SetLog("SendAll:" + AllSendData.ToString());
                    LEDSendMethod.UpdteLeaf(prIP, TaskList);
                    }
                }
                catch (Exception ex)
                {
                    AllSendLedLog.SetLog(ex.ToString());
                }
                // The sleep is outside the lock, so AddTask and AddTaskList can run between
                // cycles.
                Thread.Sleep(TaskAllTime);
            }
        }
        public void TestSend(MSendData m)
        {
            // A test send bypasses the cache and the change check.
            LEDSendMethod.TestSend(prIP, m);
        }
    }
}
