/*
 * Answers a device's JSON request by looking for a method marker in the raw text. "Get.Heartbeat"
 * returns code "1" with data from HeartbeatPullCmd.Get. "Set.Record" passes the raw JSON to
 * HeartbeatPullCmd.fcs and acknowledges with the record's taskNo. Any other text gets code "0"
 * with a method-not-found message. Requests that fail to parse, lack data or throw fall through to
 * a code "0" reply saying the content does not fit the protocol.
 */
using AP_FaceDemo;
using AP_FaceDemo.Model;
using AcsSystem;
using System;
using System.Linq;
using System.Security;
using System.Web;

namespace WebServer.FaceCallBack
{
    public class GardaBexFace
    {
        public static string DataHandle(string json)
        {
            try
            {
                // This marker is checked before Set.Record, so a body containing both is treated
                // as a heartbeat.
                if (json.Contains("Get.Heartbeat"))
                {
                    MHeartbeat<MHeartbeatData> mhb = APJson.JsonToModel<MHeartbeat<MHeartbeatData>>(json);
                    if (mhb != null)
                    {
                        if (mhb.data != null)
                        {
                            MHeartbeatRet mret = new MHeartbeatRet();
                            mret.code = "1";
                            mret.message = "";
                            mret.data = AP_FaceDemo.HeartbeatPullCmd.Get(mhb.data);
                            return APJson.ModelToJson(mret);
                        }
                    }
                }
                else if (json.Contains("Set.Record"))
                {
                    MHeartbeat<MRecord> mhb = APJson.JsonToModel<MHeartbeat<MRecord>>(json);
                    if (mhb != null)
                    {
                        if (mhb.data != null)
                        {
                            MRet<MHeartbeatData> mret = new MRet<MHeartbeatData>();
                            MHeartbeatData md = new MHeartbeatData();
                            md.taskNo = mhb.data.taskNo;
                            mret.code = "1";
                            mret.message = "";
                            mret.data = md;
                            // The record is handed on before the reply is serialized; if this
                            // throws, the caller gets the protocol-error reply instead of the
                            // acknowledgement.
                            HeartbeatPullCmd.fcs.Invoke(json);
                            return APJson.ModelToJson(mret);
                        }
                    }
                }
                else
                {
                    MRet<string> mret = new MRet<string>();
                    mret.code = "0";
                    mret.message = "方法名不存在";
                    mret.data = "";
                    return APJson.ModelToJson(mret);
                }
            }
            catch (Exception ex)
            {

            }
            MRet<string> mret1 = new MRet<string>();
            mret1.code = "0";
            mret1.message = "提供的请求内容不符合协议";
            mret1.data = "";
            return APJson.ModelToJson(mret1);
        }
    }
}
