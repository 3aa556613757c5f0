/*
 * Adds a heartbeat request to the BatchModel1 upload: the non-batch parameters plus the current
 * local time are encoded as JSON and posted to the model's address, and the response is only
 * logged.
 */
using System;
using System.Collections;

namespace UploadEvent
{
    /// <summary>
    /// 批量上传（同 BatchModel1），另带心跳：把非批量参数和当前时间 POST 到上传地址（OtherHeartbeat 每 119 秒调用）
    /// </summary>
    public class BatchModel5 : BatchModel1
    {
        public void UploadHeartbeat(XmlModel xmlModel)
        {
            if (xmlModel == null) return;
            try
            {
                Hashtable ht = new Hashtable();
                if (xmlModel.Parameter != null)
                {
                    foreach (Parameter parameter in xmlModel.Parameter)
                    {
                        if (parameter.IsBatch != "1")
                            ht[parameter.Key] = parameter.Value;
                    }
                }
                ht["Heartbeat"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string str = string.IsNullOrEmpty(xmlModel.Additional) ? "" : "?" + xmlModel.Additional;
                string strData = JSON.Encode(ht);
                string responseStr = HttpHelper.HttpJsonQuest(xmlModel.Address + str, strData, xmlModel.Type);
                // The response is not checked against RetSuccess; a heartbeat has no outcome
                // beyond the log.
                UploadLog.SetLog("Heartbeat:" + strData + " -> " + responseStr);
            }
            catch (Exception ex)
            {
                UploadLog.SetLog("Heartbeat:" + ex.Message);
            }
        }
    }
}
