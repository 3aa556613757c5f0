using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// HTTP 请求(设备接口、第三方接口): JSON 与表单两种提交方式, 失败返回空串
    /// </summary>
    public class HttpHandle
    {
        private readonly object owner;

        /// <summary>超时(毫秒)</summary>
        public int Timeout = 5000;

        public HttpHandle() : this(null)
        {
        }

        /// <param name="owner">调用者(可为 null)</param>
        public HttpHandle(object owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// JSON 请求(POST 带 body; 其他方法不带), 返回应答文本
        /// </summary>
        public string HttpJsonQuest(string url, string data, string MethodType = "POST")
        {
            // Only the exact string "POST" sends the body. Other methods, including "post", send
            // none.
            return Send(url, MethodType, "application/json", MethodType == "POST" ? data : null);
        }

        /// <summary>
        /// 表单 POST(application/x-www-form-urlencoded, UTF-8 url 编码), 返回应答文本
        /// </summary>
        public string PostFormData(string url, Dictionary<string, string> data)
        {
            StringBuilder sb = new StringBuilder();
            if (data != null)
            {
                foreach (KeyValuePair<string, string> kv in data)
                {
                    if (sb.Length > 0) sb.Append('&');
                    // EscapeDataString encodes a space as %20, so {a: "x y"} gives "a=x%20y". Null
                    // values are sent as empty strings. A null or empty dictionary posts an empty
                    // body.
                    sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? ""));
                }
            }
            return Send(url, "POST", "application/x-www-form-urlencoded", sb.ToString());
        }

        private string Send(string url, string method, string contentType, string body)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.ContentType = contentType;
                request.Timeout = Timeout;
                // Turned off so the body is sent without first waiting for a 100-Continue reply.
                request.ServicePoint.Expect100Continue = false;
                if (body != null)
                {
                    byte[] bs = Encoding.UTF8.GetBytes(body);
                    // ContentLength counts UTF-8 bytes, not characters.
                    request.ContentLength = bs.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(bs, 0, bs.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The response is read as UTF-8 whatever charset the server declares.
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Any failure returns "", including non-2xx statuses (GetResponse throws
                // WebException). This cannot be told apart from an empty body.
                return "";
            }
        }
    }
}
