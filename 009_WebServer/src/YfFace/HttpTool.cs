/*
 * Posts form data with HttpWebRequest and returns the response body read as UTF-8. Keys are sent
 * as given, values are URL-encoded, and pairs are joined with &. For example, a with "x y" and b
 * with "1" become a=x+y&b=1, in dictionary order. A null dictionary sends an empty body. Any
 * failure returns "", including a non-success status, which makes GetResponse throw, so an error
 * looks like an empty reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace WebServer.YfFace
{
    public class HttpTool
    {
        public static string Post(string url, Dictionary<string, string> dic)
        {
            try
            {
                string result = "";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                #region 添加Post 参数
                StringBuilder builder = new StringBuilder();
                if (dic != null)
                {
                    int i = 0;
                    foreach (var item in dic)
                    {
                        if (i > 0)
                            builder.Append("&");
                        builder.AppendFormat("{0}={1}", item.Key, WebUtility.UrlEncode(item.Value));
                        i++;
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                // ContentLength is the UTF-8 byte count and must be set before the request stream
                // is opened.
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
                #endregion
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                Stream stream = resp.GetResponseStream();
                //获取响应内容
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    result = reader.ReadToEnd();
                }

                return result;
            }
            catch
            {
                return "";
            }
        }
    }
}
