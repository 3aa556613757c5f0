/*
 * Maintains event types through AjaxEventType, which dispatches a named method. Each method calls
 * DaEventType and writes its result to the response.
 */
using System.Web;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class EventTypeController : Controller
    {
        string LoginUserID = "";
        string WebPower = "";
        DaEventType daEventType = new DaEventType();
        public string AjaxEventType()
        {
            LoginUserID = APExternal.ToString(base.Session["UserID"], "");//UserID
            WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, base.Request["method"], base.Response, true);
            return "";
        }

        public void QueryEventTypeList()
        {
            Response.Write(daEventType.QueryEventTypeList(""));
        }
        public void UpdateEventType()
        {
            string data = APExternal.ToString(Request["data"], "");
            // With no data, the response body stays empty and the client gets no result value.
            if (!string.IsNullOrEmpty(data))
            {
                Response.Write(daEventType.UpdateEventType(data));
            }
        }

        public void RestoreOneEventType()
        {
            string id = APExternal.ToString(Request["id"], "");
            // Same rule here: a missing id writes nothing.
            if (!string.IsNullOrEmpty(id))
            {
                Response.Write(daEventType.RestoreOneEventType(id));
            }
        }

        public void RestoreAllEventType()
        {
            // Restores every event type in one call; no request parameter is read.
            Response.Write(daEventType.RestoreAllEventType());
        }
    }
}
