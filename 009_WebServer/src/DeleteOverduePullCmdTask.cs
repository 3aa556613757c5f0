/*
 * Runs a background loop that, once an hour, deletes pull commands older than twelve hours. Start
 * launches it the first time it is called and ignores later calls.
 */
using WebServer.BaseTask.DAL;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer
{
    /// <summary>
    /// 删除过期DeleteOverduePullCmd
    /// </summary>
    public class DeleteOverduePullCmdTask
    {
        private static bool IsStart = false;

        /// <summary>
        /// 启动删除线程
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
        /// <summary>
        /// 删除线程
        /// </summary>
        static void StartTask()
        {
            while (true)
            {
                try
                {
                    //超过12个小时就删除
                    new DAL_PullCmd( ).DeleteOverduePullCmd(DateTime.Now.AddHours(-12));
                }
                catch
                {

                }

                // The first purge runs as soon as the task starts, and failures are swallowed so
                // the next hourly pass still happens.
                Thread.Sleep(1000 * 3600);
            }
        }
    }
}
