/*
 * Static helpers for the web server: they wrap payloads in JSON envelopes, AES-encrypting the
 * reply when SecretKey is set, and convert loosely typed values to strings and ints, turning
 * errors into defaults. ToIDString builds on ToInt, and the photo helper turns a file's bytes into
 * Base64.
 */
using AcsSystem;
using AP_FaceDemo.Model;
using System;
using System.IO;
using System.Web;

namespace AP_FaceDemo
{
    public class DataHandle
    {
        /// <summary>
        /// Shared by every call; while it stays empty, replies go out as plain JSON, otherwise
        /// GetRetJsonData encrypts them with this key.
        /// </summary>
        public static string SecretKey = "";

        /// <summary>
        /// 获取向客户端发送的JSON数据
        /// <typeparam name="T">发送的BODY数据</typeparam>
        /// </summary> 
        public static MSendData<T> GetSendJsonData<T>(T t, string method)
        {
            var mSendData = new MSendData<T>();
            mSendData.method = method;
            mSendData.data = t;
            var sendData = APJson.ModelToJson(mSendData);
            if (SecretKey != "")
            {
                sendData = AES128.Encrypt(sendData, SecretKey);
            }
            return mSendData;
        }

        /// <summary>
        /// 向客户端返回JSON数据
        /// <typeparam name="T">返回的BODY数据</typeparam>
        /// </summary> 
        public static string GetRetJsonData<T>(T t)
        {
            // Code "1" and an empty message are fixed here, so this envelope only ever reports
            // success.
            var retData = new MRet<T>();
            retData.code = "1";
            retData.message = "";
            retData.data = t;

            var reqStr = APJson.ModelToJson(retData);
            if(SecretKey != "")
            {
                reqStr = AES128.Encrypt(reqStr, SecretKey);
            }
            return reqStr;
        }

        /// <summary>
        /// 对象转ID字符串（整形去掉小数部份，空为“”）
        /// </summary> 
        public static string ToIDString(object o, string strDefault = "")
        {
            try
            {
                // ToInt already maps null, blank and unparsable input to 0, so inputs such as
                // "3.5" or "0" both end up returning strDefault.
                int num = ToInt(o);
                if (num == 0)
                {
                    return strDefault;
                }
                return num.ToString();
            }
            catch
            {
                return strDefault;
            }
        }

        /// <summary>
        /// 对象转String字符串
        /// </summary> 
        public static string ToString(object o, string strDefault = "")
        {
            try
            {
                if (o != null)
                {
                    return o.ToString();
                }
                return strDefault;
            }
            catch
            {
                return strDefault;
            }
        }
        public static string Time(string time)
        {
            //时间格式验证正则表达式
            System.Text.RegularExpressions.Regex regex =
                new System.Text.RegularExpressions.Regex("([0-9]{1,2}:[0-9]{1,2})?(:[0-5]{0,1}[0-9]{1})");
            //判断格式是否符合要求 isSuccess==true;符合；isSuccess==false;不符合
            bool isSuccess = regex.IsMatch(time);
            // The regex matches any string holding a colon followed by a digit, so the dash check
            // and a full DateTime parse narrow it further; "10:30" passes the regex but has no
            // dash, so null is returned.
            if (isSuccess && time.Contains("-") && DateTime.TryParse(time, out _))
            {
                return time;
            }
            else
            {
                return null;
            }

        }
        /// <summary>
        /// 对象转int型数据，空为0
        /// </summary> 
        public static int ToInt(object o)
        {
            try
            {
                if (o == null || o.ToString().Trim() == "")
                {
                    return 0;
                }
                // int.Parse rejects decimals and out-of-range values, and the catch turns those
                // into 0.
                return int.Parse(o.ToString());
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>  
        /// URLEncode编码  
        /// </summary>  
        public static string UrlEncode(string text)
        {
            string url = HttpUtility.UrlEncode(text);
            return url;
        }

        public static string GetEmployeePhotoBase64(string url)
        {
            try
            {
                // The argument is used as a file path; a missing or unreadable file yields an
                // empty string rather than an exception.
                var b = File.ReadAllBytes(url);
                return Convert.ToBase64String(b);
            }
            catch
            {
                return "";
            }
        }
    }
}
