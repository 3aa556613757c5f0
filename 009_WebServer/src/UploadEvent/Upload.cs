/*
 * Runs the periodic upload for one upload configuration. Start reads limits from the config row,
 * loads the XML model through SetXmlModel and, outside test mode, starts a background thread
 * running Run. Run repeatedly fetches pending rows and hands them to UploadBase. lockObj keeps one
 * fetch-and-upload step from overlapping SetXmlModel, Test or Stop, so a reload or test waits for
 * an upload in progress. isRun is volatile so the worker loop sees Stop.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;

namespace UploadEvent
{
    /// <summary>
    /// 一条上传配置（UploadConfigDetailed 行）的上传任务：每 taskInterval 毫秒取一批未上传数据
    /// （DAUploadBase.GetUpload，最多 MaxUploadCount 条），按 UploadModel/&lt;ModelName&gt;/UploadModel.xml 交给 UploadBase 上传；
    /// 没有数据时按 pollingInterval 毫秒轮询
    /// </summary>
    public class Upload
    {
        public int MaxUploadCount = 100;
        public int taskInterval = 1000;
        public int pollingInterval = 5000;

        private string modelName = "";
        private bool isTest;
        private volatile bool isRun;
        private Thread thread;
        private DAUploadBase dAUploadBase;
        private XmlModel xmlModel;
        private readonly UploadBase uploadBase = new UploadBase();
        private readonly UploadMessage uploadMessage = new UploadMessage();
        private readonly object lockObj = new object();

        /// <summary>
        /// 开始：cfg 含 MaxUploadCount, UploadIntervalTime, PollingInterval, ModelName；isTest=true 时只准备、不启动线程
        /// </summary>
        public void Start(Hashtable cfg, DAUploadBase daUploadBase, bool isTest)
        {
            this.isTest = isTest;
            dAUploadBase = daUploadBase;
            int v;
            // Only positive integers override the defaults; missing, 0 or text values such as
            // "abc" keep 100, 1000 and 5000.
            if (int.TryParse(Convert.ToString(cfg["MaxUploadCount"]), out v) && v > 0) MaxUploadCount = v;
            if (int.TryParse(Convert.ToString(cfg["UploadIntervalTime"]), out v) && v > 0) taskInterval = v;
            if (int.TryParse(Convert.ToString(cfg["PollingInterval"]), out v) && v > 0) pollingInterval = v;
            modelName = Convert.ToString(cfg["ModelName"]) ?? "";
            uploadMessage.IsTest = isTest;
            SetXmlModel();
            // Test mode loads the model but starts no thread; Test is then called directly.
            if (isTest) return;
            isRun = true;
            thread = new Thread(Run) { IsBackground = true, Name = "Upload-" + modelName };
            thread.Start();
        }

        /// <summary>
        /// 停止上传线程
        /// </summary>
        public void Stop()
        {
            isRun = false;
            lock (lockObj)
            {
                // Taking the lock makes Stop wait for an upload in progress before passing the
                // stop to UploadBase.
                try { if (xmlModel != null) uploadBase.SetIsRun(false); } catch (NullReferenceException) { }
            }
        }

        /// <summary>
        /// 重新读取 UploadModel.xml
        /// </summary>
        public void SetXmlModel()
        {
            lock (lockObj)
            {
                string path = AppDomain.CurrentDomain.BaseDirectory + "/UploadModel/" + modelName + "/UploadModel.xml";
                // A missing or unreadable file leaves xmlModel null, and Run then does nothing but
                // poll.
                xmlModel = XmlHelper.GetXmlModel(path);
                if (xmlModel != null)
                    uploadBase.SetUploadConfig(xmlModel, dAUploadBase, uploadMessage);
            }
        }

        /// <summary>
        /// 测试上传一次，返回对方的回应（或出错原因）
        /// </summary>
        public string Test()
        {
            lock (lockObj)
            {
                if (xmlModel == null) return "UploadModel.xml 读取失败";
                // The previous flag is restored in finally, so a test on a running task does not
                // leave the worker in test mode.
                bool old = uploadMessage.IsTest;
                uploadMessage.IsTest = true;
                uploadMessage.Message = "";
                try
                {
                    // Fetches at most one row for the test.
                    DataTable dt = dAUploadBase.GetUpload(xmlModel.EventType ?? "", "1", true);
                    if (dt == null || dt.Rows.Count == 0) return "没有可上传的数据";
                    uploadBase.Upload(dt, xmlModel);
                    return uploadMessage.Message ?? "";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                finally
                {
                    uploadMessage.IsTest = old;
                }
            }
        }

        private void Run()
        {
            while (isRun)
            {
                // Idle default; it is shortened to taskInterval only when a batch was actually
                // sent, so a backlog drains faster than new data is polled.
                int sleep = pollingInterval;
                try
                {
                    lock (lockObj)
                    {
                        if (xmlModel != null)
                        {
                            DataTable dt = dAUploadBase.GetUpload(xmlModel.EventType ?? "", MaxUploadCount.ToString(), false);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                uploadBase.Upload(dt, xmlModel);
                                sleep = taskInterval;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    UploadLog.SetLog("Upload " + modelName + ":" + ex.Message + ",Source:" + ex.Source);
                }
                // Sleeps in 100 ms steps so Stop takes effect within about 100 ms; pollingInterval
                // 5000 gives up to 50 steps.
                for (int t = 0; t < sleep && isRun; t += 100) Thread.Sleep(100);
            }
        }
    }
}
