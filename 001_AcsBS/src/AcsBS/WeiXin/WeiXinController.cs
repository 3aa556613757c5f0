/*
 * Answers WeChat callbacks as plain text. A GET, matched case-insensitively, goes to
 * WXApi.ValidateUrl, and any other HTTP method goes to WXApi.HandleMsg.
 */
using System;
using System.Web.Mvc;
using MvcWeiXinAcs;

namespace AcsBS.Controllers
{
    public class WeiXinController : Controller
    {
        public void ProcessRequest()
        {
            Response.ContentType = "text/plain";

            /*************处理消息开始**************/
            //根据消息类型生成回复消息
            if (Request.HttpMethod.ToLower().Equals("get"))
            {
                WXApi.ValidateUrl();
            }
            else
            {
                WXApi.HandleMsg();
            }
            /*************处理消息结束**************/
        }
    }
}
