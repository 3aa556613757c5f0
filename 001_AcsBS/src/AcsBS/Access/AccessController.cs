/*
 * Serves the access-permission pages: every action returns a Razor view whose path joins the
 * current language prefix, the Folder value and a fixed file name, with no model or view data.
 */
using System.Web;
using WebServer;
using WebServer.MemoryTable;
using WebServer.Controller;
using WebServer.Controller.CloudHttp;
using WebServer.DAL;
using System.Net.NetworkInformation;
using AcsSystem;
using System.Web.Script.Serialization;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class AccessController : Controller
    {

        /// <summary>
        /// The trailing slash is needed because view paths are built by plain string concatenation.
        /// </summary>
        public string Folder = "Access/";

        public ActionResult Access()
        {
            return View(APExternal.currLan + Folder + "Access.cshtml");
        }

        public ActionResult EditAccess()
        {
            return View(APExternal.currLan + Folder + "EditAccess.cshtml");
        }

        public ActionResult SelectDoorTZ()
        {
            return View(APExternal.currLan + Folder + "SelectDoorTZ.cshtml");
        }

        public ActionResult SelectLiftDoorTZ()
        {
            return View(APExternal.currLan + Folder + "SelectLiftDoorTZ.cshtml");
        }
    }
}
