/*
 * Manages employee strategy records. Page actions render views under the language prefix, and
 * AjaxEmpStrategy hands the requested method name to MethodInvoke, which runs one of the data
 * methods here. Each data method passes a request value to BLLEmpStrategy and writes the result:
 * integers as they are, objects JSON-encoded.
 */
using AcsBS.BLL;
using System.Web;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class EmpStrategyController : Controller
    {
        string LoginUserID = "";
        string WebPower = "";
        public string Folder = "EmpStrategy/";
        AcsBS.BLL.BLLEmpStrategy bllEmpStrategy = new AcsBS.BLL.BLLEmpStrategy();

        /// <summary>
        /// The session user and WebPower are read on each call, just before dispatch.
        /// </summary>
        public string AjaxEmpStrategy()
        {
            this.LoginUserID = APExternal.ToString(base.Session["UserID"], "");//UserID
            this.WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, this.LoginUserID, this.WebPower, base.Request["method"], base.Response, true);
            return "";
        }


        public ActionResult EmpStrategyList()
        {
            return View(APExternal.currLan + Folder + "EmpStrategyList.cshtml");
        }



        public ActionResult AddEmpStrategy()
        {
            return View(APExternal.currLan + Folder + "AddEmpStrategy.cshtml");
        }

        //增加权限
        public void AddOneEmpStrategy()
        {
            // data is passed as the raw request string; the reply is the integer the BLL returns.
            int result = bllEmpStrategy.AddOneEmpStrategy(Request["data"]);
            Response.Write(result);
        }

        //删除权限
        public void DeleteOneEmpStrategy()
        {
            int result = bllEmpStrategy.DeleteOneEmpStrategy(Request["id"]);
            Response.Write(result);
        }

        //查询权限
        public void QueryOneEmpStrategy()
        {
            string result = APExternal.Encode(bllEmpStrategy.QueryOneEmpStrategy(Request["id"]));
            Response.Write(result);
        }

        //查询权限列表
        public void QueryEmpStrategyList()
        {
            string json = APExternal.Encode(bllEmpStrategy.QueryEmpStrategyList(Request["type"]));
            Response.Write(json);
        }
        //查询缓存中的权限列表
        public void QueryCacheEmpStrategyList()
        {
            // Takes the same type filter as QueryEmpStrategyList but reads through
            // QueryCacheEmpStrategyList.
            string json = APExternal.Encode(bllEmpStrategy.QueryCacheEmpStrategyList(Request["type"]));
            Response.Write(json);
        }
    }
}
