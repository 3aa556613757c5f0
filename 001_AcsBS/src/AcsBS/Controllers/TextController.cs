/*
 * Writes the ControllerTy entries of the global text configuration to the response as JSON.
 */
using AcsBS.BLL;
using System.Web;
using System.Web.Mvc;
using WebServer;


namespace AcsBS.Controllers
{
    public class TextController : Controller
    {
        public string Folder = "Text/";

        public void GetControllerTy()
        {
            Response.Write(APExternal.Encode(GlobalData.txtConfigg.ControllerTy.GetData()));
        }
    }
}
