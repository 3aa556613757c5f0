/*
 * Handles AJAX calls for access-permission data: AjaxAcs reads the user ID and web power from the
 * session and passes them, with the request's method name, to MethodInvoke.MInvoke. The other
 * public methods read request values, call DaACCESS and write its JSON string to the response. The
 * save methods then requery in-memory tables through MemoryTBHandle and clear HttpCardCache.
 */
using System;
using System.Web;
using System.Web.Mvc;

using AcsSystem;
using WebServer.Controller.CloudHttp;
using WebServer.DAL;
using WebServer.MemoryTable;

namespace AcsBS.Controllers
{
    public class AjaxAcsController : Controller
    {
        /// <summary>
        /// Set only in AjaxAcs, so the methods that read it see the session user only when AjaxAcs
        /// runs first in the same request; otherwise it stays empty.
        /// </summary>
        string LoginUserID = "";
        string WebPower = "";
        private DaACCESS daACCESS = new DaACCESS();

        public string AjaxAcs()
        {
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);

            return "";
        }

        /// <summary>
        /// 列表框权限分配赋值
        /// </summary>
        public void GetAccessList()
        {
            string json = daACCESS.GetAccessList();
            // Clear discards anything already buffered, so the response body holds just the JSON.
            Response.Clear();
            Response.Write(json);
        }

        public void GetAccessListEmp()
        {
            string json = daACCESS.GetAccessListEmp();
            Response.Clear();
            Response.Write(json);
        }

        public void GetAcsAndDoor()
        {

            string json = daACCESS.GetAcsAndDoor();
            Response.Clear();
            Response.Write(json);
        }

        public void GetAcsDoorByEmp()
        {

            // The id parameter must be present, since ToString is called on it directly.
            string json = daACCESS.GetAcsDoorByEmp(Request["id"].ToString());
            Response.Clear();
            Response.Write(json);
        }
        /// <summary>
        /// 读取门禁中的人员控制记录并显示到权限分配列表框中
        /// </summary>
        public void AddEmpToGetAccessList()
        {
            string json = daACCESS.AddEmpToGetAccessList(LoginUserID);
            Response.Clear();
            Response.Write(json);
        }

        public void GetAccessDoor()
        {
            //判断是否传递了设备ID
            Int32 acsID = APExternal.ToInt(Request["AcsID"], 0);
            // A value that converts to 0 or less, for example AcsID=0 or -3, ends the call with
            // nothing written. The raw string, not acsID, is what goes to GetAccessDoors.
            if (acsID <= 0)
                return;
            string jsonStr = daACCESS.GetAccessDoors(LoginUserID, Request["Key"], Request["AcsID"],
                Request["AreaSel"], Request["sortField"], Request["sortOrder"], Request["DeptID"], Request["JobID"]);
            Response.Write(jsonStr);
        }

        public void SaveAccess()
        {
            daACCESS.SaveAccess(Request["data"], Request["Removed"]);
            //更新权限信息
            WebServer.MemoryTBHandle.AcsHandle.QueryData();
        }

        public void GetAllAccessDoor()
        {
            string jsonStr = daACCESS.GetAllAccessDoor(LoginUserID, Request["Key"], Request["AcsID"],
                Request["AreaSel"], Request["sortField"], Request["sortOrder"],
                Request["Action"], Request["DeptID"], Request["JobID"]);
            Response.Write(jsonStr);
        }

        public void GetAllLiftAccessDoor()
        {
            string jsonStr = daACCESS.GetAllLiftAccessDoor(LoginUserID, Request["Key"], Request["AcsID"],
                Request["AreaSel"], Request["sortField"], Request["sortOrder"],
                Request["Action"], Request["DeptID"], Request["JobID"]);
            Response.Write(jsonStr);
        }

        public void GetAccessAllTzs()
        {
            string str = daACCESS.GetAccessAllTzs(LoginUserID, Request["AcsID"], Request["AreaSel"]);
            Response.Write(str);
        }

        public void SaveAccessAllDoorTz()
        {
            daACCESS.SaveAccessAllDoorTz(LoginUserID, Request["Key"], Request["AcsID"],
                Request["selist"], Request["AreaSel"], Request["DeptID"], Request["JobID"]);

            // AccessItems, DoorAndTime and AcsHandle are requeried after the save, then
            // HttpCardCache is cleared. The lift variant below requeries only AccessItems and
            // AcsHandle.
            WebServer.MemoryTBHandle.AccessItems.QueryData();
            WebServer.MemoryTBHandle.DoorAndTime.QueryData();

            WebServer.MemoryTBHandle.AcsHandle.QueryData();

            HttpCardCache.ClearCache();
        }


        /// <summary>
        /// Only clears HttpCardCache; nothing is saved or written to the response.
        /// </summary>
        public void updateC()
        {
            HttpCardCache.ClearCache();
        }


        public void SaveAccessAllLiftDoorTz()
        {
            daACCESS.SaveAccessAllLiftDoorTz(LoginUserID, Request["Key"], Request["AcsID"],
                Request["selist"], Request["AreaSel"], Request["DeptID"], Request["JobID"], APExternal.ToString(Request["DoorTzListJosn"], ""));
            WebServer.MemoryTBHandle.AccessItems.QueryData();
            WebServer.MemoryTBHandle.AcsHandle.QueryData();
            HttpCardCache.ClearCache();
        }

        public void GetAcsDoorsTZ()
        {
            //判断是否传递了设备ID
            Int32 acsID = APExternal.ToInt(Request["AcsID"], 0);
            // Same guard as GetAccessDoor: an AcsID converting to 0 or less returns without
            // output.
            if (acsID <= 0)
                return;

            string jsonStr = daACCESS.GetAcsDoorsTz(LoginUserID, Request["Key"], Request["AcsID"],
                Request["sortField"], Request["sortOrder"], Request["AcsList"], Request["DeptID"], Request["JobID"]);

            Response.Write(jsonStr);
        }

        public void GetLiftAccessAllTzs()
        {
            string str = daACCESS.GetLiftAccessAllTzs(LoginUserID, Request["AcsID"], Request["AreaSel"]);
            Response.Write(str);
        }
    }
}
