using System;
using System.Collections;
using WebServer.HttpCard.BaseHandle;

namespace WebServer
{
    /// <summary>
    /// 云HTTP控制器：心跳（在线状态、门状态）与刷卡查询（交给 HttpCardHandle）
    /// </summary>
    public class HttpEvent
    {
        private Mediator mediator;

        public HttpEvent(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 心跳：{Serial, ID, Key, SysTime, Status, Input, T1, H1, T2, H2}。
        /// 已登记的控制器置为在线并推送状态；返回 {Key, Now}（设备用于校时），未登记返回空串
        /// </summary>
        public string OnHttpStatusChange(string json)
        {
            // Undecodable or non-object JSON gets "", the same reply as a missing or unknown
            // serial.
            Hashtable rec = APExternal.Decode(json) as Hashtable;
            if (rec == null) return "";
            string serial = APExternal.ToString(rec["Serial"], "");
            if (serial == "") return "";
            APControl control = mediator.GetControlBySerial(serial);
            if (control == null) return "";
            // With no Status object nothing is pushed, but the Key/Now reply is still sent.
            if (control.Status != null)
            {
                control.Status.Serial = serial;
                control.Status.Online = true;
                control.Status.Datetime = DateTime.Now;
                // A missing or invalid Status keeps the previous door status. The value is cast to
                // byte.
                control.Status.DoorStatus = (byte)APExternal.ToInt(rec["Status"], control.Status.DoorStatus);
                mediator.Send2OtherObject(control.Data.ControlID.ToString(), control.Status);
            }
            Hashtable ret = new Hashtable();
            // Key is echoed back unchanged.
            ret["Key"] = APExternal.ToString(rec["Key"], "");
            ret["Now"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return APExternal.Encode(ret);
        }

        /// <summary>
        /// 刷卡查询：{type, rec {Card, Serial, ID, Reader, ...}, Data 照片/特征}，返回给设备的应答JSON
        /// </summary>
        public string GetSearchCardAcs(string json)
        {
            Hashtable data = APExternal.Decode(json) as Hashtable;
            // An undecodable request gets "0", not "".
            if (data == null) return "0";
            Hashtable rec = data["rec"] as Hashtable ?? new Hashtable();
            Hashtable ht = new Hashtable();
            string type = APExternal.ToString(data["type"], "");
            // The top-level type is preferred, then rec.type, then "0".
            if (type == "") type = APExternal.ToString(rec["type"], "0");
            ht["type"] = type;
            ht["baseData"] = rec;
            // Data is passed through as is and may be null.
            ht["MoreData"] = data["Data"];
            return HttpCardHandle.PostCard(ht);
        }
    }
}
