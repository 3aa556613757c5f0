/*
 * Gets the mini-program user nickname for an employee work number, and returns the code "0000000"
 * when the number converts to an empty string.
 */
using System.Web;
using WebServer.DAL;

namespace AcsBS.BLL
{
    public  class BLLWXAppletUser
    {
        public string GetNewWXAppletUser(object empid)
        {
                 string workno = APExternal.ToString(empid, "");
                //工号不能为空！
                if (workno == "")
                {
                    return "0000000";
                }
                string nikename = WebServer.WXApplet.EmpInfo.GetNewWXAppletUser(workno, 0, 2, "");
                return nikename;
        }
    }
}
