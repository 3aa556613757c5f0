/*
 * Wraps a fourth face device reached on port 8090 and posts form fields through HttpTool.Post with
 * a string dictionary. Every request carries the password as pass. Replies parse into MReturn, and
 * only result 1 with success true counts as done; otherwise msg, and for some calls code, go back
 * to the caller. LoadLog must run before the person and face calls, because they log each reply.
 * Without it the SetLog call throws and the method returns false from its catch.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer.YfFace
{
    public class YfAPI
    {
        /// <summary>
        /// Stays null until LoadLog sets it.
        /// </summary>
        public ACSFaceLog Log;

        /// <summary>
        /// Defaults to the mfd connection string, read at construction; a non-empty DeviceKey
        /// replaces it.
        /// </summary>
        public string pass = System.Configuration.ConfigurationManager.ConnectionStrings["mfd"].ToString();

        public YfAPI(string DeviceKey = "")
        {
            if (!string.IsNullOrEmpty(DeviceKey))
            {
                pass = DeviceKey;
            }
        }

        public void LoadLog(string LogName)
        {
            Log = new ACSFaceLog(LogName);
        }

        private string GetUrl(string IP, string Method)
        {

            string url = string.Format("http://{0}:8090/{1}", IP, Method);
            return url;
        }

        /// <summary>
        /// The device counts as online when the request inside SetTime succeeds; nothing else is
        /// checked.
        /// </summary>
        public bool GetOnlineState(String IP)
        {
            bool r = SetTime(IP);

            return r;
        }

        /// <summary>
        /// Posts the password and a timestamp to getDeviceKey and succeeds only on result 1 with
        /// success true; a null parse gives false. It never touches Log, so it works before
        /// LoadLog.
        /// </summary>
        private bool SetTime(string IP)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("pass", pass);
            // Dividing ticks since the Unix epoch by 10,000 gives milliseconds, so a time one
            // second past the epoch is 10,000,000 ticks and sends 1000.
            dic.Add("timestamp ", ((DateTime.Now.ToUniversalTime().Ticks - 621355968000000000) / 10000).ToString());
            string res = HttpTool.Post(GetUrl(IP, "getDeviceKey"), dic);
            MReturn<string> m = APExternal.JsonToModel<MReturn<string>>(res);
            if (m == null)
            {
                return false;
            }

            if (m.result == 1 && m.success == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The person record is encoded with APExternal.Encode and sent as a single form field
        /// named person. meg and code are filled only on a reply that is not a success.
        /// </summary>
        public bool AddEmp(string IP, string id, string idcardNum, string name, ref string meg, ref string code, string phone, string password)
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash["id"] = id;
                hash["idcardNum"] = idcardNum;
                hash["name"] = name;
                hash["phone"] = APExternal.ToString(phone, "");
                // A password is sent, with passwordPermission 2, only when it has exactly six
                // characters: 123456 is included, while 12345 or null leaves both fields out.
                if (password != null && password.Length == 6)
                {
                    hash["password"] = password;
                    hash["passwordPermission"] = 2;
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("person", APExternal.Encode(hash));
                string res = HttpTool.Post(GetUrl(IP, "person/create"), dic);
                Log.SetLog("ID=" + id + "," + res);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);
                if (m.result == 1 && m.success == true)
                {
                    return true;
                }
                code = m.code;
                meg = m.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the same person payload as AddEmp to person/update, returning only meg on failure.
        /// </summary>
        public bool UpdateEmp(string IP, string id, string idcardNum, string name, ref string meg, string phone, string password)
        {
            try
            {
                Hashtable hash = new Hashtable();
                hash["id"] = id;
                hash["idcardNum"] = idcardNum;
                hash["name"] = name;
                hash["phone"] = APExternal.ToString(phone, "");
                if (password != null && password.Length == 6)
                {
                    hash["password"] = password;
                    hash["passwordPermission"] = 2;
                }
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("person", APExternal.Encode(hash));
                string res = HttpTool.Post(GetUrl(IP, "person/update"), dic);
                Log.SetLog("ID=" + id + "," + res);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);
                if (m.result == 1 && m.success == true)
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
        /// Deletes by the same id that AddEmp sent.
        /// </summary>
        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("id", id);
                string res = HttpTool.Post(GetUrl(IP, "person/delete"), dic);
                Log.SetLog("ID=" + id + "," + res);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);
                if (m.result == 1 && m.success == true)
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
        /// Posts only the password to device/openDoorControl and sets meg from msg on failure. It
        /// makes no Log call, so it works before LoadLog.
        /// </summary>
        public bool OpenDoor(string IP, ref string meg)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                string res = HttpTool.Post(GetUrl(IP, "device/openDoorControl"), dic);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);
                if (m.result == 1 && m.success == true)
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

        /// <summary>
        /// 添加人脸，成功返回true ，失败返回false
        /// </summary>
        /// <param name="imgBase64">使用base64格式</param>
        public bool AddFace(string IP, string id, string imgBase64, bool isEasyWay, ref string meg, ref string code)
        {
            try
            {
                // faceId is set equal to personId, so UpdateFace, which sends the same pair,
                // addresses the face this call created.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("personId", id);
                dic.Add("faceId", id);
                dic.Add("imgBase64", imgBase64);

                string res = HttpTool.Post(GetUrl(IP, "face/create"), dic);
                Log.SetLog("ID=" + id + "," + res);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);

                if (m.result == 1 && m.success == true)
                {
                    return true;
                }

                meg = m.msg;
                code = m.code;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the same request as AddFace to face/update, returning msg and code on failure.
        /// </summary>
        public bool UpdateFace(string IP, string id, string imgBase64, bool isEasyWay, ref string meg, ref string code)
        {
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("personId", id);
                dic.Add("faceId", id);
                dic.Add("imgBase64", imgBase64);

                string res = HttpTool.Post(GetUrl(IP, "face/update"), dic);
                Log.SetLog("ID=" + id + "," + res);
                MReturn<Object> m = APExternal.JsonToModel<MReturn<Object>>(res);

                if (m.result == 1 && m.success == true)
                {
                    return true;
                }

                meg = m.msg;
                code = m.code;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
