using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace WebServer.KfFace
{
    /// <summary>
    /// KF 人脸机 HTTP 接口(表单 POST http://IP:端口/..., 应答 {result:1, success:true, msg, data}):
    /// 人员增删、人脸照片、识别回调地址、开门、在线检测。端口取 appSettings "KfPort"(默认 8090), 密码 "KfPass"(默认 12345678)
    /// </summary>
    public class KfAPI
    {
        /// <summary>应答</summary>
        public class KfReturn
        {
            public int result { get; set; }
            public bool success { get; set; }
            public string msg { get; set; }
            public object data { get; set; }
        }

        public static string Port = ConfigurationManager.AppSettings["KfPort"] ?? "8090";
        private string pass = ConfigurationManager.AppSettings["KfPass"] ?? "12345678";

        private string GetUrl(string IP, string Method)
        {
            return string.Format("http://{0}:{1}/{2}", IP, Port, Method);
        }

        private KfReturn Post(string IP, string Method, Dictionary<string, string> data, ref string msg)
        {
            data["pass"] = pass;
            string ret = MfdFace.HttpTool.Post(GetUrl(IP, Method), data);
            KfReturn r = null;
            try
            {
                r = Newtonsoft.Json.JsonConvert.DeserializeObject<KfReturn>(ret);
            }
            catch (Exception)
            {
            }
            if (r == null)
            {
                msg = "no reply from " + IP;
                return null;
            }
            if (!(r.result == 1 && r.success)) msg = r.msg;
            return r;
        }

        private static bool Ok(KfReturn r)
        {
            return r != null && r.result == 1 && r.success;
        }

        /// <summary>在线检测(getDeviceKey)</summary>
        public bool GetOnlineState(string IP)
        {
            string msg = "";
            return Ok(Post(IP, "getDeviceKey", new Dictionary<string, string>(), ref msg));
        }

        /// <summary>新增人员(person/create, 已存在则 person/update); file 返回设备上的人员编号</summary>
        public bool AddEmp(string IP, string id, string cardNo, string userNo, string name, string sex, ref string msg, ref string file)
        {
            Hashtable person = new Hashtable();
            person["id"] = id;
            person["name"] = name;
            person["idcardNum"] = userNo;
            person["iccardNum"] = cardNo;
            person["sex"] = sex;
            person["type"] = "1";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["person"] = Newtonsoft.Json.JsonConvert.SerializeObject(person);
            KfReturn r = Post(IP, "person/create", data, ref msg);
            if (!Ok(r))
            {
                data = new Dictionary<string, string>();
                data["person"] = Newtonsoft.Json.JsonConvert.SerializeObject(person);
                r = Post(IP, "person/update", data, ref msg);
            }
            if (!Ok(r)) return false;
            file = id;
            return true;
        }

        /// <summary>下发人脸照片(face/create, base64 JPEG)</summary>
        public bool AddFace(string IP, string id, string photoBase64, ref string msg)
        {
            if (string.IsNullOrEmpty(photoBase64))
            {
                msg = "no photo";
                return false;
            }
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["personId"] = id;
            data["faceId"] = id;
            data["imgBase64"] = System.Web.HttpUtility.UrlEncode(photoBase64);   // 表单值, 同 MfdAPI 做 URL 编码
            return Ok(Post(IP, "face/create", data, ref msg));
        }

        /// <summary>删除人员(person/delete, 连同人脸)</summary>
        public bool DeleteEmp(string IP, string id, ref string msg)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["id"] = id;
            return Ok(Post(IP, "person/delete", data, ref msg));
        }

        /// <summary>设置识别记录回调地址: http://{ip.txt}:9527/api/AcsFaceDataApi/GetDataKF</summary>
        public bool SetRecordCallBackFace(string IP, ref string msg)
        {
            string ip = "127.0.0.1";
            string path = AppDomain.CurrentDomain.BaseDirectory + "ip.txt";
            if (File.Exists(path))
            {
                ip = File.ReadAllText(path).Trim();
            }
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["callbackUrl"] = "http://" + ip + ":9527/api/AcsFaceDataApi/GetDataKF";
            return Ok(Post(IP, "setIdentifyCallBack", data, ref msg));
        }

        /// <summary>远程开门(device/openDoorControl)</summary>
        public bool OpenDoor(string IP, string type, ref string msg)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data["type"] = type;
            return Ok(Post(IP, "device/openDoorControl", data, ref msg));
        }
    }
}
