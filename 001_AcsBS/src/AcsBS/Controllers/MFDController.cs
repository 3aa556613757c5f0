/*
 * Renders the controller add/edit page from the hardware views folder under the current language
 * prefix.
 */
using System.Web;
using System.Web.Mvc;
using AcsBS.Controllers;
using AcsBS.BLL;

namespace AcsBS.Controllers
{
    public class MFDController : Controller
    {
        public string Folder = "MFD/Hardware/";

        //增加/编辑控制器 异常处理  2020年7月2日
        public ActionResult EditControllerA()
        {
            return View(APExternal.currLan + Folder + "EditControllerA.cshtml");
        }
    }
}
