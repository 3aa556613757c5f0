/*
 * Watches controller connections in the background and restarts the TCP service when no enabled
 * controller is online. Start reads the drop-detection config once, turns its minute interval into
 * milliseconds, and launches Task1. Task1 sleeps for that interval, then calls Detection, and
 * repeats while isOpen stays true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WebServer
{
    /// <summary>
    /// 连接数检测掉线任务，按配置的分钟间隔检测
    /// </summary>
    public class DropDetectionTask
    {
        private static bool isOpen = false;
        private static int time = 60 * 1000;
        private static Mediator M;
        /// <summary>
        /// 初始化
        /// </summary>
        public static void Start()
        {
            if(!isOpen)
            {
                // Set even when the feature is disabled, so later Start calls neither re-read the
                // config nor start the loop.
                isOpen = true;
                //断线检测功能是否开启
                if (AcsSystem.GlobalAPConfig.DropDetection.DataModel.isOpen==1)
                {
                    // Example: a configured time of 5 gives 5 * 60 * 1000 = 300000 ms between
                    // checks.
                    time = AcsSystem.GlobalAPConfig.DropDetection.DataModel.time*60 * 1000; 
                    M = Mediator.GetMediator();
                    Task.Factory.StartNew(Task1);
                }
            }
        }

        private static void Task1()
        {
            while (isOpen)
            {
                try
                {
                    Thread.Sleep(time);
                    Detection();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 检查连接数是否为0，如果是0，则触发一次重启连接操作
        /// </summary>
        private static void Detection()
        {
            try
            {
                List<APControl> result = M.GetCreateHardware();
                // An empty hardware list causes no restart; only a non-empty list with zero
                // enabled and online controllers does.
                if (result.Count>0)
                {
                    int onlineNum = result.Where(t => t.Data.Enable == true && t.Status.Online == true).Count();
                    if (onlineNum == 0)
                    {
                        APTcpClient.RestartService(AcsSystem.GlobalAPConfig.Server.DataModel.Server
                            , AcsSystem.GlobalAPConfig.Server.DataModel.Port);
                    }
                }
            }
            catch (Exception)
            {
               
            }
        }
    }
}
