/*
 * Talks to a face terminal over HTTP. Each public method builds a small Hashtable payload, and
 * Call posts it as JSON to the device's /api/ path plus the method name, then reads the JSON
 * reply. A reply counts as success only when its code field is 0. Otherwise the reply's msg, or
 * "no reply" when nothing parseable came back, goes into the caller's error string. One HttpHandle
 * instance is shared by all calls on the same HqAPI object.
 */
using System;
using System.Collections;

namespace HqFace
{
    /// <summary>
    /// HQ 人脸机接口(HTTP JSON, http://IP:端口/api/...): 在线检测(返回设备号)、人员增改删、开门。应答 {code:0, msg, data}
    /// </summary>
    public class HqAPI
    {
        private readonly WebServer.HttpHandle http = new WebServer.HttpHandle(null);

        /// <summary>
        /// An empty port or "0" becomes 80, so port "0" with method "door/open" posts to port 80 at
        /// /api/door/open. Deserialization errors are swallowed, so a non-JSON reply is handled
        /// like no reply, and a missing msg yields an empty err.
        /// </summary>
        private Hashtable Call(string ip, string port, string method, Hashtable data, ref string err)
        {
            string ret = http.HttpJsonQuest("http://" + ip + ":" + (string.IsNullOrEmpty(port) || port == "0" ? "80" : port) + "/api/" + method,
                Newtonsoft.Json.JsonConvert.SerializeObject(data), "POST");
            Hashtable ht = null;
            try { ht = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(ret); } catch (Exception) { }
            if (ht == null)
            {
                err = "no reply";
                return null;
            }
            if (Convert.ToString(ht["code"]) == "0") return ht;
            err = Convert.ToString(ht["msg"]);
            return null;
        }

        public bool GetOnlineState(string ip, ref int devCode, string port)
        {
            string err = "";
            Hashtable ht = Call(ip, port, "device/info", new Hashtable(), ref err);
            if (ht == null) return false;
            int code;
            // devCode changes only when data parses as an int. A reachable device with a
            // non-numeric data field still returns true and leaves devCode as passed in.
            if (int.TryParse(Convert.ToString(ht["data"]), out code)) devCode = code;
            return true;
        }

        /// <summary>
        /// Shared by add and update, so both send the same devCode, id, card, name and photo keys.
        /// </summary>
        private static Hashtable Person(int id, int devCode, string card, string name, string photo)
        {
            Hashtable h = new Hashtable();
            h["devCode"] = devCode;
            h["id"] = id;
            h["card"] = card;
            h["name"] = name;
            h["photo"] = photo;
            return h;
        }

        public bool AddEmp(string ip, int id, int devCode, string card, string name, string photoBase64, ref string err, string port)
        {
            return Call(ip, port, "person/add", Person(id, devCode, card, name, photoBase64), ref err) != null;
        }

        public bool UpdateEmp(string ip, int id, int devCode, string card, string name, string photoBase64, ref string err, string port)
        {
            return Call(ip, port, "person/update", Person(id, devCode, card, name, photoBase64), ref err) != null;
        }

        public bool DeleteEmp(string ip, int id, int devCode, ref string err, string port)
        {
            Hashtable h = new Hashtable();
            h["devCode"] = devCode;
            h["id"] = id;
            return Call(ip, port, "person/delete", h, ref err) != null;
        }

        /// <summary>
        /// On failure the device's message comes back through msg.
        /// </summary>
        public bool OpenDoor(string ip, int devCode, ref string msg, string port)
        {
            Hashtable h = new Hashtable();
            h["devCode"] = devCode;
            return Call(ip, port, "door/open", h, ref msg) != null;
        }
    }
}
