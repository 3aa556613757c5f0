/*
 * Holds the WeChat official-account settings in static fields. The four configured values are read
 * from appSettings once, when the nested class is first used, and a missing key gives "".
 * access_token and jsapi_ticket start empty and are filled at runtime.
 */
using System.Configuration;

namespace MvcWeiXinAcs
{
    /// <summary>
    /// 公共变量
    /// </summary>
    public static class PublicVariable
    {
        /// <summary>
        /// 微信公众号参数（appSettings WX.appID / WX.appsecret / WX.template_id1(入侵报警) / WX.template_id2(访客到访)；jsapi_ticket 运行时获取后写入）
        /// </summary>
        public static class WeiXin
        {
            public static string appID = ConfigurationManager.AppSettings["WX.appID"] ?? "";
            public static string appsecret = ConfigurationManager.AppSettings["WX.appsecret"] ?? "";
            public static string template_id1 = ConfigurationManager.AppSettings["WX.template_id1"] ?? "";
            public static string template_id2 = ConfigurationManager.AppSettings["WX.template_id2"] ?? "";
            /// <summary>
            /// Writable static state shared by every caller in the process, so whatever one request
            /// stores here is what all later readers see.
            /// </summary>
            public static string access_token = "";
            public static string jsapi_ticket = "";
        }
    }
}
