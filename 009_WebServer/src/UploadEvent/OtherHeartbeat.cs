/*
 * Starts a background heartbeat when the configuration's UserName contains {5}: a pool thread
 * calls BatchModel5.UploadHeartbeat every 119 seconds while IsStart stays true.
 */
using System;
using System.Threading;

namespace UploadEvent
{
    public class HeartbeatHandle
    {
        /// <summary>
        /// 开关
        /// </summary>
        public bool IsStart = false;

        public HeartbeatHandle(XmlModel xmlModel)
        {
            try
            {
                // Set before queuing so the loop's first check passes; clearing IsStart stops the
                // loop after the current sleep of up to 119 seconds.
                IsStart = true;

                if (xmlModel.UserName.Contains("{5}"))
                {
                    
                    ThreadPool.QueueUserWorkItem(ThreadHeartbeat5, xmlModel);
                }
            }
            catch
            {
            }
        }

        private void ThreadHeartbeat5(object o)
        {
            // Any exception ends the heartbeat loop permanently and silently.
            try
            {
                BatchModel5 batchModel5 = new BatchModel5();
                while (IsStart)
                {
                    batchModel5.UploadHeartbeat(o as XmlModel);
                    Thread.Sleep(1000 * 119);
                }
            }
            catch
            { 
  
            }
        }
    }
}
