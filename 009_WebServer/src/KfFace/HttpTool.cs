/*
 * Sends blocking HTTP requests through HttpWebRequest and returns the response body as a string.
 * Both methods catch every exception and return an empty string, so callers cannot tell a failed
 * request from an empty reply. Post sends form-encoded pairs. HttpJsonQuest sends a JSON body for
 * POST and only reads the reply for any other method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace WebServer.KfFace
{
    public partial class HttpTool
    {
        /// <summary>
        /// Joins the pairs as key=value with '&amp;' between them, in the dictionary's enumeration
        /// order. For example, {a:1, b:2} gives "a=1&amp;b=2". Keys and values are written exactly
        /// as given, so callers must encode them first. A null dictionary sends an empty body with
        /// ContentLength 0.
        /// </summary>
        public static string Post(string url, Dictionary<string, string> dic)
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
                        builder.AppendFormat("{0}={1}", item.Key, item.Value);
                        i++;
                    }
                }
                byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
                // ContentLength has to be set before GetRequestStream is called; HttpWebRequest
                // does not accept it once the body stream is open.
                req.ContentLength = data.Length;
                using (Stream reqStream = req.GetRequestStream())
                {
                    reqStream.Write(data, 0, data.Length);
                    reqStream.Close();
                }
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                Stream stream = resp.GetResponseStream();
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

        // POST调用方式
        public static string HttpJsonQuest(string url, string data, string MethodType = "POST")
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/json";
                // Starting at 0 means a POST with null data, and any non-POST request, goes out
                // with no body.
                request.ContentLength = 0;
                // Turning off Expect100Continue sends the body at once instead of waiting for a
                // 100 Continue reply from the server.
                request.ServicePoint.Expect100Continue = false;

                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] bs = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = bs.Length;
                        Stream reqStream = request.GetRequestStream();
                        reqStream.Write(bs, 0, bs.Length);
                        reqStream.Flush();
                        reqStream.Close();
                    }
                    HttpWebResponse responsePost = request.GetResponse() as HttpWebResponse;
                    // The Content-Encoding header value is passed to Encoding.GetEncoding, and
                    // UTF-8 is used when the header is empty. A name that is not a known text
                    // encoding throws, and the catch then returns "".
                    string encoding = responsePost.ContentEncoding;
                    if (encoding == null || encoding.Length < 1)
                    {
                        encoding = "UTF-8"; //默认编码
                    }
                    StreamReader readerPost = new StreamReader(responsePost.GetResponseStream(), Encoding.GetEncoding(encoding));
                    string retStringPost = readerPost.ReadToEnd();
                    readerPost.Close();
                    return retStringPost;
                }
                else
                {
                    // The non-POST branch sends no body and always decodes the reply as UTF-8,
                    // whatever the response headers say.
                    HttpWebResponse responseGet = request.GetResponse() as HttpWebResponse;
                    Stream streamGet = responseGet.GetResponseStream();
                    StreamReader reader = new StreamReader(streamGet, Encoding.UTF8);
                    string content = reader.ReadToEnd();
                    reader.Close();
                    streamGet.Close();
                    return content;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
