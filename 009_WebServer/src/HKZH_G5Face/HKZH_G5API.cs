/*
 * Drives a face device over HTTP JSON. Call takes the cached jtoken for the IP, logging in if
 * there is none, then posts the body with the token in the query string and reads the reply code.
 * A 401 reply drops the cached token, so the next call logs in again. AddEmp and DeleteEmp send
 * lists holding one person, OpenDoor sends the door number, and GetOnlineState always logs in
 * anew.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using Newtonsoft.Json;
using WebServer.Face.HKZH_G5Face;

namespace WebServer.HKZH_G5Face
{
    /// <summary>
    /// HKZH G5 人脸机 HTTP JSON 接口: 登录取 jtoken(请求头 jtoken), 人员批量下发/删除(list: i 编号, n 姓名, c 卡号, f 照片 base64), 开门。
    /// 端口取 appSettings "HKZHG5Port"(默认 80), 密码 "HKZHG5Password"(默认 admin123); 应答 code 0 为成功
    /// </summary>
    public class HKZH_G5API
    {
        /// <summary>
        /// Read from config once and shared by every instance.
        /// </summary>
        public static string Port = ConfigurationManager.AppSettings["HKZHG5Port"] ?? "80";
        private string pass = ConfigurationManager.AppSettings["HKZHG5Password"] ?? "admin123";
        /// <summary>
        /// The token cache is static and shared by all instances and threads. It is keyed by IP
        /// alone, so the port is not part of the key.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly HttpHandle http = new HttpHandle(null);

        private string GetUrl(string ip, string method, string port = null)
        {
            return string.Format("http://{0}:{1}/{2}", ip, string.IsNullOrEmpty(port) || port == "0" ? Port : port, method);
        }

        private string Login(string ip)
        {
            return Login(ip, null);
        }

        private string Login(string ip, string port)
        {
            // The user name is always "admin"; only the password comes from config.
            string ret = http.HttpJsonQuest(GetUrl(ip, "api/login", port), JsonConvert.SerializeObject(new { username = "admin", password = pass }), "POST");
            MHKZHG5_LoginRet.Root root = null;
            // A reply that cannot be read counts as a failed login, and nothing is cached.
            try { root = JsonConvert.DeserializeObject<MHKZHG5_LoginRet.Root>(ret); } catch (Exception) { }
            if (root == null || root.code != 0 || root.data == null || string.IsNullOrEmpty(root.data.jtoken)) return null;
            // A successful login replaces any token already cached for this IP.
            tokens[ip] = root.data.jtoken;
            return root.data.jtoken;
        }

        private bool Call(string ip, string method, object body, ref string err, string port = null)
        {
            string token;
            // The port is used only when a login is needed here.
            if (!tokens.TryGetValue(ip, out token)) token = Login(ip, port);
            if (token == null)
            {
                err = "login failed";
                return false;
            }
            // The token is escaped so it can go in the query string safely.
            string url = GetUrl(ip, method, port) + "?jtoken=" + Uri.EscapeDataString(token);
            string ret = http.HttpJsonQuest(url, JsonConvert.SerializeObject(body), "POST");
            MHKZHG5_PersonnelSend.MRet r = null;
            try { r = JsonConvert.DeserializeObject<MHKZHG5_PersonnelSend.MRet>(ret); } catch (Exception) { }
            if (r == null)
            {
                err = "no reply";
                return false;
            }
            // A 401 does not retry within this call; it returns false, and the next call logs in
            // fresh.
            if (r.code == 401)
            {
                string t;
                tokens.TryRemove(ip, out t);
            }
            // err is written only on failure; on success the caller's value stays as it was.
            if (r.code != 0) err = r.msg;
            return r.code == 0;
        }

        /// <summary>在线: 能登录即在线</summary>
        public bool GetOnlineState(string ip)
        {
            // Each check performs a real login, which also renews the cached token.
            return Login(ip) != null;
        }

        /// <summary>下发(新增或覆盖)一个人员</summary>
        public bool AddEmp(string ip, int code, string card, string name, string photoBase64, ref string err)
        {
            MHKZHG5_PersonnelSend.Root root = new MHKZHG5_PersonnelSend.Root();
            root.isPart = true;
            root.list = new List<MHKZHG5_PersonnelSend.ListItem>
            {
                new MHKZHG5_PersonnelSend.ListItem { i = code, n = name, c = card, f = photoBase64 }
            };
            return Call(ip, "api/persons/set", root, ref err);
        }

        /// <summary>删除一个人员</summary>
        public bool DeleteEmp(string ip, int code, ref string err)
        {
            MHKZHG5_PersonnelSend.RootDelete root = new MHKZHG5_PersonnelSend.RootDelete();
            root.isPart = true;
            root.list = new List<MHKZHG5_PersonnelSend.ListDeleteItem> { new MHKZHG5_PersonnelSend.ListDeleteItem { i = code } };
            return Call(ip, "api/persons/delete", root, ref err);
        }

        /// <summary>远程开门</summary>
        public bool OpenDoor(string ip, int devCode, ref string result, string port)
        {
            // Any error text is written into result.
            return Call(ip, "api/door/open", new { door = devCode }, ref result, port);
        }
    }
}
