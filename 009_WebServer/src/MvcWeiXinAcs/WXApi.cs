/*
 * Serves a WeChat official account from ASP.NET: it answers the server's URL-verification
 * handshake, reads posted XML messages and passes event and text messages to their handlers, and
 * turns an OAuth code into an openid and user profile. It also builds template-message payloads as
 * nested Hashtables, serializes them to JSON and posts them through WeiXinApi. It signs pages for
 * the JS interface. Template ids, jsapi_ticket and appID come from the shared
 * PublicVariable.WeiXin settings. Every entry point that catches exceptions logs them through
 * WXLog and returns false, null or nothing instead of throwing.
 */
using System;
using System.Collections;
using System.Web;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Web.SessionState;
using System.Web.Security;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text;

namespace MvcWeiXinAcs
{
    public class WXApi
    {
        /// <summary>
        /// 验证URL
        /// </summary>
        public static void ValidateUrl()
        {
            try
            {
                // The token is never read from the request, so the signature check below passes
                // only when the sender hashed the same token together with the request's timestamp
                // and nonce.
                string token = "YOUR_WECHAT_TOKEN";
                //微信加密签名
                string echoStr = HttpContext.Current.Request.QueryString["echoStr"];
                string signature = HttpContext.Current.Request.QueryString["signature"];
                string timestamp = HttpContext.Current.Request.QueryString["timestamp"];
                string nonce = HttpContext.Current.Request.QueryString["nonce"];
                //得到验证密钥
                if (CheckSignature(token, signature, timestamp, nonce))
                {
                    //只有验证URL时从微信服务器接入才返回true
                    if (!string.IsNullOrEmpty(echoStr))
                    {
                        // Writing echoStr back unchanged is the handshake reply, and ending the
                        // response keeps the body to that string alone; a signed request without
                        // echoStr writes nothing here.
                        HttpContext.Current.Response.Write(echoStr);
                        HttpContext.Current.Response.End();
                    }
                }
            }
            catch (Exception ex)
            {
                WebServer.WXLog.SetLog(ex.ToString());
            }

        }

