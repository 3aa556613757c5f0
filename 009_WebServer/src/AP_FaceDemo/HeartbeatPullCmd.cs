using AP_FaceDemo.Model;
using AcsSystem;
using System;
using System.Collections;
using WebServer;
using WebServer.Face.ApFace.PullCmdHandle;
using WebServer.FaceCallBack;

namespace AP_FaceDemo
{
    /// <summary>
    /// AP人脸协议的心跳: 设备心跳时取出该设备的下一条下发命令(人员增删)作为任务返回
    /// </summary>
    public class HeartbeatPullCmd
    {
        /// <summary>
        /// 设备上传识别记录(Set.Record)时的处理(json 原文)：其 data 记录交给 FaceCallBackHandle(GardaBexDataHandle 解析)，同其它人脸机推送
        /// </summary>
        public static Action<string> fcs = delegate (string json)
        {
            // Only the "data" member of the record JSON is forwarded. It is re-serialised and
            // queued under the tag "GardaBex".
            FaceCallBackHandle.Start();
            FaceCallBackHandle.AddTask(APJson.ModelToJson(APJson.JsonToModel<Hashtable>(json)["data"]), "GardaBex");
        };

        /// <summary>
        /// 心跳: data.taskNo 为上一任务号, data.result 为其结果("1"成功); 返回下一任务(无任务时 taskNo 为空)
        /// </summary>
        public static HeartbeatRetData Get(MHeartbeatData data)
        {
            HeartbeatRetData ret = new HeartbeatRetData();
            // Without a serial the device can't be identified, so an empty reply with no task is
            // returned.
            if (data == null || string.IsNullOrEmpty(data.serial)) return ret;
            uint lastId;
            // A missing or non-numeric taskNo leaves lastId at 0. Any result other than "1" is
            // reported as 0.
            uint.TryParse(data.taskNo, out lastId);
            byte ok = (byte)(data.result == "1" ? 1 : 0);
            var pullcmd = ControllerPullCmdTask.GetAckHeartPublic(data.serial, lastId, ok);
            // null means nothing is pending for this device, so taskNo stays empty.
            if (pullcmd == null) return ret;
            ret.taskNo = pullcmd.ID.ToString();
            ret.taskJson = AddEmp.GetData(pullcmd);
            return ret;
        }
    }
}
