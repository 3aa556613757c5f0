/*
 * Wraps the WeiXin public-platform HTTP API and handles follow and unfollow events. WeiXinApi
 * builds request URLs from the PublicVariable.WeiXin settings, sends them as blocking HTTP GET or
 * JSON POST requests, and decodes the replies into Hashtables through AcsSystem.APJson.
 * GetAccess_token caches the platform token in PublicVariable.WeiXin.access_token and keeps its
 * fetch time in a static field. GetUser and PostSendModelToUser reuse that token and stop early
 * when it comes back empty. EventHandle reads the Event node of an incoming message, rewrites or
 * removes the follower's rows in the WXUser and BindWXUser tables, and then answers "success".
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace MvcWeiXinAcs
{
    /// <summary>
    /// 微信公众平台接口 (api.weixin.qq.com), 参数取自 PublicVariable.WeiXin
    /// </summary>
    public static class WeiXinApi
    {
        /// <summary>
        /// Base address prepended to every endpoint path below.
        /// </summary>
        private const string Host = "https://api.weixin.qq.com";
        /// <summary>
        /// Time the cached token was fetched. MinValue makes the age far exceed 7000 seconds, so
        /// the first call always fetches.
        /// </summary>
        private static DateTime tokenTime = DateTime.MinValue;
        /// <summary>
        /// Serializes token refresh so that concurrent callers do not each request a token and
        /// overwrite each other's cache.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Blocking GET with a 10-second timeout that returns the whole body decoded as UTF-8.
        /// Network and HTTP errors surface as exceptions from GetResponse and go to the caller.
        /// </summary>
        private static string HttpGet(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";
            req.Timeout = 10000;
            using (WebResponse res = req.GetResponse())
            using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }

        /// <summary>
        /// Like HttpGet, but sends body as a UTF-8 JSON request body. The request stream is written
        /// and closed before GetResponse is called.
        /// </summary>
        private static string HttpPost(string url, string body)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.Timeout = 10000;
            req.ContentType = "application/json; charset=utf-8";
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream s = req.GetRequestStream())
                s.Write(data, 0, data.Length);
            using (WebResponse res = req.GetResponse())
            using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }

        /// <summary>
        /// 公众号 access_token (7000 秒内复用)
        /// </summary>
        public static string GetAccess_token()
        {
            lock (_lock)
            {
                // Reuses the cached token while it is non-empty and younger than 7000 seconds. For
                // example, a token fetched at 10:00:00 is served until 11:56:40 and refreshed on
                // the next call after that.
                if (PublicVariable.WeiXin.access_token != "" && (DateTime.Now - tokenTime).TotalSeconds < 7000)
                    return PublicVariable.WeiXin.access_token;
                // Without an app ID no request is sent, and callers get "", which they treat as
                // failure.
                if (PublicVariable.WeiXin.appID == "")
                    return "";
                string ret = HttpGet(Host + "/cgi-bin/token?grant_type=client_credential&appid=" + PublicVariable.WeiXin.appID
                    + "&secret=" + PublicVariable.WeiXin.appsecret);
                // A reply that does not decode to a Hashtable yields "". An error reply without an
                // access_token key also gives "", because Convert.ToString of null is empty.
                Hashtable ht = AcsSystem.APJson.Decode(ret) as Hashtable;
                string token = ht == null ? "" : Convert.ToString(ht["access_token"]);
                // Only a non-empty token replaces the cache and restarts the 7000-second window,
                // so a failed fetch leaves the stored values untouched.
                if (!string.IsNullOrEmpty(token))
                {
                    PublicVariable.WeiXin.access_token = token;
                    tokenTime = DateTime.Now;
                }
                return token ?? "";
            }
        }

        /// <summary>
        /// 网页授权: code 换 {access_token,openid,...} 的 JSON
        /// </summary>
        public static string GetWebAccess_token(string code)
        {
            // Page authorization exchanges the one-time code directly and needs no cached token.
            // The raw JSON is returned unparsed, so the caller reads access_token and openid from
            // it.
            if (string.IsNullOrEmpty(code) || PublicVariable.WeiXin.appID == "")
                return "";
            return HttpGet(Host + "/sns/oauth2/access_token?appid=" + PublicVariable.WeiXin.appID + "&secret="
                + PublicVariable.WeiXin.appsecret + "&code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code");
        }

        /// <summary>
        /// 关注用户信息 JSON
        /// </summary>
        public static string GetUser(string OpenID)
        {
            // Gets or refreshes the shared token first. An empty token means no request is sent.
            string token = GetAccess_token();
            if (token == "")
                return "";
            return HttpGet(Host + "/cgi-bin/user/info?access_token=" + token + "&openid=" + Uri.EscapeDataString(OpenID) + "&lang=zh_CN");
        }

        /// <summary>
        /// 发送模板消息, errcode 为 0 即成功
        /// </summary>
        public static bool PostSendModelToUser(string JsonData)
        {
            // Wraps the token fetch, the POST and the decoding, so any exception, including a
            // timeout, is logged and reported as false.
            try
            {
                string token = GetAccess_token();
                if (token == "")
                    return false;
                string ret = HttpPost(Host + "/cgi-bin/message/template/send?access_token=" + token, JsonData);
                Hashtable ht = AcsSystem.APJson.Decode(ret) as Hashtable;
                // Succeeds only when the reply's errcode reads as "0". A missing errcode converts
                // to "" and so gives false.
                return ht != null && Convert.ToString(ht["errcode"]) == "0";
            }
            catch (Exception ex)
            {
                WebServer.WXLog.SetLog("PostSendModelToUser:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 当前 Unix 时间(秒)
        /// </summary>
        public static long GetCreateTime()
        {
            // Seconds since the Unix epoch in UTC, truncated by the long cast. For example, 1.5
            // seconds past the epoch gives 1.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }

    /// <summary>
    /// 微信关注用户(user/info 接口的字段)
    /// </summary>
    public class WXUser
    {
        public int subscribe { get; set; }
        public string openid { get; set; }
        public string nickname { get; set; }
        public int sex { get; set; }
        public string language { get; set; }
        public string city { get; set; }
        public string province { get; set; }
        public string country { get; set; }
        public string headimgurl { get; set; }
        public long subscribe_time { get; set; }
        public string unionid { get; set; }
        public string remark { get; set; }
    }

    /// <summary>
    /// 公众号事件消息:关注/取消关注 → WXUser 表
    /// </summary>
    public static class EventHandle
    {
        public static void Event(HttpContext context, XmlElement root, string ToUserName, string FromUserName)
        {
            // A missing Event node gives "", which matches neither branch, so only the "success"
            // reply is written.
            XmlNode node = root.SelectSingleNode("Event");
            string ev = node == null ? "" : node.InnerText;
            Hashtable hs = new Hashtable();
            // The sender's OpenID keys every statement below through the @OpenID parameter.
            hs["OpenID"] = FromUserName;
            if (ev == "subscribe")
            {
                WXUser user = null;
                // A failed profile lookup is swallowed so the follower is still recorded, with sex
                // 0 and an empty nickname.
                try { user = WXApi.GetWXUser(FromUserName); } catch (Exception) { }
                hs["Sex"] = user == null ? 0 : user.sex;
                hs["NickName"] = user == null ? "" : (user.nickname ?? "");
                hs["FollowTime"] = DateTime.Now;
                // Deleting first makes a repeated subscribe replace the row instead of adding a
                // second row for the same OpenID.
                WebServer.DBSys.Execute("delete from WXUser where OpenID=@OpenID", hs);
                WebServer.DBSys.Execute("insert into WXUser(OpenID,Sex,NickName,FollowTime) values(@OpenID,@Sex,@NickName,@FollowTime)", hs);
            }
            else if (ev == "unsubscribe")
            {
                WebServer.DBSys.Execute("delete from WXUser where OpenID=@OpenID", hs);
                // Unfollowing also drops the user's rows in BindWXUser, not only the follower row.
                WebServer.DBSys.Execute("delete from BindWXUser where OpenID=@OpenID", hs);
            }
            // Written for every event type, whether it was handled or not.
            context.Response.Write("success");
        }
    }
}
