/*
 * Entry point for card, QR, ID-card, fingerprint, face and record uploads from cloud controllers.
 * PostCard copies the request's baseData into an MHttpControl context, looks the controller up by
 * serial, and hands the context to the shared BaseDataUnpack method chosen by type. That method's
 * result becomes the JSON reply. The same context, now carrying any EventType the unpacker set, is
 * then queued as a card event unless the upload is an alarm record. Any exception is logged and
 * answered with a rejection instead of propagating.
 */
using System;
using System.Collections;
using WebServer.CardEventRecord;
using WebServer.HttpCard.BaseHandle.CardDataUnpack;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle
{
    /// <summary>
    /// 云控制器（HTTP/云TCP）上传的卡、二维码、身份证、指纹、人脸、记录：按数据类型验证权限，
    /// 把刷卡事件交给 CardEventRecordHandle 保存，返回给设备的应答JSON
    /// </summary>
    public static class HttpCardHandle
    {
        /// <summary>
        /// Created lazily by DataUnpack; the setter can replace it at any time, which affects every
        /// later request.
        /// </summary>
        private static BaseDataUnpack dataUnpack;
        private static readonly object locker = new object();

        /// <summary>
        /// 数据解析对象（按 HttpCardCustomized.ObjName 定制，首次使用时建立）
        /// </summary>
        public static BaseDataUnpack DataUnpack
        {
            get
            {
                // Double-checked creation: the outer test avoids the lock once the instance
                // exists, and the inner one stops two threads that both saw null from building it
                // twice.
                if (dataUnpack == null)
                {
                    lock (locker)
                    {
                        if (dataUnpack == null) dataUnpack = DataUnpackHandle.GetBaseDataUnpack();
                    }
                }
                return dataUnpack;
            }
            set { dataUnpack = value; }
        }

        /// <summary>
        /// ht: {type 数据类型, baseData {Serial, Card, Reader, Door, HTMP, DeviceType, PostType, 身份证字段...}, MoreData}
        /// 返回 {Card, ActIndex, Reader, AcsRes, Time, Note, Name, Voice, Systime}
        /// </summary>
        public static string PostCard(Hashtable ht)
        {
            MHttpControl mHttpControl = new MHttpControl();
            try
            {
                string type = APExternal.ToString(ht["type"], "0");
                // A missing or non-Hashtable baseData becomes empty, so every field below falls
                // back to its default.
                Hashtable baseData = ht["baseData"] as Hashtable ?? new Hashtable();
                mHttpControl.Serial = APExternal.ToString(baseData["Serial"], "");
                mHttpControl.Reader = APExternal.ToInt(baseData["Reader"], 0);
                // The device numbers doors from 1 and the context from 0: Door 2 becomes DoorIndex
                // 1, and a missing Door gives 0. SaveCardEvent adds the 1 back.
                mHttpControl.DoorIndex = APExternal.ToInt(baseData["Door"], 1) - 1; // 云模块门号从1起(1为门1), 权限检查用门地址
                mHttpControl.HTMP = APExternal.ToString(baseData["HTMP"], "");
                mHttpControl.DeviceType = APExternal.ToInt(baseData["DeviceType"], 0);
                mHttpControl.PostType = APExternal.ToInt(baseData["PostType"], 0);
                mHttpControl.DataType = type;

                APControl control = Mediator.GetMediator().GetControlBySerial(mHttpControl.Serial);
                // Unknown serials are rejected with event type 0 before any unpacking, and nothing
                // is queued for them.
                if (control == null || control.Data == null)
                {
                    return new MHttpCardReturn(mHttpControl, "设备未登记", 0).ToString();
                }
                mHttpControl.ControlID = control.Data.ControlID;
                mHttpControl.OpenTime = control.Data.OpenTime.ToString();

                string card = APExternal.ToString(baseData["Card"], "");
                MHttpCardReturn ret = Unpack(type, mHttpControl, card, baseData);
                // If the unpacker returns null, a plain rejection is built from the context, using
                // its EventType and any employee it found.
                if (ret == null) ret = new MHttpCardReturn(mHttpControl);

                // Type "101" goes to AlarmRecord and is not queued as a card event here.
                if (type != "101")
                {
                    SaveCardEvent(mHttpControl, type);
                }
                return ret.ToString();
            }
            catch (Exception ex)
            {
                ControllerHTTPLog.SetLog("HttpCardHandle.PostCard:" + ex.Message);
                return new MHttpCardReturn(mHttpControl, "数据错误", 0).ToString();
            }
        }

        /// <summary>
        /// 按数据类型分派（类型号同 CloudHttpSystem.NET_DATA_TYPE_*）
        /// </summary>
        private static MHttpCardReturn Unpack(string type, MHttpControl m, string card, Hashtable baseData)
        {
            // Reading the property triggers the one-time creation on first use.
            BaseDataUnpack u = DataUnpack;
            switch (type)
            {
                case "1":
                case "15":
                    return u.ORCode(m, card);
                case "2":
                    return u.Pin(m, card);
                case "6":
                case "26":
                    return u.ChinaCard26(m, card, baseData);
                case "28":
                    return u.ChinaCard28(m, baseData, baseData);
                case "9":
                    return u.BASE64(m, card);
                case "10":
                case "11":
                    return u.Finger(m, card);
                case "13":
                case "23":
                    return u.Face(m, card);
                case "16":
                    return u.TransparentTransmission(m, card, baseData);
                case "31":
                    return u.SocialSecurityCard(m, card, baseData);
                case "100":
                    return u.CardRecord(m, card, baseData);
                case "101":
                    return u.AlarmRecord(m, card, baseData);
                // Any unlisted type, including "0" from a missing type field, is handled as an
                // ordinary card.
                default:
                    return u.BaseCard(m, card);
            }
        }

        /// <summary>
        /// 刷卡结果写入刷卡记录队列（入库、实时显示、联动由 CardEventRecordHandle 完成）
        /// </summary>
        private static void SaveCardEvent(MHttpControl m, string type)
        {
            // Skips requests with no positive EventType or no serial, so a context the unpacker
            // left without an event type never reaches the queue.
            if (m.EventType <= 0 || string.IsNullOrEmpty(m.Serial)) return;
            MTmpCardEvent e = new MTmpCardEvent();
            e.Serial = m.Serial;
            // The event time string keeps millisecond precision.
            e.EventTime = m.EventTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
            e.CardNo = m.HttpEmployee == null ? "" : m.HttpEmployee.CardNo;
            e.Reader = m.Reader;
            e.DoorIndex = m.DoorIndex + 1;
            e.EventType = m.EventType;
            e.HTMP = m.HTMP ?? "";
            // A non-numeric type string is stored as 0.
            e.HttpEventType = APExternal.ToInt(type, 0);
            CardEventRecordHandle.Add(e, false);
        }
    }
}
