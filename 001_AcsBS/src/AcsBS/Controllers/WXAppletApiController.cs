/*
 * Receives JSON posts from the applet client. Each body is logged, routed through
 * FunctionRoute.Post2, and the result is returned as UTF-8 JSON; the reply is "-1" when anything
 * fails.
 */
using System;

using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using UploadEvent;
namespace AcsBS.Controllers
{
    public class WXAppletApiController : ApiController
    {
        static string guid = "";
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetData()
        {
            try
            {
                byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                //转utf8格式
                string content = Encoding.GetEncoding("utf-8").GetString(arrRequest);

                if (content != null)
                {
                    // The raw body is logged before routing, so it is kept even when routing
                    // fails.
                    WXLog.SetLog(content);
                    //将传来的json字符串解析
                    string result = WebServer.WXApplet.FunctionRoute.Post2(content);
                    // Post2 receives the whole body, and its return value is sent back unchanged.
                    return GetHttpResponseMessage(result);
                }
                else
                {
                    return GetHttpResponseMessage("-1,未提供参数");
                }
            }
            catch (Exception)
            {
                return GetHttpResponseMessage("-1");
            }
        }
        /// <summary>
        /// 返回给客户端的数据进行json封装
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private System.Net.Http.HttpResponseMessage GetHttpResponseMessage(string json)
        {
            try
            {
                // The response is always 200 OK labelled application/json in UTF-8; on failure it
                // is retried with "-1".
                System.Net.Http.HttpResponseMessage message = Request.CreateResponse(System.Net.HttpStatusCode.OK);
                message.StatusCode = System.Net.HttpStatusCode.OK;

                message.Content = new System.Net.Http.StringContent(json, Encoding.GetEncoding("utf-8"), "application/json");

                return message;
            }
            catch
            {
                return GetHttpResponseMessage("-1");
            }
        }
    }
}
