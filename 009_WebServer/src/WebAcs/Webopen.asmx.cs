/*
 * Exposes two SOAP web methods for door control. OpenDoor checks the caller's key against the
 * "Secretkey" application-state value, then asks the service's mediator to open the door at the
 * given controller and address and turns its string reply into 1 or 0. IsOpenPassword reports 1
 * only when the "IsOpenPassword" application-state value is exactly "1".
 */
using AcsSystem;
using System;
using System.Web;
using System.Web.Services;
using WebServer;

namespace WebAcs
{
    /// <summary>
    /// 门禁通用接口，开门，按键控制门
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class Webopen : System.Web.Services.WebService
    {
        /// <summary>
        /// 开门
        /// </summary>
        /// <param name="Serial">控制器序列号</param>
        /// <param name="address">控制器地址</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        [WebMethod]
        public int OpenDoor(string Serial,string address,string key)
        {
            string acckey = Application.Get("Secretkey").ToString();

            // A wrong key returns 0, the same value as a failed open, so callers cannot tell the
            // two apart.
            if (acckey != key)
                return 0;

            bool ret = false;
            if (new WebServer.Service().GetMediator()!=null)
            {
                // Convert.ToByte accepts only 0 to 255; for example "300" raises OverflowException
                // and "abc" raises FormatException, neither of which is caught here.
                byte intAddress = Convert.ToByte(address);
                if (!string.IsNullOrEmpty(Serial))
                {                 
                    string strData = new WebServer.Service().GetMediator().OpenDoor(Serial, "", intAddress);
                    ret = APExternal.ToBoolean(strData);
                }
            }
            // Returns 0 when there is no mediator, when Serial is null or empty, or when the reply
            // does not convert to true.
            if (ret)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// 按键是否开启了暗码
        /// </summary>
        /// <returns>0:未开启，1：开启</returns>
        [WebMethod]
        public int IsOpenPassword()
        {
            string acckey = Application.Get("IsOpenPassword").ToString();
            // Any other stored value, such as "0" or "true", gives 0.
            int value = 0;
            if (acckey == "1")
                value = 1;

            return value;
        }

    }
}
