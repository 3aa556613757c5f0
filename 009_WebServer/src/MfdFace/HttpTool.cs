/*
 * Sends a form POST to a device URL and returns the response body as text, or an empty string on
 * any failure. Callers therefore cannot tell a failed request from an empty reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WebServer.MfdFace
{
    /// <summary>
    /// MFD 人脸机的 HTTP 接口: 表单 POST(值原样拼接, 需编码的值由调用方编码, 如 imgBase64), 失败返回空串
    /// </summary>
    public class HttpTool
    {
        public static string Post(string url, Dictionary<string, string> dic)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                if (dic != null)
                {
                    foreach (var item in dic)
                    {
                        if (builder.Length > 0) builder.Append("&");
                        builder.Append(item.Key).Append("=").Append(item.Value);
                    }
                }
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // The 5000 ms timeout covers GetRequestStream and GetResponse. Error status codes
                // make GetResponse throw, and the catch turns that into an empty string as well.
                req.Timeout = 5000;
                // The body is sent as UTF-8, and ContentLength comes from the byte count, not the
                // character count; for example, one Chinese character is three bytes.
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream()) reqStream.Write(data, 0, data.Length);
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
