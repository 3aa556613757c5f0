/*
 * Queries an SMS gateway over HTTP for the remaining message count or to send a test message,
 * taking the gateway URL and account from appSettings. Both public calls go through Call, which
 * returns null when no URL is configured or the request fails. Each caller maps that null to its
 * own fallback value.
 */
using System;
using System.Configuration;
using System.Net;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// 短信网关：剩余条数与测试短信。网关地址 appSettings "SmsUrl"（GET {SmsUrl}?action=num|test&amp;user=&amp;pwd=），
    /// 帐号 "SmsUser"/"SmsPassword"（构造参数为空时取配置）。未配置网关时剩余 0 条、测试失败
    /// </summary>
    public class TAPSms
    {
        private readonly string user;
        private readonly string password;

        public TAPSms(string _user, string _password)
        {
            // Only null falls back to the configuration, and an empty string is kept as given. For
            // example, new TAPSms("", null) uses an empty user and the configured password.
            user = _user ?? ConfigurationManager.AppSettings["SmsUser"] ?? "";
            password = _password ?? ConfigurationManager.AppSettings["SmsPassword"] ?? "";
        }

        /// <summary>
        /// 剩余短信条数
        /// </summary>
        public string GetSmsNum()
        {
            string ret = Call("num");
            return ret == null ? "0" : ret;
        }

        /// <summary>
        /// 发测试短信，返回网关应答，失败为 "false"
        /// </summary>
        public string GetMSMTest()
        {
            string ret = Call("test");
            return ret == null ? "false" : ret;
        }

        private string Call(string action)
        {
            string url = ConfigurationManager.AppSettings["SmsUrl"];
            if (string.IsNullOrEmpty(url)) return null;
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    // Appends with & when the configured URL already has a query and with ?
                    // otherwise. The credentials are escaped; the action comes from the fixed
                    // strings in the callers.
                    return wc.DownloadString(url + (url.Contains("?") ? "&" : "?") + "action=" + action +
                        "&user=" + Uri.EscapeDataString(user) + "&pwd=" + Uri.EscapeDataString(password));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the action name and turned into null, so the public
                // methods return their fallback instead of throwing.
                WebSocketLog.SetLog("TAPSms." + action + ":" + ex.Message);
                return null;
            }
        }
    }
}
