/*
 * Maps a face-device JSON callback into the common Hashtable by deserialising it into
 * MFaceCallback and copying the device IP, event time, person id, card number and device serial.
 * Empty input gives null, and JSON that fails to deserialise is logged and also gives null. Text
 * without "{" gives an empty table.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Linq;

namespace WebServer.FaceCallBack
{
    public class KSDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            Hashtable combox = new Hashtable();
            if (json.Contains("{"))
            {
                MFaceCallback mKS = APExternal.JsonToModel<MFaceCallback>(json);

                if (mKS == null)
                {
                    AcsBS.FaceCallBackLog.SetLog("KS解析上传数据的格式失败");
                    return null;
                }

                combox["ip"] = mKS.device_ip;
                // timestamp is in milliseconds; GetDateTime adds it to the local-time epoch and
                // falls back to now if parsing fails.
                combox["time"] = GetDateTime(mKS.timestamp.ToString()).ToString(AcsSystem.AcsTime.TimeLongFormat);
                combox["id"] = mKS.person_id;
                // Card and serial default to empty strings so those two entries are never null; ip
                // and id are copied as they are.
                combox["card"] = mKS.card_number ?? string.Empty;
                combox["Serial"] = mKS.device_sn ?? string.Empty;
                return combox;
            }
            else return combox;
        }
        private DateTime GetDateTime(string timeStamp)
        {
            try
            {
                DateTime dateTimeStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
                long lTime = long.Parse(timeStamp);
                return dateTimeStart.AddMilliseconds(lTime);
            }
            catch (Exception)
            {
                return System.DateTime.Now;
            }
        }
    }
    /// <summary>
    /// Property names match the callback's snake_case keys; KSDataHandle reads only five of them.
    /// </summary>
    public class MFaceCallback
    {
        #region
        public string device_ip { get; set; }
        public string device_sn { get; set; }
        public int pass_type { get; set; }
        public string person_code { get; set; }
        /// <summary>
        /// id
        /// </summary>
        public string person_id { get; set; }
        public string person_name { get; set; }
        public string card_number { get; set; }
        public string photo { get; set; }
        public int recognition_score { get; set; }
        public int recognition_type { get; set; }
        /// <summary>
        /// 刷脸时间 (单位毫秒)
        /// </summary>
        public long timestamp { get; set; }
        public int verification_mode { get; set; }

        public double temperature { get; set; }

        public int temperature_type { get; set; }
        public int mask_type { get; set; }
        #endregion
    }
}
