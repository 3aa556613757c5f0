/*
 * Manages LED display configurations and their labels. Page actions render views, and Ajax
 * dispatches named data methods that call BLLLedConfig. Those methods encode objects with
 * AcsSystem.APJson and write booleans as 1 or 0. Deleting a configuration also reloads the
 * in-memory LedConfigLabel table and rebinds devices through LedSendTask.
 */
using System;
using System.Web;
using System.Web.Mvc;
using AcsBS.BLL;
using WebServer.MemoryTable;

namespace AcsBS.Controllers
{
    public class LedConfigController : Controller
    {
        public string Folder = "LedConfig/";
        string LoginUserID = "";
        string WebPower = "";
        BLLLedConfig bll = new BLLLedConfig();
        #region 渲染页面
        public ActionResult LedConfigList()
        {
            return View(APExternal.currLan + Folder + "LedConfigList.cshtml");
        }
        public ActionResult EditLedConfigList()
        {
            return View(APExternal.currLan + Folder + "EditLedConfigList.cshtml");
        }
        public ActionResult EditLedConfigLabel()
        {
            return View(APExternal.currLan + Folder + "EditLedConfigLabel.cshtml");
        }

        public ActionResult EditOneLedConfigLabel()
        {
            return View(APExternal.currLan + Folder + "EditOneLedConfigLabel.cshtml");
        }

        #endregion



        #region 数据处理
        /// <summary>
        /// The session user and WebPower are read on every call and passed to MInvoke with the
        /// method name.
        /// </summary>
        public string Ajax()
        {
            this.LoginUserID = APExternal.ToString(base.Session["UserID"], "");
            this.WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, this.LoginUserID, this.WebPower, base.Request["method"], base.Response, true);
            return "";
        }

        /// <summary>
        /// 查询所有LED配置,[{}]
        /// </summary>
        public void QueryAllLedConfig()
        {
            string result = AcsSystem.APJson.Encode(bll.QueryAllLedConfig());
            Response.Write(result);
        }

        /// <summary>
        /// 查询单个LED配置
        /// </summary>
        public void QueryOneLedConfig()
        {
            // A missing or non-numeric id becomes 0, which goes to the BLL unchanged.
            int id = APExternal.ToInt(Request["id"], 0);
            string result = AcsSystem.APJson.Encode(bll.QueryOneLedConfig(id));
            Response.Write(result);
        }

        /// <summary>
        /// 添加LED配置
        /// </summary>
        public void AddLedConfig()
        {
            string data = APExternal.ToString(Request["data"], "");
            // A true result is written as 1 and false as 0.
            Response.Write(bll.AddLedConfig(data) == true ? 1 : 0);
        }

        /// <summary>
        /// 删除LED配置
        /// </summary>
        public void DeleteLedConfig()
        {
            int id = APExternal.ToInt(Request["id"], 0);
            // After the delete, the LedConfigLabel memory table re-runs QueryData and then
            // BindDevice runs, both whatever the delete returned. The cast requires that table to
            // be a MemoryTask.
            Response.Write((bll.DeleteLedConfig(id) == true ? 1 : 0));
            ((MemoryTask)WebServer.MemoryTBHandle.LedConfigLabel).QueryData();
            global::BLL.LedSendTask.BindDevice();
        }

        /// <summary>
        /// 查询单个LED配置的标签
        /// </summary>
        public void QueryLedConfigLabel()
        {
            int id = APExternal.ToInt(Request["id"], 0);
            string result = AcsSystem.APJson.Encode(bll.QueryLedConfigLabel(id));
            Response.Write(result);
        }

        /// <summary>
        /// 新增/修改LED配置的标签
        /// </summary>
        public void AddLedConfigLabel()
        {
            string data = APExternal.ToString(Request["data"], "");
            // The reply is 1 when the BLL returns true and 0 otherwise; unlike the delete, no
            // memory reload follows.
            Response.Write((bll.AddLedConfigLabel(data) == true ? 1 : 0));
        }

        /// <summary>
        /// 查询单个LED配置的标签
        /// </summary>
        public void QueryLedConfigOneLabel()
        {
            int id = APExternal.ToInt(Request["id"], 0);
            String MapOID = APExternal.ToString(Request["MapOID"], "");
            // Uses the overload of QueryLedConfigLabel that also takes MapOID, which defaults to
            // an empty string.
            Response.Write(AcsSystem.APJson.Encode(bll.QueryLedConfigLabel(id, MapOID)));
        }

        #endregion

    }
}
