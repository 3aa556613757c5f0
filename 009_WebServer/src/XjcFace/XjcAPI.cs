/*
 * Talks to a second kind of face device on port 8088 using form-encoded POSTs. XjcAPI methods fill
 * a dictionary that starts with the key field. HttpTool.Post turns that dictionary into a
 * name=value body and returns the reply text, or an empty string on any error. The reply is parsed
 * into MReturn, and success means status 0 together with the exact message string the code
 * compares against. On failure, msg is copied into the caller's meg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebServer.XjcFace
{
    public class HttpTool
    {
        /// <summary>
        /// Builds the body from key=value pairs joined by &amp;, URL-encoding only the values, so
        /// {key: abc, id: "7 x"} becomes key=abc&amp;id=7+x. A null dictionary sends an empty body,
        /// and any exception returns an empty string.
        /// </summary>
        public static string Post(string url, Dictionary<string, object> dic)
        {
            try
            {
                string result = "";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                StringBuilder builder = new StringBuilder();
                if (dic != null)
                {
                    int i = 0;
                    foreach (var item in dic)
                    {
                        if (i > 0)
                            builder.Append("&");
                        // Convert.ToString renders non-string values, so a bool becomes True or
                        // False and a long becomes its digits.
                        builder.AppendFormat("{0}={1}", item.Key, WebUtility.UrlEncode(Convert.ToString(item.Value)));
                        i++;
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                Stream stream = resp.GetResponseStream();
                //获取响应内容
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }
                return result;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Same flow as LkHttpTool.HttpJsonQuest but with a form-encoded content type; data is sent
        /// unchanged, so it must already be in that format.
        /// </summary>
        public static string HttpJsonQuest(string url, string data, string MethodType = "POST")
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = 0;
                request.ServicePoint.Expect100Continue = false;
                if (MethodType == "POST")
                {
                    if (data != null)
                    {

                        byte[] requestBytes = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = requestBytes.Length;
                        Stream reqStream = request.GetRequestStream();
                        reqStream.Write(requestBytes, 0, requestBytes.Length);
                        reqStream.Flush();
                        reqStream.Close();
                    }
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    string contentEncoding = response.ContentEncoding;
                    if (contentEncoding == null || contentEncoding.Length < 1)
                    {
                        contentEncoding = "UTF-8";
                    }
                    var sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(contentEncoding));
                    string resultString = sr.ReadToEnd();
                    sr.Close();
                    return resultString;
                }
                else
                {
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    Stream stream = response.GetResponseStream();  //获取响应的字符串流
                    StreamReader sr = new StreamReader(stream, Encoding.UTF8); //创建一个stream读取流
                    string html = sr.ReadToEnd();   //从头读到尾，放到字符串html
                    sr.Close();
                    stream.Close();
                    return html;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    /// <summary>
    /// Reply shape for this device; msg is compared against the success text and handed back to
    /// callers on failure.
    /// </summary>
    public class MReturn<T>
    {
        public int status { get; set; }

        public string msg { get; set; }

        public T data { get; set; }
    }

    public class XjcAPI
    {
        /// <summary>
        /// Sent as the key form field by AddEmp and DeleteEmp; GetOnlineState sends no fields at
        /// all.
        /// </summary>
        public string key = "abc";

        private string GetUrl(string IP, string Method)
        {

            string url = string.Format("http://{0}:8088/{1}", IP, Method);
            return url;
        }

        /// <summary>
        /// Posts an empty form to getTime and reports online only when status is 0 and msg matches
        /// the success text exactly; a null parse gives false.
        /// </summary>
        public bool GetOnlineState(String IP)
        {
            string res = HttpTool.Post(GetUrl(IP, "getTime"), null);
            MReturn<Hashtable> m = APExternal.JsonToModel<MReturn<Hashtable>>(res);
            if (m == null)
            {
                return false;
            }

            if (m.status == 0 && m.msg == "成功")
            {
                return true;
            }

            return false;
        }

        public bool AddEmp(string IP, string id, string idcardNum, string personCode, string name, string photo, DateTime endTs, bool isVisitor, ref string meg, ref string code)
        {
            try
            {
                Hashtable hash = new Hashtable();
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("key", key);
                dic.Add("id", id);
                dic.Add("name", name);
                dic.Add("ID_NO", personCode);
                dic.Add("IC_NO", idcardNum);
                dic.Add("photo", photo);

                // The expiry sent is never in the past: a future endTs is used as given, and any
                // other value is replaced by the current time.
                if (endTs > DateTime.Now)
                {
                    // Subtracting the tick count of the Unix epoch and dividing by 10,000,000
                    // ticks per second gives Unix seconds. For example, a UTC time one second past
                    // the epoch has 621355968010000000 ticks and yields 1.
                    long t = (endTs.ToUniversalTime().Ticks - 621355968000000000) / 10000000;
                    dic.Add("endTs", t);
                }
                else
                {
                    long t = (DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000000;
                    dic.Add("endTs", t);
                }
                
                dic.Add("visitor", isVisitor);
                string res = HttpTool.Post(GetUrl(IP, "setPerson"), dic);
                // The reply is parsed as MReturn<Object> because data is never read, and meg is
                // set from msg only when the reply is not a success.
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);

                if (m.status == 0 && m.msg == "成功")
                {
                    return true;
                }
                meg = m.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the person by the same id that AddEmp sent, using the same success test of
        /// status 0 plus the exact success text.
        /// </summary>
        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
                Dictionary<string, object> dic = new Dictionary<string, object>();
                dic.Add("key", key);
                dic.Add("id", id);
                string res = HttpTool.Post(GetUrl(IP, "removePerson"), dic);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);
                if (m.status == 0 && m.msg == "成功")
                {
                    return true;
                }
                meg = m.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        static string Encode(string text)
        {
            var newstr = System.Web.HttpUtility.UrlEncode((text));
            return newstr;
        }
    }
}
