/*
 * Gives controllers a LoadLan helper that puts language texts into ViewData, keyed by the name of
 * the calling action.
 */
using System.Diagnostics;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace AcsBS.Controllers
{
    public class BaseController: Controller
    {
        protected string ac = "";
        protected string ad = "";
        protected void LoadLan()
        {
            
            StackTrace st = new StackTrace(true);
            // Frame 1 is the direct caller, so LoadLan must be called from the action itself.
            MethodBase methodBase = st.GetFrame(1).GetMethod();
            LanHandel.SetData(ViewData, methodBase.Name);
        }
    }
}
