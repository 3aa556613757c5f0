/*
 * Normalises a face-device callback that arrives either as JSON or as form-style key=value pairs
 * into the common Hashtable of ip, time, id and temperature. Strangers get the id "-1", and
 * temperatures are rounded to one decimal. personId, ip and time must be present, since their
 * values are read without null checks and nothing here catches the result.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Linq;

namespace WebServer.FaceCallBack
{
    public class MfdDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            Hashtable hashtable = new Hashtable();
            Hashtable combox = new Hashtable();
            if (json.Contains("{"))
            {
                hashtable = APExternal.Decode(json) as Hashtable;

                if (hashtable == null)
                {
                    AcsBS.FaceCallBackLog.SetLog("mfd解析上传数据的格式失败");
                    return null;
                }
            }
            else
            {
                // Form parsing: "a=1&b=" gives a→"1" and b→"", a bare key gives "", and a pair
                // whose value holds another '=' is dropped; values are not URL-decoded.
                string[] pairs = (string[])json.Split('&');
                foreach (var item in pairs)
                {
                    string[] value = (string[])item.Split('=');
                    if (value.Length == 1)
                    {
                        hashtable[value[0].ToString()] = "";
                    }
                    else if (value.Length == 2)
                        hashtable[value[0].ToString()] = value[1].ToString();
                }
            }
            string personId = hashtable["personId"].ToString();
            if (personId == "STRANGERBABY")
            {
                personId = "-1";
            }
            combox["ip"] = hashtable["ip"].ToString();
            combox["time"] = GetDateTime(hashtable["time"].ToString()).ToString(AcsSystem.AcsTime.TimeLongFormat);
            combox["id"] = personId;
            string strtemp = APExternal.ToString(hashtable["temperature"], "");
            if (strtemp != "")
            {
                // Rounds half away from zero, so "36.55" becomes "36.6"; non-numeric text throws.
                strtemp = Math.Round(decimal.Parse(strtemp), 1, MidpointRounding.AwayFromZero).ToString();
            }
            combox["temperature"] = strtemp;
            return combox;
        }
        /// <summary>
        /// Unix milliseconds to local time; a value that does not parse yields now.
        /// </summary>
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
}
