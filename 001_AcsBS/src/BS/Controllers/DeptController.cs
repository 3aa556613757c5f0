/*
 * Serves the department pages and their AJAX calls. The two view actions build a view path from
 * the current language prefix and the Dept/ folder. Dept() copies the session's UserID and
 * WebPower into fields and passes them, with the request's method parameter, to
 * MethodInvoke.MInvoke. The remaining actions write DaDept results straight to Response.
 */
using System.Web;
using System.Web.Mvc;
using AcsSystem;

namespace AcsBS.Controllers
{
    public class DeptController : Controller
    {
        #region 视图

        public string Folder = "Dept/";
        #region 视图
        // GET: EditDept
        public ActionResult EditDept()
        {
            return View(APExternal.currLan + Folder + "EditDept.cshtml");
        }
        //查看部门
        public ActionResult DeptView()
        {
            return View(APExternal.currLan + Folder + "DeptView.cshtml");
        }
        #endregion
        #endregion

        #region 定义变量和构造函数
        string LoginUserID = "",WebPower="";
        DaDept daDept = new DaDept();
        #endregion

        #region AJAX

        public string Dept()
        {
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID,WebPower, Request["method"], Response, true);
            return "";
        }
        #endregion

        #region AJAX 方法
        public void GetDeptWAll()
        {
            Response.Write(daDept.GetDeptAll());
        }

        public void GetDepts()
        {
            Response.Write(daDept.GetDepts());
        }
        public void GetDepts_D()
        {
            Response.Write(daDept.GetDepts_D());
        }
        public void SaveDept()
        {
            daDept.SaveDeptartment(Request["data"], Request["removed"]);
            // Reloads the in-memory department table after each save, so later reads return the
            // changed rows.
            WebServer.MemoryTBHandle.tDeptA.QueryData();
        }
        #endregion
    }
}
