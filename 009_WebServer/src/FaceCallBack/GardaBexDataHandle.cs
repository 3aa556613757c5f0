/*
 * Converts a JSON callback into the shared Hashtable: ip, time from the millisecond timestamp in
 * Time, id, and temperature taken from description. Returns null when the text lacks "id" or when
 * any field is missing or cannot be parsed, which makes FaceCallBackHandle skip the record.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Linq;
using System.Security;

namespace WebServer.FaceCallBack
{
    public class GardaBexDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            try
            {
                if (json.Contains("id") == false)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }

                Hashtable h = APExternal.JsonToModel<Hashtable>(json);

                Hashtable hTempV = new Hashtable();

                hTempV["ip"] = h["ip"].ToString();
                hTempV["time"] = GetDateTime(h["Time"].ToString()).ToString(AcsTime.TimeLongFormat);
                hTempV["id"] = h["id"].ToString();
                hTempV["temperature"] = APExternal.ToString(h["description"], "");

                return hTempV;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private DateTime GetDateTime(string timeStamp)
        {
            try
            {
                // The UTC epoch 1970-01-01 is converted to local time; "60000" gives one minute
                // past it, and an unparsable value gives the current time.
                DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                return dtStart.AddMilliseconds(long.Parse(timeStamp));

            }
            catch (Exception ex)
            {
                return DateTime.Now;
            }

        }
    }
}
