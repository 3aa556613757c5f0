/*
 * Serves the count chart pages and their data calls. Each view action builds the view path from
 * APExternal.currLan plus Folder, so each language has its own copy of the views. The monitoring
 * pages also receive the device-state push port from configuration. Data requests go through Ajax,
 * which loads the session user and power into fields before MethodInvoke dispatches to the named
 * method.
 */
namespace AcsBS
{
    using AcsLanguage;
    using AcsSystem;
    using static AcsSystem.GlobalAPConfig;
    using System.Collections;
    using System.Web.Mvc;
    using AcsBS.BLL;

    /// <summary>
    /// 统计视图类
    /// </summary>
    public class CountChartController : Controller
    {
        /// <summary>
        /// Filled only by Ajax. A data method reached any other way sees the empty string.
        /// </summary>
        private string LoginUserID = "";
        private string WebPower = "";
        public string Folder = "CountChart/";
        private AcsBS.BLL.BLLCountChart bLLCountChart = new BLL.BLLCountChart();
        //统计报表
        public ActionResult OneDayCardCount()
        {
            return View(APExternal.currLan + Folder + "OneDayCardCount.cshtml");
        }
        //实时监控
        public ActionResult RealtimeMonitoringCount()
        {
            base.ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            base.ViewData["title"] = GlobalAPConfig.Title.DataModel.ChartTitle;
            return View(APExternal.currLan + Folder + "RealtimeMonitoringCount.cshtml");
        }
        public ActionResult RealtimeMonitoringCount1()
        {
            base.ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "RealtimeMonitoringCount1.cshtml");
        }
        /// <summary>
        /// Ajax外部接口
        /// </summary>
        public void Ajax()
        {
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);
        }
        /// <summary>
        /// 近30日刷卡统计
        /// </summary>
        public void QueryOneDayCardCount()
        {
            // If the data field does not decode to a hashtable, the call ends with an empty
            // response.
            var hash = APExternal.Decode(Request["data"]) as Hashtable;
            if (hash == null)
            {
                return;
            }
            // Missing keys fall back to "" for key and vfrm, and to 0 for DeptID and JobID.
            var data = bLLCountChart.OneDayCardCount(LoginUserID, APExternal.ToString(hash["key"], ""), APExternal.ToString(hash["vfrm"], ""),APExternal.ToInt(hash["DeptID"],0), APExternal.ToInt(hash["JobID"], 0));
            Response.Write(APExternal.Encode(data));
        }
    }
}
