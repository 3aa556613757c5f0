/*
 * Answers a text message with a passive text reply that echoes what was received and adds a hint.
 * The sender and the content are also logged to TestLog.
 */
using System;
using System.Web;
using System.Xml;

namespace MvcWeiXinAcs
{
    /// <summary>
    /// 公众号文字消息：回复被动文本消息（收到的内容与使用提示）
    /// </summary>
    public static class ContentHandle
    {
        public static void Content(HttpContext context, XmlElement root, string ToUserName, string FromUserName)
        {
            XmlNode node = root.SelectSingleNode("Content");
            string content = node == null ? "" : node.InnerText.Trim();
            WebServer.TestLog.SetLog("ContentHandle:" + FromUserName + ":" + content);
            // Empty content gets the bare word success. Otherwise sender and receiver swap places
            // in the reply, and CreateTime is whole seconds since 1970 UTC.
            string reply = string.IsNullOrEmpty(content) ? "success" : string.Format(
                "<xml><ToUserName><![CDATA[{0}]]></ToUserName><FromUserName><![CDATA[{1}]]></FromUserName><CreateTime>{2}</CreateTime>" +
                "<MsgType><![CDATA[text]]></MsgType><Content><![CDATA[{3}]]></Content></xml>",
                FromUserName, ToUserName, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
                "已收到：" + content + "\n请在菜单中绑定人员后查看刷卡记录。");
            context.Response.Write(reply);
        }
    }
}
