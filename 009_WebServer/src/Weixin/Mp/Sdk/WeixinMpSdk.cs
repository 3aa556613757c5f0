// Stands in for Weixin.Mp.Sdk (WeChat official-account SDK, not on NuGet): the members TAPWeiXin uses, as a small
// client of the WeChat MP HTTP API (cgi-bin/token, user/get, user/info, media/upload, message/custom/send).
// The domain classes User/AttentionsData are in WeixinDomain.cs. Base address: MpClient.ApiBase.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Text;
using Weixin.Mp.Sdk.Domain;
using Weixin.Mp.Sdk.Request;
using Weixin.Mp.Sdk.Response;

namespace Weixin.Mp.Sdk
{
    /// <summary>
    /// 微信公众平台接口客户端
    /// </summary>
    public class MpClient
    {
        /// <summary>
        /// 接口根地址
        /// </summary>
        public static string ApiBase = "https://api.weixin.qq.com/cgi-bin/";

        /// <summary>
        /// Issues a GET to ApiBase plus path and reads the reply as UTF-8. Network failures, and
        /// replies that are not a JSON object, throw; Call turns that into an error response.
        /// </summary>
        internal static JObject Get(string path)
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                return JObject.Parse(wc.DownloadString(ApiBase + path));
        }

        /// <summary>
        /// Serializes body with Json.NET and posts it as application/json; the reply is parsed as a
        /// JSON object.
        /// </summary>
        internal static JObject PostJson(string path, object body)
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JObject.Parse(wc.UploadString(ApiBase + path, JsonConvert.SerializeObject(body)));
            }
        }

        /// <summary>
        /// Posts the file as a multipart form upload, which WebClient.UploadFile does by default,
        /// and decodes the reply bytes as UTF-8 before parsing.
        /// </summary>
        internal static JObject PostFile(string path, string file)
        {
            using (var wc = new WebClient())
                return JObject.Parse(Encoding.UTF8.GetString(wc.UploadFile(ApiBase + path, file)));
        }

        /// <summary>
        /// 调用接口；网络或格式错误变成 IsError 的回应
        /// </summary>
        internal static T Call<T>(Func<JObject> call, Action<T, JObject> fill) where T : MpResponse, new()
        {
            // Call creates every response here, so callers always get a non-null result and check
            // IsError.
            T r = new T();
            try
            {
                JObject j = call();
                // A missing errcode counts as success. A non-zero one becomes ErrInfo with that
                // code and errmsg, or empty when errmsg is absent, and fill is skipped.
                int code = j["errcode"] == null ? 0 : (int)j["errcode"];
                if (code != 0)
                    r.ErrInfo = new ErrInfo { ErrCode = code, ErrMsg = (string)j["errmsg"] ?? "" };
                else
                    fill(r, j);
            }
            catch (Exception ex)
            {
                // Exceptions from the request, from parsing or from fill all map to ErrCode -1
                // with the exception message; fields that fill set before it threw stay set.
                r.ErrInfo = new ErrInfo { ErrCode = -1, ErrMsg = ex.Message };
            }
            return r;
        }

        public AccessTokenGetResponse Execute(AccessTokenGetRequest req)
        {
            // AppID and secret are URL-escaped, with null treated as empty; ExpiresIn is 0 when
            // expires_in is absent.
            return Call<AccessTokenGetResponse>(() => Get("token?grant_type=client_credential&appid=" + Uri.EscapeDataString(req.AppIdInfo.AppID ?? "")
                + "&secret=" + Uri.EscapeDataString(req.AppIdInfo.AppSecret ?? "")),
                (r, j) => r.AccessToken = new AccessTokenInfo { AccessToken = (string)j["access_token"], ExpiresIn = (int?)j["expires_in"] ?? 0 });
        }

        public GetAttentionsResponse Execute(GetAttentionsRequest req)
        {
            // The token and next_openid are appended without escaping. The whole reply maps onto
            // Attentions because its property names match the JSON keys.
            return Call<GetAttentionsResponse>(() => Get("user/get?access_token=" + req.AccessToken + "&next_openid=" + (req.NextOpenId ?? "")),
                (r, j) => r.Attentions = j.ToObject<Attentions>());
        }

        public GetUserInfoResponse Execute(GetUserInfoRequest req)
        {
            // Profile text is requested in zh_CN. Absent subscribe, sex or subscribe_time read as
            // 0, and absent strings read as null.
            return Call<GetUserInfoResponse>(() => Get("user/info?access_token=" + req.AccessToken + "&openid=" + req.OpenId + "&lang=zh_CN"),
                (r, j) => r.UserInfo = new User
                {
                    Subscribe = (int?)j["subscribe"] ?? 0,
                    OpenId = (string)j["openid"],
                    NickName = (string)j["nickname"],
                    Sex = (int?)j["sex"] ?? 0,
                    Language = (string)j["language"],
                    City = (string)j["city"],
                    Province = (string)j["province"],
                    Country = (string)j["country"],
                    HeadImgUrl = (string)j["headimgurl"],
                    SubscribeTime = (long?)j["subscribe_time"] ?? 0,
                    Remark = (string)j["remark"],
                });
        }
    }

    /// <summary>
    /// 客服消息发送
    /// </summary>
    public static class MessageHandler
    {
        /// <summary>
        /// 发送客服文本消息
        /// </summary>
        public static MpResponse SendCustomMessage(string accessToken, TextCustomMessage msg)
        {
            // The body is built from ToUser and Content, with MsgType falling back to text when
            // null. The success reply carries no data, so fill does nothing.
            return MpClient.Call<MpResponse>(() => MpClient.PostJson("message/custom/send?access_token=" + accessToken,
                new { touser = msg.ToUser, msgtype = msg.MsgType ?? "text", text = new { content = msg.Content } }), (r, j) => { });
        }

        /// <summary>
        /// 上传图片为临时素材后发送客服图片消息
        /// </summary>
        public static MpResponse SendImageCustomMessage(string accessToken, string openid, string imgfile)
        {
            // Set by the upload's fill callback, which runs only when the upload succeeded.
            string mediaId = null;
            MpResponse up = MpClient.Call<MpResponse>(() => MpClient.PostFile("media/upload?access_token=" + accessToken + "&type=image", imgfile),
                (r, j) => mediaId = (string)j["media_id"]);
            // An upload error is returned as it is, and no message is sent.
            if (up.IsError) return up;
            // The media_id from the upload goes to openid as an image message.
            return MpClient.Call<MpResponse>(() => MpClient.PostJson("message/custom/send?access_token=" + accessToken,
                new { touser = openid, msgtype = "image", image = new { media_id = mediaId } }), (r, j) => { });
        }
    }
}

