/*
 * Talks JSON over HTTP POST to a palm-vein terminal, one instance per device serial. Each request
 * adds the serial to its body and posts to /palm/{method} at an address taken from appSettings.
 * Each public method reduces the reply to true or false, with the reason left in LastError.
 */
using System;
using System.Collections;
using System.Configuration;

namespace WebServer.YZTPalmVein
{
    /// <summary>
    /// YZT 掌静脉终端接口(HTTP JSON, http://{地址}/palm/...; 地址取 appSettings "YZT_{序列号}", 默认 127.0.0.1:8099):
    /// 在线检测、人员(含掌静脉模板)增删。应答 {code:0, msg} 为成功, 失败原因在 LastError
    /// </summary>
    public class YZTPalmVeinAPI
    {
        private readonly string serial;
        private readonly string address;
        private readonly HttpHandle http = new HttpHandle(null);

        /// <summary>最近一次失败的原因</summary>
        public string LastError = "";

        public YZTPalmVeinAPI(string serial)
        {
            this.serial = serial;
            address = ConfigurationManager.AppSettings["YZT_" + serial] ?? "127.0.0.1:8099";
        }

        private bool Call(string method, Hashtable data)
        {
            // Writes the serial into the caller's table, so every request carries it.
            data["serial"] = serial;
            string ret = http.HttpJsonQuest("http://" + address + "/palm/" + method, Newtonsoft.Json.JsonConvert.SerializeObject(data), "POST");
            Hashtable ht = null;
            // A reply that is not a JSON object, or does not parse, counts as "no reply".
            try { ht = Newtonsoft.Json.JsonConvert.DeserializeObject<Hashtable>(ret); } catch (Exception) { }
            if (ht == null)
            {
                LastError = "no reply";
                return false;
            }
            // The code is compared as text, so both numeric 0 and the string "0" mean success;
            // otherwise msg becomes LastError.
            if (Convert.ToString(ht["code"]) == "0") return true;
            LastError = Convert.ToString(ht["msg"]);
            return false;
        }

        public bool OnlineCheck()
        {
            return Call("online", new Hashtable());
        }

        /// <summary>新增人员: 编号、工号、姓名、卡号、掌静脉模板</summary>
        public bool AddEmp(string id, string code, string name, string card, string[] templates)
        {
            Hashtable data = new Hashtable();
            data["id"] = id;
            data["code"] = code;
            data["name"] = name;
            data["card"] = card;
            // A null template list is sent as an empty array.
            data["templates"] = templates ?? new string[0];
            return Call("addUser", data);
        }

        public bool DeleteEmp(string[] ids)
        {
            Hashtable data = new Hashtable();
            data["ids"] = ids;
            return Call("deleteUser", data);
        }

        public bool DeleteAllEmp()
        {
            return Call("deleteAll", new Hashtable());
        }
    }
}
