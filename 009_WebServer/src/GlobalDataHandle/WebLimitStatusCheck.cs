/*
 * Decides whether the web service may be used. It refuses, and logs why, only when the use-time
 * limit setting is "1" and Dog.GetDogVerification fails. An exception is logged and allows use.
 */
using AcsSystem;
using System;
using WebServer.DAL;
using WebServer.FaceCallBack;
using WebServer.HttpCard.Model;

namespace WebServer.GlobalDataHandle
{
    public class WebLimitStatusCheck
    {
        public static bool GetWebLimitStatusCheck()
        {
            try
            {
                bool flag=Dog.GetDogVerification();
                if (GlobalAPConfig.limitWebUserTime.DataModel.isLimit == "1" && !flag)
                {//已禁止
                    BaseLog.SetLog("软件开启了使用时长限制，但加密狗已过期或未验证，限制使用！");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                BaseLog.SetLog("WebLimitStatusCheck.cs:"+ex.ToString());
                return true;
            }
        }
    }
}
