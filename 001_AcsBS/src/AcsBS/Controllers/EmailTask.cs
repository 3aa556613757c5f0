/*
 * Manages email tasks. Two page actions load language texts and render views. AjaxEmailTask
 * dispatches named data calls to methods that pass request values to BLLEmailTask and write its
 * result to the response, JSON-encoded when the result is an object.
 */
using System.Web;
using System.Web.Mvc;
using AcsBS.BLL;
using AcsBS.Controllers;




namespace AcsBS.Controllers
{
    /**
 * 功能介绍:邮件管理
 * */
    public class EmailTaskController : BaseController//方法调用,页面渲染 
    {
        string LoginUserID = "";
        string WebPower = "";
        public string Folder = "EmailTask/";
        /// <summary>
        /// A new BLL instance is created with each controller instance, which MVC creates for each
        /// request.
        /// </summary>
        AcsBS.BLL.BLLEmailTask bllEmailTask = new AcsBS.BLL.BLLEmailTask();
        public string AjaxEmailTask()
        {
            this.LoginUserID = APExternal.ToString(base.Session["UserID"], "");//UserID
            WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, this.LoginUserID, this.WebPower, base.Request["method"], base.Response, true);
            return "";
        }

        public ActionResult ESDEmailTaskList()
        {
            // Must be called directly from the action, because LoadLan reads the caller's method
            // name.
            LoadLan();
            return View(APExternal.currLan + Folder + "ESDEmailTaskList.cshtml");
        }

        public ActionResult ESDAddEmailTask()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "ESDAddEmailTask.cshtml");
        }

        //增加邮件任务
        public void AddOneEmailTask()
        {
            int result = bllEmailTask.AddOneEmailTask(Request["data"]);
            Response.Write(result);
        }

        //删除邮件任务
        public void DeleteOneEmailTask()
        {
            int result = bllEmailTask.DeleteOneEmailTask(Request["id"]);
            Response.Write(result);
        }
        //查询一个邮件任务
        public void QueryOneEmailTask()
        {
            string result = APExternal.Encode(bllEmailTask.QueryOneEmailTask(Request["id"]));
            Response.Write(result);
        }
        //查询分页列表
        public void QueryEmailTaskList()
        {
            string json = APExternal.Encode(bllEmailTask.QueryEmailTaskList(Request["type"]));
            Response.Write(json); 
        }
        //测试发送
        public void TestSend()
        {
             // The reply is 1 whenever TestSend returns, whatever the sending did; an exception
             // escapes instead of producing a reply.
             bllEmailTask.TestSend(Request["id"]);
            Response.Write(1);

        }
    }
}
