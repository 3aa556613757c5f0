/*
 * Controls a third face device with JSON POSTs on port 8091. Each YCAPI call builds a Hashtable
 * holding the password, encodes it with APExternal.Encode, posts it through HttpTool.Post and
 * parses the reply as MRet, where result 0 is success. On failure the raw reply goes to the
 * per-device ACSFaceLog and the device message goes to meg. The password starts as the mfd
 * connection string, and a non-empty DeviceKey passed to the constructor replaces it.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using WebServer;

namespace WebServer.YCFace
{
    public class HttpTool
    {
        /// <summary>
        /// Posts data as UTF-8 JSON and returns the reply text. On a WebException that carries a
        /// response, such as an HTTP error status, the error body is returned so callers can still
        /// parse result and message. With no response it returns an empty string, and other
        /// exception types are not caught here but reach the caller.
        /// </summary>
        public static string Post(string url, string data)
        {
            try
            {
                HttpWebRequest request = System.Net.WebRequest.Create(url) as HttpWebRequest;
                Stream reqStream = null;
                request.Method = "POST";
                request.ContentType = "application/json";
                request.ContentLength = 0;

                byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(data);
                request.ContentLength = requestBytes.Length;
                reqStream = request.GetRequestStream();
                reqStream.Write(requestBytes, 0, requestBytes.Length);
                reqStream.Flush();

                // The timeout is in milliseconds and bounds the GetResponse call below.
                request.Timeout = 5000;
                request.ServicePoint.Expect100Continue = false;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                string contentEncoding = response.ContentEncoding;
                // A missing or empty Content-Encoding header falls back to UTF-8 as the name of
                // the text encoding.
                if (contentEncoding == null || contentEncoding.Length < 1)
                {
                    contentEncoding = "UTF-8";
                }
                System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(),
                        System.Text.Encoding.GetEncoding(contentEncoding));
                string resultString = sr.ReadToEnd();
                sr.Close();
                if (reqStream != null)
                {
                    reqStream.Close();
                }
                return resultString;
            }
            catch (WebException e)
            {
                HttpWebResponse res = (HttpWebResponse)e.Response;
                if (res == null)
                {
                    return "";
                }
                System.IO.StreamReader sr = new System.IO.StreamReader(res.GetResponseStream());
                string resultString = sr.ReadToEnd();
                sr.Close();
                res.Close();
                return resultString;
            }
        }
    }
    /// <summary>
    /// 雨池人脸API说明文档
    /// </summary>
    /// <see cref="MRet"/>
    public class YCAPI
    {
        /// <summary>
        /// Read once when the object is created; it throws if no mfd connection string is
        /// configured.
        /// </summary>
        public string pass = System.Configuration.ConfigurationManager.ConnectionStrings["mfd"].ToString();

        public ACSFaceLog ACSFaceLog=null;

        /// <summary>
        /// serial names the log. An empty or null DeviceKey keeps the configured password.
        /// </summary>
        public YCAPI(string serial, string DeviceKey = "")
        {
            if (!string.IsNullOrEmpty(DeviceKey))
            {
                pass = DeviceKey;
            }
            ACSFaceLog = new ACSFaceLog(serial);

        }

        /// <summary>
        /// Reply shape for this device; callers read only result and message.
        /// </summary>
        private class MRet
        {
            public string message { get; set; }

            /// <summary>
            ///0 成功
            ///1 失败
            ///2连接超时
            ///4拒绝访问
            ///5重复添加
            ///6未找到
            /// </summary>
            public int result { get; set; }
        }

        private string GetUrl(string IP, string Method)
        {

            string url = string.Format("http://{0}:8091/{1}", IP, Method);
            return url;
        }

        /// <summary>
        /// Posts the password and the device's own IP to heartBeat. A null parse or a nonzero
        /// result logs the raw reply and returns false. With no try block here, any exception
        /// HttpTool.Post lets through reaches the caller.
        /// </summary>
        public bool GetOnlineState(String IP)
        {
            Hashtable hash = new Hashtable();
            hash["password"] = pass;
            hash["ip"] = IP;
            string res = HttpTool.Post(GetUrl(IP, "heartBeat"), APExternal.Encode(hash));
            MRet m = APExternal.JsonToModel<MRet>(res);
            if (m == null || m.result != 0)
            {
                ACSFaceLog.SetLog(res);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 添加人员
        /// </summary>
        /// <param name="base64">支持base64格式</param>
        public bool AddEmp(string IP, string id, string icCard, string name, string base64, ref string meg)
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash["password"] = pass;
                hash["totalnum"] = 1;
                hash["currentnum"] = 1;
                Hashtable hash2 = new Hashtable();
                hash2["usertype"] = "white";
                hash2["employee_number"] = id;
                hash2["name"] = name;
                hash2["icno"] = icCard;
                // Only an exactly empty string selects passAlgo true and sends no image. Any other
                // value, null included, sends passAlgo false with that value as register_base64.
                if (base64 == "")
                {
                    hash2["passAlgo"] = true;
                }
                else
                {
                    hash2["passAlgo"] = false;
                    hash2["register_base64"] = base64;
                }
                hash2["TimeGroupId"] = 0;
                hash["data"] = hash2;

                string s = APExternal.Encode(hash);

                // The request is logged before sending, with every occurrence of the password
                // masked: a pass of 1234 turns each 1234 in the JSON into ******. An empty pass is
                // skipped, because string.Replace throws on an empty search value.
                ACSFaceLog.SetLog(string.IsNullOrEmpty(pass) ? s : s.Replace(pass, "******"));
                string res = HttpTool.Post(GetUrl(IP, "addDeviceWhiteList"), s);
                MRet m = APExternal.JsonToModel<MRet>(res);

                if (m == null || m.result != 0)
                {
                    meg = m.message;
                    ACSFaceLog.SetLog("AddEmp-" + res);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());

                return false;
            }
        }

        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash["password"] = pass;
                Hashtable hash2 = new Hashtable();
                hash2["usertype"] = "white";
                hash2["employee_number"] = id;
                hash["data"] = hash2;
                // Deletes by employee_number, the same id that AddEmp stored.
                string res = HttpTool.Post(GetUrl(IP, "deleteDeviceWhiteList"), APExternal.Encode(hash));
                MRet m = APExternal.JsonToModel<MRet>(res);

                if (m == null || m.result != 0)
                {
                    meg = m.message;
                    ACSFaceLog.SetLog("DeleteEmp-" + res);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());
                return false;
            }
        }

        public bool SetRecordCallBackFace(string IP, ref string meg)
        {
            try
            {
                // The callback host and port come from ip.txt and port.txt in the base directory
                // when those files exist, otherwise from the defaults. The device is pointed at
                // the UploadYC endpoint with platformEnable 1.
                string ip = "192.168.0.1";
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "ip.txt";
                string portpath = AppDomain.CurrentDomain.BaseDirectory + "port.txt";
                if (System.IO.File.Exists(filepath))
                {
                    ip = System.IO.File.ReadAllText(filepath);
                }

                string port = "9527";
                if (System.IO.File.Exists(portpath))
                {
                    port = System.IO.File.ReadAllText(portpath);
                }

                Hashtable hash = new Hashtable();
                hash["password"] = pass;
                hash["platformIp"] = "http://" + ip + ":" + port + "/api/AcsFaceDataApi/UploadYC";
                hash["platformEnable"] = 1;
                // These settings sit at the top level of the body rather than under data as in the
                // other calls, and they go to setIdentifyCallBck as named.
                string res = HttpTool.Post(GetUrl(IP, "setIdentifyCallBck"), APExternal.Encode(hash));
                MRet m = APExternal.JsonToModel<MRet>(res);

                if (m == null || m.result != 0)
                {
                    meg = m.message;
                    ACSFaceLog.SetLog("SetRecordCallBackFace-" + res);
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SetDeviceTime(string IP, ref string meg)
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash["password"] = pass;
                Hashtable hash2 = new Hashtable();
                // Sends local server time on a 24-hour clock, so 2:05:09 PM goes out with 14:05:09
                // as the time part.
                hash2["time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                hash["data"] = hash2;
                string res = HttpTool.Post(GetUrl(IP, "setDeviceTime"), APExternal.Encode(hash));
                MRet m = APExternal.JsonToModel<MRet>(res);

                if (m == null || m.result != 0)
                {
                    meg = m.message;
                    ACSFaceLog.SetLog("SetDeviceTime-" + res);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ACSFaceLog.SetLog(ex.ToString());
                return false;
            }
        }
    }
}
