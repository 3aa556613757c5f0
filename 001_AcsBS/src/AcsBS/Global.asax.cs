using System;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using AcsLanguage;
using AcsSystem;
using WebServer;

namespace AcsBS
{
    /// <summary>
    /// 网站入口: 路由、语言与配置、WebServer 核心(Mediator)及后台任务
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        /// <summary>
        /// Every step goes through Run, so a failing step is logged and the later steps still
        /// start. Areas and Web API routes are registered before FilterConfig and RouteConfig.
        /// </summary>
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();
            // Web API 路由要在 MVC 路由之前(设备回调 api/AcsFaceDataApi/GetDataKS 等)
            RouteTable.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional });
            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // 语言与界面配置
            Run("LoadIni", () =>
            {
                // An empty configured language falls back to zh-CN. The same value picks the ini
                // and the view folder, for example "en-US" gives "~/en-US/Views/".
                string lan = GlobalAPConfig.Lan.DataModel.Lan;
                if (string.IsNullOrEmpty(lan))
                    lan = "zh-CN";
                ChangeLang.LoadIni(lan);
                APExternal.currLan = "~/" + lan + "/Views/";
            });
            // Only an IsESD value of exactly 1 gives the "ESD/" prefix. Any other value gives an
            // empty string.
            Run("IsESD", () => APExternal.IsESD = GlobalAPConfig.IsESD.DataModel.IsESD == 1 ? "ESD/" : "");
            Run("LoadCustomizedUiPath", APExternal.LoadCustomizedUiPath);

            // WebServer 核心与缓存
            Run("Mediator", () => Mediator.CreateSingleInstance());
            // These run after Mediator.CreateSingleInstance, but a failed Mediator step does not
            // stop them; each is attempted regardless.
            Run("MemoryTBHandle", () => MemoryTBHandle.Load());
            Run("MapCountHandble.LoadData", MapCountHandble.LoadData);
            // 控制器监听(Mediator 的驱动已设收发事件, 这里只确保按配置启动)
            Run("APTcpClient", () => APTcpClient.Start(GlobalAPConfig.Server.DataModel.Server, GlobalAPConfig.Server.DataModel.Port));

            // 没有其它调用方的加载与后台任务: 各任务按自己的配置节点决定是否运行
            Run("InterfaceDataHandle.SetKeyList", UploadEvent.InterfaceDataHandle.SetKeyList);
            Run("Dog.Start", WebServer.FaceCallBack.Dog.Start);
            Run("RealTimeMonitoringData.Load", WebServer.ExternalData.RealTimeMonitoringData.Load);
            Run("RealTimeMonitoringData.StartTaskReload", () => WebServer.ExternalData.RealTimeMonitoringData.StartTaskReload(false));
            Run("BackupDBtask", () => WebServer.ExternalData.BackupDBtask.StartBackup(false));
            Run("UploadManager.Load", UploadEvent.UploadManager.Load);
            Run("CardEventRecordHandle", WebServer.CardEventRecord.CardEventRecordHandle.Start);
            Run("DAEventBatchAdd.Load", WebServer.DAL.DAEventBatchAdd.Load);
            Run("AcsTimeSystemHandle.Load", WebServer.HttpCard.Acs.AcsTimeSystemHandle.Load);
            Run("HttpAcsFilter.Load", HttpAcsFilter.Load);
            Run("UploadDeviceStatusTask", WebServer.BaseTask.UploadDeviceStatusTask.Start);
            Run("CardTimesNowClearTask", WebServer.BaseTask.CardTimesNowClearTask.Start);
            Run("AutomaticKQCalculationTask", WebServer.BaseTask.AutomaticKQCalculationTask.Start);
            Run("CacheEmpUpdateTask", WebServer.BaseTask.CacheEmpUpdateTask.Start);
            Run("DropDetectionTask", DropDetectionTask.Start);
            Run("DeleteOverduePullCmdTask", DeleteOverduePullCmdTask.Start);
            Run("CustomizedAcsVerification2Task", WebServer.BaseTask.CustomizedTask.CustomizedAcsVerification2Task.Start);
            Run("CH_AutomaticLogOutTask", WebServer.BaseTask.CH_AutomaticLogOutTask.Start);
            Run("ESDTask", WebServer.BaseTask.ESDTask.Start);
            Run("ScheduledClearVisitorTask", WebServer.BaseTask.ScheduledClearVisitorTask.StartTask);
            Run("MapDataToLedTask", MapDataToLedTask.Start);
            Run("LedSendTask.BindDevice", global::BLL.LedSendTask.BindDevice);
            Run("DeviceWebSocketHandle.Init", DeviceWebSocket.DeviceWebSocketHandle.Init);
            Run("HubHandle.Load", AcsBS.BLL.SignalR.HubHandle.Load);
        }

        protected void Application_End()
        {
            // The listener is stopped at shutdown through Run, so a failure here is only logged.
            Run("APTcpClient.Stop", APTcpClient.Stop);
        }

        /// <summary>
        /// 启动步骤: 出错只记日志, 不影响其它步骤
        /// </summary>
        private static void Run(string name, Action step)
        {
            try
            {
                step();
            }
            catch (Exception ex)
            {
                // The logger call has its own try, so a failing logger cannot break the remaining
                // startup steps.
                try { WebServerLog.SetLog("Application_Start " + name + ":" + ex.Message); } catch { }
            }
        }
    }
}
