/*
 * Drives a face-recognition door device over two HTTP APIs. The first is a session API: GetLogin
 * runs a challenge–response handshake, and the resulting session id is passed to the later person,
 * status and push-subscription calls. The second is a form-posted API (face and door calls) that
 * sends the configured password with every request. The session, challenge and salt live in
 * instance fields, so all calls on one instance share the same login state. Until a session
 * exists, GetOnlineState and SetApi return false without sending anything. Failures come back
 * through a ref message, translated through a table of device error codes when the code is known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using WebServer.KfFace;

namespace WebServer.KsFace
{

    // Login
    public class MChange
    {
        /// <summary>
        /// Shape of the login challenge reply. GetLogin keeps session_id, challenge and salt from
        /// it and does not read status or ciphertext.
        /// </summary>
        public string status { get; set; }
        public string session_id { get; set; }
        public string challenge { get; set; }
        public string salt { get; set; }
        public string ciphertext { get; set; }
    }
    /// <summary>
    /// Error body returned by the person endpoints. AddEmp and UpdateEmp read only the error_code
    /// of the first entry.
    /// </summary>
    public class MEmpError
    {
        public List<Errors> errors { get; set; }
    }
    public class Errors
    {
        public int status { get; set; }
        public object source { get; set; }
        public string title { get; set; }
        public string detail { get; set; }
        public int error_code { get; set; }
    }


    // Login
    public class MLogin
    {
        /// <summary>
        /// GetLogin compares status with 200 to decide whether the login succeeded.
        /// </summary>
        public int status { get; set; }
        public string session_id { get; set; }
        public Lock_info lock_info { get; set; }
    }

    /// <summary>
    /// Lock details carried by a failed login reply. GetLogin logs locked and retry_time.
    /// </summary>
    public class Lock_info
    {
        public string locked { get; set; }
        public int retry_time { get; set; }
        public int unlockTime { get; set; }
    }

    /// <summary>
    /// Reply envelope of the form-posted face and door endpoints. A call counts as successful only
    /// when result is 1 and success is true.
    /// </summary>
    public class MReturn<T>
    {
        public int result { get; set; }
        public bool success { get; set; }
        public T data { get; set; }
        public string msg { get; set; }
    }


    // state
    public class MState
    {
        /// <summary>
        /// GetOnlineState only checks that the status reply parses into this type; none of these
        /// values are inspected.
        /// </summary>
        public string model_spec { get; set; }
        public string serial_no { get; set; }
        public string mac_str { get; set; }
        public string firmware_version { get; set; }
        public string firmware_date { get; set; }
        public string api_version { get; set; }
        public string face_version { get; set; }
    }
    public class KsAPI
    {
        /// <summary>
        /// Created by GetLogin from the device serial. AddEmp and UpdateEmp write their exception
        /// text to it.
        /// </summary>
        private ACSFaceLog acs;
        /// <summary>
        /// An empty session_id means no login has succeeded yet; GetOnlineState and SetApi check
        /// for exactly this.
        /// </summary>
        string session_id = "";
        string challenge = "";
        string salt = "";
        /// <summary>
        /// Password read from the "mfd" connection string. It is hashed into the login proof and
        /// also sent as the pass field of the form-posted calls.
        /// </summary>
        string pass = System.Configuration.ConfigurationManager.ConnectionStrings["mfd"].ToString();
        /// <summary>
        /// Maps device error_code values, stored as strings, to messages shown to the user. The
        /// table is filled per instance in the constructor.
        /// </summary>
        Dictionary<string, string> errorDic = new Dictionary<string, string>();
        public KsAPI()
        {
            if (errorDic.Count == 0)
            {
                errorDic.Add("1", "图片格式错误");
                errorDic.Add("2", "图片大小超出限制");
                errorDic.Add("3", "图片分辨率超出限制");
                errorDic.Add("16", "人脸无特征值");
                errorDic.Add("17", "入库无图片");
                errorDic.Add("18", "未检测到人脸");
                errorDic.Add("19", "检测到多个人脸");
                errorDic.Add("20", "人脸太小");
                errorDic.Add("21", "图片太亮");
                errorDic.Add("22", "图片太暗");
                errorDic.Add("23", "人脸太模糊");
                errorDic.Add("24", "人脸方向错误");
                errorDic.Add("32", "数据库满");
                errorDic.Add("33", "人脸图片重复");
                errorDic.Add("34", "人员编号重复");
                errorDic.Add("35", "卡号重复");
                errorDic.Add("48", "人员名称重复");
                errorDic.Add("-1", "未知错误");
                errorDic.Add("-2141716476", "系统参数错误，有可能是人员不存在。");
            }

        }

        /// <summary>
        /// GetUrl
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="Method"></param>
        /// <returns></returns>
        private string GetUrl(string IP, string Method)
        {
            string url = string.Format("http://{0}/{1}", IP, Method);
            return url;
        }

        public void StartLoginTask(string IP,string serial)
        {
            // Runs GetLogin on a task and returns immediately without awaiting it. session_id can
            // therefore still be empty when the next call runs; GetLogin's own catch logs any
            // exception.
            Task.Factory.StartNew(() => GetLogin(IP,serial));
        }

        /// <summary>
        /// 登录
        /// </summary>
        public void GetLogin(string IP,string serial)
        {
            // A fresh log object is created on every login, bound to this serial.
            acs = new ACSFaceLog(serial);
            try
            {

                var mess = "";
                // Step one: a GET of the challenge for user admin. If the reply does not parse,
                // the request message is logged and the method returns, leaving the earlier
                // session fields unchanged.
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/auth/login/challenge") + "?username=admin", "", "GET", ref mess);
                MChange login1 = APExternal.JsonToModel<MChange>(meg1);
                if (login1 == null)
                {
                    acs.SetLog(mess);
                    return;
                }
                // Empty fields in the reply keep whatever values an earlier login stored.
                if (!string.IsNullOrEmpty(login1.session_id)) { session_id = login1.session_id;  }
                if (!string.IsNullOrEmpty(login1.challenge)) { challenge = login1.challenge; }
                if (!string.IsNullOrEmpty(login1.salt)) { salt = login1.salt; }
                // The login proof is the lowercase hex SHA-256 of password, salt and challenge
                // joined in that order. For example, password "p", salt "s" and challenge "c" hash
                // the string "psc".
                string pass7 = this.sha256(this.pass + salt+ challenge).ToLower();
                Hashtable hashtable = new Hashtable();
                hashtable["session_id"] = session_id;
                hashtable["username"] = "admin";
                hashtable["password"] = pass7;
                // Step two posts the challenge session id, the username and the proof.
                string text2 = APExternal.Encode(hashtable);
                string meg2 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/auth/login"), text2, "POST", ref mess);
                MLogin login2 = APExternal.JsonToModel<MLogin>(meg2);
                if (login2 != null)
                {
                    // Only status 200 replaces session_id with the one from the reply. Any other
                    // status keeps the session id from step one and logs lock details if there are
                    // any.
                    if (login2.status == (int)HttpStatusCode.OK)
                    {
                        session_id = login2.session_id;
                    }
                    else
                    {
                        if (login2.lock_info != null)
                        {
                            var meg5 = "是否锁定：" + login2.lock_info.locked + ",剩余重试次数，锁定后剩余解锁时间（秒）：" + login2.lock_info.retry_time;
                            acs.SetLog(meg5);
                        }


                    }
                }
                else
                {
                    // A login reply that does not parse clears the session, so GetOnlineState and
                    // SetApi return false afterwards.
                    session_id = "";
                }
            }
            catch (Exception ex)
            {
                acs.SetLog("KsAPI.GetLogin()时错误：" + ex.Message);
            }

        }

        /// <summary>
        /// SHA256加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string sha256(string data)
        {
            // Hashes the UTF-8 bytes of the input and writes each byte as two uppercase hex
            // digits, giving 64 characters. GetLogin lowercases the result before sending it.
            byte[] normalBytes = Encoding.UTF8.GetBytes(data);
            byte[] encryBytes = SHA256.Create().ComputeHash(normalBytes);
            // Covert to string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < encryBytes.Length; i++)
            {
                sb.Append(encryBytes[i].ToString("X2")); //Hex
            }
            return sb.ToString();
        }
        /// <summary>
        /// 查状态
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public bool GetOnlineState(string IP)
        {
           
            var mess = "";
            if (session_id == "") { return false; }
            string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/devices/status"), "", "GET", ref mess,session_id);
            // The device counts as online whenever the status reply parses into MState, whatever
            // the field values are.
            MState state = APExternal.JsonToModel<MState>(meg1);
            if (state == null) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 查询人员
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool GetEmp(string IP, string id, ref string meg)
        {
            try
            {
              
                var mess = "";
                // The id is appended after the trailing slash, so id 7 requests
                // api/persons/item/7. A reply that parses as a Hashtable means the person exists.
                // Otherwise meg receives the request message. An exception returns false and
                // leaves meg unchanged.
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/persons/item/")+id, "", "GET", ref mess, session_id);
                Hashtable emp = APExternal.JsonToModel<Hashtable>(meg1);
                if (emp != null)
                {
                    return true;
                }
                meg = mess;
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 添加人员
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool AddEmp(string IP, string id, string cardNum, string name, string img, ref string meg)
        {
            try
            {
               
                var mess = "";
                // Person record holding one face at idx 0, with img sent exactly as given.
                // recognition_type "staff" and is_admin false are fixed values.
                Hashtable hash = new Hashtable();
                hash["recognition_type"] = "staff";
                hash["id"] = id;
                hash["is_admin"] = false;
                hash["person_name"] = name;
                hash["card_number"] = cardNum;
                List<Hashtable> liDict = new List<Hashtable>();
                Hashtable hash2 = new Hashtable();
                hash2["idx"] = 0;
                hash2["data"] = img;
                liDict.Add(hash2);
                hash["face_list"] = liDict;
                var text = APExternal.Encode(hash);
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/persons/item"), text, "POST", ref mess, session_id);
                Hashtable emp = APExternal.JsonToModel<Hashtable>(meg1);
                // Any reply that parses as a Hashtable counts as success.
                if (emp != null)
                {
                    return true;
                }
                // On failure, the ref message from the request is parsed as the error list, not
                // the reply body. Only the first error's code is looked up in errorDic. A code
                // missing from the table leaves meg unchanged, and text that does not parse is
                // copied into meg as is.
                MEmpError erros = APExternal.JsonToModel<MEmpError>(mess);
                if (erros != null)
                {
                    var rt = APExternal.ToString(erros.errors[0].error_code);
                    if (errorDic.ContainsKey(rt))
                    {
                        meg = errorDic[rt].ToString();
                    }
                }
                else
                {
                    meg = mess;
                }
                return false;
            }
            catch (Exception ex)
            {
                acs.SetLog("KsAPI.AddEmp()时错误：" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Encrypts UTF-8 text with Rijndael at a 128-bit block size in ECB mode with PKCS7
        /// padding, and returns Base64. CreateEncryptor receives keyArray and ivArray directly, so
        /// the key is the UTF-8 bytes of strKey, which must come to 16, 24 or 32 bytes. Empty text
        /// returns an empty string, and an empty key throws.
        /// </summary>
        public static string Encrypt(string plainText, string strKey, CipherMode mode = CipherMode.ECB, PaddingMode padding = PaddingMode.PKCS7)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;
            if (string.IsNullOrEmpty(strKey))
                throw new ArgumentException("Key is null.");
            byte[] keyArray = Encoding.UTF8.GetBytes(strKey);
            byte[] ivArray = GetIVValueByKey(keyArray);
            RijndaelManaged rDel = new RijndaelManaged
            {
                Key = keyArray,
                IV = ivArray,
                KeySize = 256,
                BlockSize = 128,
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            using (RijndaelManaged cTemp = rDel)
            {
                using (ICryptoTransform cTransform = cTemp.CreateEncryptor(keyArray, ivArray))
                {
                    byte[] toEncryptArray = Encoding.UTF8.GetBytes(plainText);
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    return Convert.ToBase64String(resultArray);
                }
            }
        }

        /// <summary>
        /// Uses the first 16 key bytes as the IV. A key shorter than 16 bytes throws before any
        /// cipher is built.
        /// </summary>
        private static byte[] GetIVValueByKey(byte[] key)
        {

            if (key.Length < 16)
                throw new ArgumentException("无法从Key中获取偏移量!");
            return key.Take(16).ToArray();
        }

        /// <summary>
        /// 更新人员
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <param name="img"></param>
        /// <returns></returns>
        public bool UpdateEmp(string IP, string id, string cardNum, string name, string img, ref string meg)
        {
            try
            {
                
                var mess = "";
                Hashtable hash = new Hashtable();
                hash["recognition_type"] = "staff";
                hash["id"] = id;
                hash["is_admin"] = false;
                hash["person_name"] = name;
                hash["card_number"] = cardNum;
                List<Hashtable> liDict = new List<Hashtable>();
                Hashtable hash2 = new Hashtable();
                hash2["idx"] = 0;
                hash2["data"] = img;
                liDict.Add(hash2);
                hash["face_list"] = liDict;
                var text = APExternal.Encode(hash);
                // Same body as AddEmp, but sent with PUT to the person's own path. Failure
                // messages get a prefix saying they come from an update.
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/persons/item/"+id), text, "PUT", ref mess, session_id);
                Hashtable emp = APExternal.JsonToModel<Hashtable>(meg1);
                if (emp != null)
                {
                    return true;
                }
                MEmpError erros = APExternal.JsonToModel<MEmpError>(mess);
                if (erros != null)
                {
                    var rt = APExternal.ToString(erros.errors[0].error_code);
                    if (errorDic.ContainsKey(rt))
                    {
                        meg = "更新人员时："+errorDic[rt].ToString();
                    }
                }
                else
                {
                    meg = "更新人员时：" + mess;
                }
                return false;
            }
            catch (Exception ex)
            {
                acs.SetLog("KsAPI.updateEmp()时错误：" + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// 删除人员
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
              
                var mess = "";
                // An empty reply means the delete succeeded. Any returned body counts as failure,
                // and the request message is appended to meg.
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/persons/item/")+id , "", "DELETE", ref mess, session_id);
                if (meg1 == "")
                {
                    return true;
                }
                meg = "删除人员，人脸机人员不存在，可能已经删除过：" + mess;
                return false;
            }
            catch
            {
                return false;
            }
        }
        private static string Encode(string text)
        {
            // URL-encodes the text so that Base64 '+', '/' and '=' survive inside the form body
            // that HttpTool.Post builds, since Post writes values unencoded.
            var encode_text = HttpUtility.UrlEncode(text);
            return encode_text;
        }
        /// <summary>
        /// 获得本机IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp()
        {
            // Returns the first IPv4 address in this host's DNS entry, or "" when it has none.
            string hostName = Dns.GetHostName();   //获取本机名
            System.Net.IPHostEntry localhost = Dns.GetHostEntry(hostName);
            if (localhost != null)
            {
                foreach (System.Net.IPAddress localaddr in localhost.AddressList)
                {
                    if (localaddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        return localaddr.ToString();
                }
            }
            return "";
        }
        /// <summary>
        /// 设置IP
        /// </summary>
        /// <param name="IP"></param>
        /// <returns></returns>
        public bool SetApi(string IP,ref string meg)
        {
            try
            {
                if (session_id == "") { return false; }
                string ip = KsAPI.GetLocalIp();
               
                var mess = "";
                Hashtable hash = new Hashtable();
                // Points the device's event push at this machine's GetDataKS endpoint on port
                // 9527, using the first local IPv4 address.
                hash["server_uri"] = "http://" + ip + ":9527/api/AcsFaceDataApi/GetDataKS";
                hash["enabled"] = true;
                var text = APExternal.Encode(hash);
                string meg1 = HttpTool.HttpreQuest(this.GetUrl(IP, "api/subscribe/push"), text, "PUT", ref mess, session_id);
                // An empty reply body counts as success for the subscription update.
                if (meg1 == "")
                {
                    return true;
                }
                meg = mess;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 单个新增设备
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool AddFace(string IP, string id,  string imgBase64, bool isEasyWay, ref string meg)
        {
            try
            {
               
                // The form post is authenticated with pass and uses id as both personId and
                // faceId. The image is URL-encoded before sending.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("personId", id);
                dic.Add("faceId", id);
                dic.Add("imgBase64", Encode(imgBase64));
                var data = HttpTool.Post(this.GetUrl(IP, "face/create"), dic);
                MReturn<object> json = APExternal.JsonToModel<MReturn<object>>(data);
                if (json.result == 1 && json.success)
                {
                    return true;
                }
                // When create does not report success, the same data is sent to updateFace, so an
                // existing face gets replaced. If that also fails, meg ends up holding the create
                // message, overwriting the one updateFace set.
                bool isUp = updateFace(IP, id, imgBase64, isEasyWay, ref meg);
                if (isUp) { return true; }
                meg = json.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 单个修改设备
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool updateFace(string IP, string id, string imgBase64, bool isEasyWay, ref string meg)
        {
            try
            {
               
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                dic.Add("personId", id);
                dic.Add("faceId", id);
                dic.Add("imgBase64", Encode(imgBase64));
                var data = HttpTool.Post(this.GetUrl(IP, "face/update"), dic);
                // Success requires result 1 and success true; otherwise the device's msg is passed
                // back through meg.
                MReturn<object> json = APExternal.JsonToModel<MReturn<object>>(data);
                if (json.result == 1 && json.success)
                {
                    return true;
                }
                meg = json.msg;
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
        /// <param name="IP"></param>
        /// <param name="meg"></param>
        /// <returns></returns>
        public bool OpenDoor(string IP, ref string meg)
        {
            try
            {
              
                // The door command carries only the password field.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("pass", pass);
                var data = HttpTool.Post(this.GetUrl(IP, "device/openDoorControl"), dic);
                MReturn<object> json = APExternal.JsonToModel<MReturn<object>>(data);
                if (json.result == 1 && json.success)
                {
                    return true;
                }
                meg = json.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

    }

}
