/*
 * Null-tolerant conversions with fallback defaults, plus builders that turn DateTime values into
 * the SDK's card validity structures.
 */
using System;
using CHCNet;

namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// 数据转换
    /// </summary>
    public class DataHandble
    {
        /// <summary>
        /// 对象转换为字符串
        /// </summary>
        public static string ToString(object o, string strDefault)
        {
            // Only null falls back. Any other object uses its ToString, so an empty string stays
            // empty.
            return o == null ? strDefault : o.ToString();
        }

        /// <summary>
        /// 字符串转换为byte
        /// </summary>
        public static byte ToByte(string s, byte byDefault)
        {
            byte b;
            // Non-numeric text and values outside 0–255 fail TryParse, so "300" and "abc" both
            // give byDefault.
            return byte.TryParse(s, out b) ? b : byDefault;
        }

        /// <summary>
        /// 对象转换为时间
        /// </summary>
        public static DateTime ToDateTime(object o, DateTime dtDefault)
        {
            // A boxed DateTime is returned as is. Anything else is parsed from its ToString with
            // the current culture, and null or unparsable input gives dtDefault.
            if (o is DateTime)
            {
                return (DateTime)o;
            }
            DateTime dt;
            return o != null && DateTime.TryParse(o.ToString(), out dt) ? dt : dtDefault;
        }

        /// <summary>
        /// 卡有效期
        /// </summary>
        public static CHCNetSDK.NET_DVR_VALID_PERIOD_CFG GetStruValid(DateTime beginTime, DateTime endTime)
        {
            CHCNetSDK.NET_DVR_VALID_PERIOD_CFG struValid = new CHCNetSDK.NET_DVR_VALID_PERIOD_CFG();
            // byEnable = 1 switches the validity period on; both ends are converted by GetTimeEx.
            struValid.byEnable = 1;
            struValid.struBeginTime = GetTimeEx(beginTime);
            struValid.struEndTime = GetTimeEx(endTime);
            return struValid;
        }

        private static CHCNetSDK.NET_DVR_TIME_EX GetTimeEx(DateTime dt)
        {
            CHCNetSDK.NET_DVR_TIME_EX time = new CHCNetSDK.NET_DVR_TIME_EX();
            // Each field is cast from DateTime ranges that all fit the target types, and
            // milliseconds are dropped.
            time.wYear = (ushort)dt.Year;
            time.byMonth = (byte)dt.Month;
            time.byDay = (byte)dt.Day;
            time.byHour = (byte)dt.Hour;
            time.byMinute = (byte)dt.Minute;
            time.bySecond = (byte)dt.Second;
            return time;
        }
    }
}