namespace Weixin.Mp.Sdk.Domain
{
    /// <summary>
    /// 公众号 AppID / AppSecret
    /// </summary>
    public class AppIdInfo
    {
        public string AppID { get; set; }
        public string AppSecret { get; set; }
    }

    /// <summary>
    /// access_token 及有效秒数
    /// </summary>
    public class AccessTokenInfo
    {
        public string AccessToken { get; set; }
        /// <summary>
        /// Lifetime in seconds as returned by the token call.
        /// </summary>
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// 关注者列表 (user/get)
    /// </summary>
    public class Attentions
    {
        public int total { get; set; }
        public int count { get; set; }
        public AttentionsData data { get; set; } = new AttentionsData();
        public string next_openid { get; set; }
    }

    /// <summary>
    /// 接口错误
    /// </summary>
    public class ErrInfo
    {
        public int ErrCode { get; set; }
        public string ErrMsg { get; set; }
    }

    /// <summary>
    /// 客服文本消息
    /// </summary>
    public class TextCustomMessage
    {
        public string AccessToken { get; set; }
        public string ToUser { get; set; }
        /// <summary>
        /// Defaults to text; SendCustomMessage also substitutes text when this is null.
        /// </summary>
        public string MsgType { get; set; } = "text";
        public string Content { get; set; }
    }
}

namespace Weixin.Mp.Sdk.Request
{
    public class AccessTokenGetRequest
    {
        public AppIdInfo AppIdInfo { get; set; }
    }

    public class GetAttentionsRequest
    {
        public string AccessToken { get; set; }
        public string NextOpenId { get; set; }
    }

    public class GetUserInfoRequest
    {
        public string AccessToken { get; set; }
        public string OpenId { get; set; }
    }
}

namespace Weixin.Mp.Sdk.Response
{
    /// <summary>
    /// 接口回应：ErrInfo 不为空即出错
    /// </summary>
    public class MpResponse
    {
        public ErrInfo ErrInfo { get; set; }
        /// <summary>
        /// Success means ErrInfo is absent; Call sets it on API errors and on exceptions.
        /// </summary>
        public bool IsError => ErrInfo != null;
    }

    public class AccessTokenGetResponse : MpResponse
    {
        public AccessTokenInfo AccessToken { get; set; }
    }

    public class GetAttentionsResponse : MpResponse
    {
        public Attentions Attentions { get; set; }
    }

    public class GetUserInfoResponse : MpResponse
    {
        public User UserInfo { get; set; }
    }
}
