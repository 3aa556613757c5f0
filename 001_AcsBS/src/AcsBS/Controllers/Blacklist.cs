/*
 * Renders the blacklist report page, with the view path built from the current language prefix and
 * the Report folder.
 */
using System.Web;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class BlacklistController : Controller
    {
        private string black = "Report/";
        public ActionResult BlacklistInfo()
        {
            return View(APExternal.currLan + this.black + "BlacklistInfo.cshtml");
        }
    }
}
