/*
 * Handles AJAX report calls: AjaxReport passes the session user ID, web power and the request's
 * method name to MethodInvoke.MInvoke. The card-event methods write DaEvent's result for an ID or
 * a timestamp to the response.
 */
using System.Web;
using System.Web.Mvc;

using AcsSystem;
using WebServer.DAL;

namespace AcsBS.Controllers
{
    public class AjaxReportController : Controller
    {
        string LoginUserID = "";
        string WebPower = "";

        DaReport daReport = new DaReport();
        DaEvent daEvent = new DaEvent();
        DaVideo daVideo = new DaVideo();

        public string AjaxReport()
        {
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);

            return "";
        }

        /// <summary>
        /// 一卡通事件查询
        /// </summary>
        public void SearchCardEvent()
        {
            // Writes an empty body whatever the request contains; no query is made here.
            Response.Write("");
        }

        public void GetCardEvent()
        {
            string jsonStr = daEvent.GetCardEvent(Request["id"]);
            Response.Write(jsonStr);
        }

        public void GetCardEventSaveTimeStamp()
        {
            string jsonStr = daEvent.GetCardEventTimeStamp(Request["TimeStamp"]);
            Response.Write(jsonStr);
        }

    }
}
