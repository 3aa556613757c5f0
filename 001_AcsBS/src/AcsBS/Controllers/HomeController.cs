/*
 * Serves the login page and checks posted credentials through DaLogin. On success, it stores the
 * user's id, web power, name and map id in Session. Logout clears that session and sends the user
 * back to the login page.
 */
using System.Collections;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    /// <summary>
    /// 登录/退出(默认路由 Home/Login); 登录成功写 Session UserID/WebPower/UserName/MapID
    /// </summary>
    public class HomeController : Controller
    {
        private DaLogin daLogin = new DaLogin();

        /// <summary>
        /// 登录页
        /// </summary>
        [HttpGet]
        public ActionResult Login()
        {
            // The view path is prefixed with the current language folder.
            return View(APExternal.currLan + "Home/Login.cshtml");
        }

        /// <summary>
        /// 登录: UserCode, Password[, isLoginKeep]; 返回 JSON {error(0 成功),message,...}
        /// </summary>
        [HttpPost]
        [ActionName("Login")]
        public string LoginPost()
        {
            // Both UserCode/Password and the lower-case username/password field names are
            // accepted, and the first form takes precedence.
            string code = APExternal.ToString(Request["UserCode"] ?? Request["username"], "");
            string pwd = APExternal.ToString(Request["Password"] ?? Request["password"], "");
            bool keep = APExternal.ToBoolean(Request["isLoginKeep"]);
            Hashtable ret = daLogin.GetLogin(code, pwd, keep);
            // Session is written only when the result's error converts to 0. A missing error uses
            // -1 as the fallback, which counts as a failure.
            if (ret != null && APExternal.ToInt(ret["error"], -1) == 0)
            {
                Session["UserID"] = APExternal.ToString(ret["UserID"], "");
                // Power and map id are set to "0" when the login result does not supply them.
                Session["WebPower"] = APExternal.ToString(ret["WebPower"], "0");
                Session["UserName"] = APExternal.ToString(ret["UserName"], "");
                Session["MapID"] = APExternal.ToString(ret["MapID"], "0");
            }
            // The login result is returned as JSON whether or not it succeeded, so the client
            // reads error and message itself. A null result is encoded as an empty object.
            return APExternal.Encode(ret ?? new Hashtable());
        }

        /// <summary>
        /// 退出: 清 Session, 回登录页
        /// </summary>
        public ActionResult Logout()
        {
            Session.Clear();
            // Clear removes the stored values right away, and Abandon also ends the session
            // itself.
            Session.Abandon();
            return RedirectToAction("Login");
        }
    }
}