        /// <summary>
        /// 验证微信签名
        /// </summary>
        /// <param name="token"></param>
        /// <param name="signature"></param>
        /// <param name="timestamp"></param>
        /// <param name="nonce"></param>
        /// <returns></returns>
        static bool CheckSignature(string token, string signature, string timestamp, string nonce)
        {
            try
            {
                // Sorting makes the result independent of argument order: token "tok", timestamp
                // "123" and nonce "abc" sort to "123", "abc", "tok" and join as "123abctok" before
                // hashing.
                string[] arr = new[] { token, timestamp, nonce };
                Array.Sort(arr);
                string tmpStr = string.Join("", arr);
                // HashPasswordForStoringInConfigFile returns uppercase hex, so it is lowercased
                // because the == comparison with the lowercase signature is case-sensitive.
                tmpStr = FormsAuthentication.HashPasswordForStoringInConfigFile(tmpStr, "SHA1");
                tmpStr = tmpStr.ToLower();
                if (tmpStr == signature)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                WebServer.WXLog.SetLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 处理微信消息
        /// </summary>
        public static void HandleMsg()
        {
            try
            {
                HttpContext context = HttpContext.Current;
                Stream stream = context.Request.InputStream;
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced in the posted XML are not
                // fetched while loading.
                doc.XmlResolver = null;
                doc.Load(stream);
                XmlElement root = doc.DocumentElement;
                // If any of these elements is missing, SelectSingleNode yields null, InnerText
                // throws, and the catch below logs it, so no reply is written.
                string ToUserName = root.SelectSingleNode("ToUserName").InnerText;
                string FromUserName = root.SelectSingleNode("FromUserName").InnerText;
                string MsgType = root.SelectSingleNode("MsgType").InnerText;
				WebServer.TestLog.SetLog("HandleMsg:1");
				// 处理事件  订阅
				if (MsgType == ("event"))
                {
					WebServer.TestLog.SetLog("HandleMsg:1.1");
					EventHandle.Event(context, root, ToUserName, FromUserName);
                }
                // 文字信息处理
                if (MsgType == ("text"))
                {
                    ContentHandle.Content(context, root, ToUserName, FromUserName);
                }
				WebServer.TestLog.SetLog("HandleMsg:1.2");
			}
			catch (Exception ex)
            {
                WebServer.WXLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// 微信登录认证
        /// </summary>
        /// <returns></returns>
        public static string GetWXUserAuthority(string code)
        {
            try
            {
                // Despite the variable name, this holds the raw JSON reply, and only its openid
                // field is returned.
                string OpenID = WeiXinApi.GetWebAccess_token(code);
                if (OpenID != null && OpenID != "")
                {
                    // A reply that is not a JSON object, or has no openid, causes a null
                    // dereference that is caught and turns into a null result.
                    JObject jsonLoginAuthority = JsonConvert.DeserializeObject(OpenID) as JObject;
                    return jsonLoginAuthority["openid"].ToString();
                }
            }
            catch (Exception EX)
            {
                WebServer.WXLog.SetLog(EX.ToString());
            }
            return null;
        }

        /// <summary>
        /// 获取微信用户
        /// </summary>
        /// <returns></returns>
        public static WXUser GetWXUser(string OpenID)
        {
            try
            {

                WXUser WXUsers = new WXUser();
                string Data = WeiXinApi.GetUser(OpenID);
                // Null is returned only when fetching or mapping throws, so callers must check for
                // it.
                WXUsers = AcsSystem.APJson.JsonToModel<WXUser>(WXUsers, Data);
                return WXUsers;
            }
            catch (Exception EX)
            {
                WebServer.WXLog.SetLog(EX.ToString());
            }
            return null;

        }

        /// <summary>
        /// 发送微信推送-入侵报警推送
        /// </summary>
        /// <param name="touser"></param>
        /// <param name="Name"></param>
        /// <param name="address"></param>
        /// <param name="cardNo"></param>
        /// <param name="Event"></param>
        /// <param name="EventTime"></param>
        /// <returns></returns>
        public static bool Send1(string touser,string Name, string address, string cardNo, string Event, string EventTime)
        {
            // The payload takes the shape {"touser", "template_id", "data": {key: {"value",
            // "color"}}}, and the data keys must match the fields of the template that
            // template_id1 selects.
            Hashtable SendModel = new Hashtable();
            SendModel["touser"] = touser;
            SendModel["template_id"] = PublicVariable.WeiXin.template_id1;

            Hashtable data = new Hashtable();
            // data is attached before it is filled; because Hashtable is a reference type, the
            // entries added below still appear in the encoded JSON.
            SendModel["data"] = data;
            Hashtable value = new Hashtable();

            value = new Hashtable();
            value["value"] = Name;
            value["color"] = "#173177";
            data["thing1"] = value;

            value = new Hashtable();
            value["value"] = EventTime;
            value["color"] = "#173177";
            data["time2"] = value;

            value = new Hashtable();
            value["value"] = Event;
            value["color"] = "#173177";
            data["const3"] = value;

            value = new Hashtable();
            value["value"] = address;
            value["color"] = "#173177";
            data["thing6"] = value;

            string JsonData = AcsSystem.APJson.Encode(SendModel);
            // The result is whatever PostSendModelToUser reports, so the caller learns only
            // whether the post succeeded.
            bool rel = WeiXinApi.PostSendModelToUser(JsonData);
            return rel;
        }

        /// <summary>
        /// 发送微信推送-访客到访提醒被访人
        /// </summary>
        /// <param name="OpenID"></param>
        /// <param name="DoorName"></param>
        /// <param name="Remark"></param>
        /// <returns></returns>
        public static bool SendNoticeUser(string OpenID, string DoorName, string Remark)
        {

            Hashtable SendModel = new Hashtable();

            SendModel["touser"] = OpenID;
            SendModel["template_id"] = PublicVariable.WeiXin.template_id2;

            Hashtable data = new Hashtable();
            Hashtable value = new Hashtable();
            value["value"] = "访客通知";
            value["color"] = "#173177";
            data["first"] = value;

            value = new Hashtable();
            value["value"] = DoorName;
            value["color"] = "#173177";
            data["keyword1"] = value;

            value = new Hashtable();
            value["value"] = "您的访客" + Remark + "已经通过了门禁";
            value["color"] = "#173177";
            data["keyword2"] = value;

            value = new Hashtable();
            // The visit time is taken from the server clock at send time, not passed in by the
            // caller.
            value["value"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
            value["color"] = "#173177";
            data["keyword3"] = value;

            value = new Hashtable();
            // An empty remark still sends the field, with an empty value.
            value["value"] = "";
            value["color"] = "#173177";
            data["remark"] = value;

            SendModel["data"] = data;
            string JsonData = AcsSystem.APJson.Encode(SendModel);

            bool rel = WeiXinApi.PostSendModelToUser(JsonData);

            return rel;
        }


        /// <summary>
        /// 获取微信签名，使页面有权限与微信JS交互
        /// </summary>
        /// <param name="pathurl"></param>
        /// <returns></returns>
        public static Hashtable GetAutograph(string pathurl)
        {
            string jsapi_ticket = PublicVariable.WeiXin.jsapi_ticket;
            string timestamp = WeiXinApi.GetCreateTime().ToString();
            string nonceStr = createNonceStr();
            // The keys must appear in this alphabetical order and in this exact key=value& form
            // for the signature to match; pathurl must be the same URL the page uses when it calls
            // the JS interface.
            string Autograph = ("jsapi_ticket=" + jsapi_ticket + "&noncestr=" + nonceStr + "&timestamp=" + timestamp + "&url=" + pathurl);
            string signature = SHA1_Hash(Autograph);

            string appId = PublicVariable.WeiXin.appID;

            // These four values are what the page passes to the JS interface's configuration, and
            // the timestamp and nonce must be the ones that went into the signature.
            Hashtable AutographKeys = new Hashtable();
            AutographKeys["appId"] = appId;
            AutographKeys["timestamp"] = timestamp;
            AutographKeys["nonceStr"] = nonceStr;
            AutographKeys["signature"] = signature;
            return AutographKeys;
        }

        /// <summary>
        /// 生成16位随机数
        /// </summary>
        /// <returns></returns>
        private static string createNonceStr()
        {
            int length = 16;
            string data = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string nonceStr = "";
            // A new Random is created on each call with a time-based seed, so two calls made very
            // close together can produce the same nonce.
            System.Random random = new System.Random();
            for (int i = 0; i < length; i++)
            {
                nonceStr += data.Substring(random.Next(0, data.Length - 1), 1);
            }
            return nonceStr;
        }

        /// <summary>
        /// SHA1加密
        /// </summary>
        /// <param name="str_sha1_in"></param>
        /// <returns></returns>
        private static string SHA1_Hash(string str_sha1_in)
        {
            SHA1 sha1 = new SHA1CryptoServiceProvider();
            // Encoding.Default is the system code page, which yields the same bytes as UTF-8 only
            // while the input is ASCII.
            byte[] bytes_sha1_in = System.Text.Encoding.Default.GetBytes(str_sha1_in);
            byte[] bytes_sha1_out = sha1.ComputeHash(bytes_sha1_in);
            // BitConverter.ToString turns the 20 hash bytes into "AB-CD-…" (59 characters);
            // removing the dashes and lowercasing leaves the 40-character lowercase hex digest.
            string str_sha1_out = BitConverter.ToString(bytes_sha1_out);
            str_sha1_out = str_sha1_out.Replace("-", "").ToLower();
            return str_sha1_out;
        }

    }
}
