/*
 * Creates a QR code for a new applet user. The BLL result for the given empid is encoded and
 * wrapped with a type tag, then the QR output is written to the response.
 */
using System.Collections;
using System.Web;
using System.Web.Mvc;


namespace AcsBS.Controllers
{
    public class WXAppletController:Controller
    {
        string LoginUserID = "";
        string WebPower = "";
        public string Folder = "WXApplet/";
        AcsBS.BLL.BLLWXAppletUser bllWXAppletUser = new AcsBS.BLL.BLLWXAppletUser();
        public string AjaxWXApplet()
        {
            this.LoginUserID = APExternal.ToString(base.Session["UserID"], "");//UserID
            this.WebPower = APExternal.ToString(base.Session["WebPower"], "");
            MethodInvoke.MInvoke(this, this.LoginUserID, this.WebPower, base.Request["method"], base.Response, true);
            return "";
        }
        //--获取新的微信用户
        public void GetNewWXAppletUser()
        {
            string json = APExternal.Encode(bllWXAppletUser.GetNewWXAppletUser(Request["empid"]));
            Hashtable table = new Hashtable();
            // The inner result is already a JSON string, so data holds encoded text inside the
            // outer JSON, tagged with type 1.
            table["type"] = 1;
            table["data"] = json;
            string str = TQRCode.GetQRcode(APExternal.Encode(table));
            Response.Write(str);
        }

    }
}
