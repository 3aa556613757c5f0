/*
 * Performs a POST with JSON content type and HTTP Digest credentials, then reads the whole
 * response as UTF-8, logs it and returns it. An error status still yields its body because the
 * WebException's response is used. An empty string comes back only when there is no response at
 * all or reading it fails.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace WebServer.Face.DHFace
{
    public class DHHTTP
    {
        private static ACSFaceLog faceLog = new ACSFaceLog("DH_HTTP_FaceLog");
        /// <summary>
        /// Http Post 请求
        /// </summary>
        /// <param name="Url">请求URL</param>
        /// <param name="paramData">传入数据</param>
        /// <param name="user">用户名</param>
        /// <param name="pwd">密码</param>
        /// <returns></returns>
        public static string PostRequest(string Url, string paramData, string user, string pwd)
        {
            Encoding code = Encoding.UTF8; // 编码格式
            if (string.IsNullOrEmpty(Url))
            {
                throw new ArgumentNullException("Url");
            }
            string username = user; //账户名
            string password = pwd;//密码
            string authinfo = username + ":" + password;
            CredentialCache mycache = new CredentialCache();
            // The credential is registered only for the Digest scheme, so it is offered only when
            // the server challenges with Digest.
            mycache.Add(new Uri(Url), "Digest", new NetworkCredential(username, password));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(Url));
            request.Credentials = mycache;
            request.Method = "POST";
            request.ContentType = "application/json";
            // Callers in DHFaceApi pass an empty string for bodiless requests, giving
            // Content-Length 0; a null paramData would throw here.
            byte[] byteData = code.GetBytes(paramData);
            request.ContentLength = byteData.Length;
            Stream s = request.GetRequestStream();
            s.Write(byteData, 0, byteData.Length);
            s.Close();
            HttpWebResponse httpWebResponse;
            try
            {
                httpWebResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // ex.Response is null for failures with no HTTP reply, such as a refused
                // connection, and that leads to the empty-string return below.
                httpWebResponse = (HttpWebResponse)ex.Response;
                faceLog.SetLog(ex.ToString());
            }
            if (httpWebResponse == null)
            {
                return "";
            }
            int nstatus = 0;
            nstatus = (int)httpWebResponse.StatusCode;

            Stream stream = httpWebResponse.GetResponseStream();
            byte[] data;
            try
            {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                data = ms.ToArray();
                stream.Close();
                httpWebResponse.Close();
                string str = System.Text.Encoding.UTF8.GetString(data, 0, data.Length).ToString();
                faceLog.SetLog(str);
                return str;
            }
            catch (Exception ex)
            {
                faceLog.SetLog(ex.ToString());
                stream.Close();
                httpWebResponse.Close();                
                return "";
            }

        }

    }
}
