/*
 * Drives a face-recognition access device over HTTP on port 9090. Each LkAPI method builds a
 * Hashtable that holds the key under "pass" and, for some calls, a "data" table, serialises it to
 * JSON and posts it through LkHttpTool.HttpJsonQuest. The reply is read as a ResultInfo, where
 * result 0 means success and message carries the device's error text. LkHttpTool catches every
 * exception and returns an empty string, so callers see a failed request as an empty reply. Only
 * AddEmp passes its data table through the virtual Encryption hook: LkAPI returns the table
 * unchanged, while LkAPI2 replaces it with the string that SM4Utils produces. GetOnlineState also
 * resets the device clock when it has drifted a minute or more.
 */
using AcsSystem;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;


namespace WebServer.LkFace
{
    public class LkHttpTool
    {
        /// <summary>
        /// Sends data as a UTF-8 body when MethodType is "POST" and returns the response text. For
        /// any other method, data is ignored and the reply is read as UTF-8. Any exception,
        /// including the WebException that GetResponse throws on an HTTP error status, yields an
        /// empty string, so callers cannot tell a failure from an empty reply.
        /// </summary>
        public static string HttpJsonQuest(string url, string data, string MethodType = "POST")
        {
            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/json";
                // Setting the length to zero first means a POST with null data still goes out with
                // an empty body.
                request.ContentLength = 0;
                // Sends the body without first waiting for an HTTP 100 Continue reply from the
                // device.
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
                    // The Content-Encoding header value is used as the text encoding name, and a
                    // missing or empty value falls back to UTF-8.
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
            catch(System.Exception)
            {
                return "";
            }
            
        }
    }

    /// <summary>
    /// 临考人脸API2
    /// </summary>
    public class LkAPI2 : LkAPI
    {
        /// <summary>
        /// Key passed to SM4Utils each time Encryption encrypts a payload.
        /// </summary>
        byte[] key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        SM4Utils sm4 = new SM4Utils();

        /// <summary>
        /// Encodes the table with APExternal.Encode and passes the result and key to
        /// sm4.Encrypt_ECB_Str. AddEmp then sends the returned string as the "data" field instead
        /// of a nested JSON object.
        /// </summary>
        public override object Encryption(Hashtable data)
        {
            string retstr = sm4.Encrypt_ECB_Str(APExternal.Encode(data), key);

            return retstr;
        }
    }

    /// <summary>
    /// 临考人脸API标准接口
    /// </summary>
    public class LkAPI
    {
        /// <summary>
        /// Password sent as "pass" in every request body; it is public so callers can set it per
        /// device.
        /// </summary>
        public string key = "888888";

        private string GetUrl(string IP, string Method)
        {

            string url = string.Format("http://{0}:9090/{1}", IP, Method);
            return url;
        }

