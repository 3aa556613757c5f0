/*
 * Serves the event and alarm pages and two data endpoints. Each page action calls LoadLan first
 * and returns a view whose path is APExternal.currLan, then the Event/ folder, then the file name.
 * The live-event pages also get the voice switch and event push port from the global config
 * through ViewData, and the log and UI message pages get the device state push port. The two Get
 * methods pass query values to the shared DaEvent and write its result straight to the response.
 */
using System.Web;
using System.Web.Mvc;
using AcsBS.BLL.BLLImportExcel.Export;

namespace AcsBS.Controllers
{
    public class EventController : BaseController
    {
        private string Folder = "Event/";
        private DaEvent daEvent = new DaEvent();
        public ActionResult LiveEvent()
        {
            LoadLan();
            // Both live-event pages read VoiceOpen and EventPushPort from the same config entries,
            // so the two views get identical settings.
            ViewData["VoiceOpen"] = AcsSystem.GlobalAPConfig.Wv.DataModel.VoiceOpen;
            ViewData["EventPushPort"]= AcsSystem.GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + Folder + "LiveEvent.cshtml");
        }
        public ActionResult LiveEvent2()
        {
            LoadLan();
            ViewData["VoiceOpen"] = AcsSystem.GlobalAPConfig.Wv.DataModel.VoiceOpen;
            ViewData["EventPushPort"] = AcsSystem.GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + Folder + "LiveEvent2.cshtml");
        }

        public ActionResult ShowEvnetInfo()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "ShowEvnetInfo.cshtml");
        }

        public ActionResult ShowAlarmInfo()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "ShowAlarmInfo.cshtml");
        }
        public ActionResult ShowLog()
        {
            LoadLan();
            ViewData["DeviceStatePushPort"] = AcsSystem.GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "ShowLog.cshtml");
        }
        public ActionResult ShowUIMessage()
        {
            LoadLan();
            ViewData["DeviceStatePushPort"] = AcsSystem.GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "ShowUIMessage.cshtml");
        }
        public string GetAlarmEvent()
        {
            // The reply body is whatever DaEvent returns for id, PhotoFileName and EventTime; the
            // empty string returned afterwards adds nothing to it.
            Response.Write(daEvent.GetAlarmEvent(Request["id"],Request["PhotoFileName"], Request["EventTime"]));
            return "";
        }
		public string GetAlarmEventSaveTimeStamp()
        {
            // Only the TimeStamp value is passed on, and the result is written unchanged.
            Response.Write(daEvent.GetAlarmEventSaveTimeStamp(Request["TimeStamp"]));
            return "";
        }
    }
}