        /// <summary>
        /// Returns true only when the getDeviceTime reply parses and its result is 0. Any other
        /// reply gives false, and so does an exception while parsing, which is written to the
        /// per-IP log. When the device and server clocks differ by a minute or more, it also pushes
        /// the server clock to the device.
        /// </summary>
        public bool GetOnlineState(String IP)
        {
            ACSFaceLog log = new ACSFaceLog(IP);

            Hashtable hash = new Hashtable();
            hash["pass"] = key;
            var res = LkHttpTool.HttpJsonQuest(GetUrl(IP, "getDeviceTime"), APJson.ModelToJson(hash), "POST");
            try
            {
                // Newlines, tabs and carriage returns are stripped before parsing; an empty reply
                // from HttpJsonQuest passes through unchanged.
                string jsonstrOld = res.Replace("\n", "").Replace("\t", "").Replace("\r", "");

                var obj = APExternal.JsonToModel<Hashtable>(jsonstrOld);
                if (obj == null)
                {
                    return false;
                }
                if (APExternal.ToInt(obj["result"], 0) == 0)
                {                    
                    // The data field is parsed as JSON a second time, so it must hold a JSON
                    // object. A missing time falls back to DateTime.Now, which gives zero drift
                    // and skips the resync.
                    var retobj = APExternal.JsonToModel<Hashtable>(obj["data"].ToString());
                    var time = APExternal.ToDate(retobj["time"],DateTime.Now);

                    // Math.Abs treats a device that is ahead the same as one that is behind. With
                    // the device at 10:00:00 and the server at 10:01:30, the gap is 1.5 minutes,
                    // so the clock is reset; a 59-second gap either way is left alone.
                    if (Math.Abs((DateTime.Now - time).TotalMinutes) >= 1)
                    {
                        SetDeviceTime(IP);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.SetLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 设置设备时间调整为平台
        /// </summary>
        private void SetDeviceTime(string IP)
        {
            // The reply is discarded, so GetOnlineState never learns whether the set worked.
            // Unlike the public overload, this one serialises with APJson.ModelToJson.
            Hashtable hash = new Hashtable();
            hash["pass"] = key;
            Hashtable hash2 = new Hashtable();
            hash2["time"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            hash["data"] = hash2;

            LkHttpTool.HttpJsonQuest(GetUrl(IP, "setDeviceTime"), APJson.ModelToJson(hash), "POST");
        }

        /// <summary>
        /// 新增人员
        /// </summary>
        /// <param name="idcardNum">身份证号</param>
        /// <param name="personCode">个人编号</param>
        /// <param name="photo">照片</param>
        /// <param name="endtime">权限时间</param>
        /// <returns>true OR false </returns>
        public bool AddEmp(string IP, string idcardNum, string personCode, string name, string photo, string sex, DateTime endtime, ref string meg)
        {
            try
            {
                // Builds a one-record batch, with totalnum and currentnum both 1. personCode goes
                // into idno, which DeleteEmp later uses to find the record, and idcardNum goes
                // into icno.
                Hashtable hash = new Hashtable();
                Hashtable hash2 = new Hashtable();
                hash["totalnum"] = 1;
                hash["pass"] = key;
                hash["currentnum"] = 1;
                hash2["usertype"] = "white";
                hash2["name"] = name;
                hash2["sex"] = sex;
                hash2["idno"] = personCode;
                hash2["picData1"] = photo;
                hash2["icno"] = idcardNum;
                // Validity starts an hour before now, so a call at 14:20 sends 13:20 as the start
                // and endtime as the end.
                hash2["peoplestartdate"] = DateTime.Now.AddHours(-1).ToString(AcsTime.TimeLongFormat);
                hash2["peopleenddate"] = endtime.ToString(AcsTime.TimeLongFormat);
                // Passes through the virtual hook, which gives a nested table for LkAPI and an
                // encrypted string for LkAPI2.
                hash["data"] = Encryption(hash2);

                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "addDeviceWhiteList"), APJson.ModelToJson(hash), "POST");

                // A null parse means there was no usable reply. A nonzero result copies the
                // device's message into meg; otherwise meg keeps the value the caller passed in.
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The default hook returns the table unchanged, so ModelToJson nests it as a JSON object.
        /// Subclasses may return any value the serialiser accepts.
        /// </summary>
        public virtual Object Encryption(Hashtable data)
        {
            return data;
        }

        /// <summary>
        /// Removes LF and CR characters only; tabs and other whitespace stay.
        /// </summary>
        private string cleanString(string newStr)
        {
            string clean = newStr.Replace("\n", "");
            return clean.Replace("\r", "");
        }


        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="personid">个人ID</param>
        public bool DeleteEmp(string IP, string personid, ref string meg)
        {
            try
            {
                // Removes the white-list entry whose idno equals personid, the same field AddEmp
                // filled from personCode. This data table skips Encryption, so it is sent as plain
                // JSON even from LkAPI2.
                Hashtable hash = new Hashtable();
                Hashtable hash2 = new Hashtable();
                hash2["idno"] = personid;
                hash2["usertype"] = "white";
                hash["pass"] = key;

                hash["data"] = hash2;
                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "deleteDeviceWhiteList"), APJson.ModelToJson(hash), "POST");
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除全部人员
        /// </summary>
        public bool DeleteAllEmp(string IP,ref string meg)
        {
            try
            {
                // Only the password is posted, to deleteDeviceAllWhiteList; the reply is handled
                // the same way as in AddEmp.
                Hashtable hash = new Hashtable();
                hash["pass"] = key;
                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "deleteDeviceAllWhiteList"), APJson.ModelToJson(hash), "POST");
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 开门
        /// </summary>
        public bool OpenDoor(string IP, string personid, ref string meg)
        {
            try
            {
                // Posts only the password to setDeviceRemoteOpen, and meg receives the device
                // message when result is nonzero.
                Hashtable hash = new Hashtable();
                hash["pass"] = key;
                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "setDeviceRemoteOpen"), APJson.ModelToJson(hash), "POST");
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设置人脸识别推送
        /// </summary>
        public bool SetRecordCallBackFace(string IP, ref string meg)
        {
            try
            {
                // The callback host comes from ip.txt in the application base directory when that
                // file exists, otherwise from the default literal. The file's whole content is
                // used as the host.
                string ip = "192.168.0.1";
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "ip.txt";
                if (System.IO.File.Exists(filepath))
                {
                    ip = System.IO.File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "ip.txt");
                }

                Hashtable hash = new Hashtable();
                Hashtable hash2 = new Hashtable();
                hash["pass"] = key;
                // The device is given a URL on port 9527 of that host, at the GetDataLK endpoint,
                // and platformEnable is sent as 0.
                hash2["platformIp"] = "http://" + ip + ":9527/api/AcsFaceDataApi/GetDataLK";
                hash2["platformEnable"] = 0;
                hash["data"] = hash2;
                // Serialised with APExternal.Encode rather than APJson.ModelToJson, the same as
                // the public SetDeviceTime.
                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "setDeviceParameter"), APExternal.Encode(hash), "POST");
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设置时间-完成
        /// </summary>
        public bool SetDeviceTime(string IP, ref string meg)
        {
            try
            {
                Hashtable hash = new Hashtable();
                Hashtable data = new Hashtable();
                hash["pass"] = key;
                // Sends local server time in AcsTime.TimeLongFormat. Unlike the private overload,
                // this one parses the reply and returns the device message in meg on failure.
                data["time"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
                hash["data"] = data;
                string s = LkHttpTool.HttpJsonQuest(GetUrl(IP, "setDeviceTime"), APExternal.Encode(hash), "POST");
                ResultInfo<Hashtable> resnull = APExternal.JsonToModel<ResultInfo<Hashtable>>(s);
                if (resnull == null)
                {
                    return false;
                }
                if (resnull.result == 0)
                {
                    return true;
                }

                meg = resnull.message;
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

    /// <summary>
    /// Reply shape shared by the device calls. result 0 is success, message holds the device's text
    /// on failure, and data is not read by the callers here.
    /// </summary>
    public class ResultInfo<T>
    {
        public int result;
        public string message;
        public T data;
    }
}
