/*
 * Serves the visitor pages and their AJAX calls. Page actions return language-prefixed views, some
 * with the visitor time limit and card count from GlobalAPConfig.VisitorConfig. AjaxVisitor passes
 * the session user and web power, with the request's method name, to MethodInvoke.MInvoke. The
 * AJAX methods first call VisitorPermission and return silently when it is false, then query or
 * change visitor records, access entries and configuration through DaEmployee and DALVisitor. The
 * two search methods either write JSON or, when a type parameter is present, convert the rows and
 * send an Excel export.
 */
using System.Collections;
using System.Web;
using System.Diagnostics;
using System.Web.Mvc;
using System.Reflection;
using WebServer;
using WebServer.MemoryTable;
using WebServer.Controller;
using WebServer.Controller.CloudHttp;
using System.Net.NetworkInformation;
using AcsSystem;
using AcsLanguage;
using System.Web.Configuration;
using WebServer.DAL;
using System.Data;
namespace AcsBS.Controllers
{
    public class VisitorController : Controller
    {
        string Folder = "Visitor/";
        string LoginUserID = "";
        string WebPower = "";

        DaEmployee daEmployee = new DaEmployee();
        /// <summary>
        /// Static, so one value is shared by every controller instance and request.
        /// VisitorPermission overwrites it on each call, and nothing shown here reads it.
        /// </summary>
        public static bool permission = true;

        private void LoadLan()
        {
            // Frame 1 is the method that called LoadLan, so VisitorList loads language data under
            // the key "VisitorList". LoadLan must be called directly from the action whose name
            // should be used.
            StackTrace st = new StackTrace(true);
            MethodBase mb = st.GetFrame(1).GetMethod();
            LanHandel.SetData(ViewData, mb.Name);
        }

        #region Visitor
        #region simpleview
        public ActionResult Visitor()
        {
            // minute and num come from the global configuration that SetVisitorConfig updates
            // through SetData, so the page shows the last saved values.
            ViewData["minute"] = AcsSystem.GlobalAPConfig.VisitorConfig.DataModel.minute;
            ViewData["num"] = AcsSystem.GlobalAPConfig.VisitorConfig.DataModel.Cardnum;
            return View(APExternal.currLan + Folder + "Visitor.cshtml");
        }

        public ActionResult VisitorList()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "VisitorList.cshtml");
        }
        public ActionResult VisitorPerson()
        {
            return View(APExternal.currLan + Folder + "VisitorPerson.cshtml");
        }
        public ActionResult VisitorNote()
        {
            return View(APExternal.currLan + Folder + "VisitorNote.cshtml");
        }

        public ActionResult VisitorAcs()
        {
            return View(APExternal.currLan + Folder + "VisitorAcs.cshtml");
        }

        public ActionResult VisitorConfig()
        {
            ViewData["minute"] = AcsSystem.GlobalAPConfig.VisitorConfig.DataModel.minute;
            ViewData["num"] = AcsSystem.GlobalAPConfig.VisitorConfig.DataModel.Cardnum;

            return View(APExternal.currLan + Folder + "VisitorConfig.cshtml");

        }


        #endregion

        #region AJAX
        public string AjaxVisitor()
        {
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);

            return "";
        }

        #endregion


        /// <summary>
        /// MInvoke is called twice with the same arguments and the false flag. The first result
        /// goes into the static permission field, and the second is returned to the caller.
        /// </summary>
        public bool VisitorPermission()
        {
            permission= MethodInvoke.MInvoke(this, LoginUserID, WebPower, "VisitorPermission", Response, false);

            return MethodInvoke.MInvoke(this, LoginUserID, WebPower, "VisitorPermission", Response, false);
        }

        /// <summary>
        /// 查询访客资料
        /// </summary>
        public void SearchVisitorEmp()
        {
            if (!VisitorPermission())
                return;

            // When type is present the call is an Excel export, and SearchVisitor receives a page
            // size of "0" instead of the request's value.
            string pageSize = "0";
            if (string.IsNullOrEmpty(Request["type"]))//非excel导出
            {
                pageSize = Request["pageSize"];
            }

            string jsonStr = daEmployee.SearchVisitor(LoginUserID, Request["key"],
                Request["data"], Request["pageIndex"], pageSize,
                Request["sortField"], Request["sortOrder"], 0);

            if (string.IsNullOrEmpty(Request["type"])) //非excel导出
            {
                Response.Write(jsonStr);
            }
            else
            {
                string columnsStr = Request["columns"];                            // 列
                string reportTitle = Request["Excel"];
                ArrayList ColumNameArrayList = APExternal.ToArrayList(columnsStr);
                Hashtable jsons = APExternal.ToHashtable(jsonStr);
                // The export path decodes the JSON back into a Hashtable and expects its data
                // entry to be an ArrayList of Hashtable rows.
                ArrayList datas = (ArrayList)jsons["data"];
                //性别数据切换
                string lanNan = ChangeLang.GetBackstageString("LanNan", "Employee", "");
                string lanNv = ChangeLang.GetBackstageString("LanNv", "Employee", "");
                foreach (Hashtable data in datas)
                {
                    // A true Sex value becomes the LanNv text and false becomes the LanNan text,
                    // so the sheet shows localized labels rather than booleans.
                    data["Sex"] = APExternal.ToBoolean(data["Sex"]) ? lanNv : lanNan;
                }

                DaReport daReport = new DaReport();
                daReport.ExportExcel(Response, ColumNameArrayList, datas, reportTitle);
            }
        }


        /// <summary>
        /// 查询访客记录
        /// </summary>
        public void SearchVisitorNote()
        {
            if (!VisitorPermission())
                return;

            string pageSize = "0";
            if (string.IsNullOrEmpty(Request["type"]))//非excel导出
            {
                pageSize = Request["pageSize"];
            }

            // Same flow as SearchVisitorEmp, with FrmDate and ToDate bounding the records and no
            // data filter argument.
            string jsonStr = daEmployee.SearchVisitorNote(LoginUserID, Request["key"],
                Request["pageIndex"], pageSize,
                Request["sortField"], Request["sortOrder"],
                Request["FrmDate"], Request["ToDate"], 0);

            if (string.IsNullOrEmpty(Request["type"])) //非excel导出
            {
                Response.Write(jsonStr);
            }
            else
            {
                string columnsStr = Request["columns"];                            // 列
                string reportTitle = Request["Excel"];
                ArrayList ColumNameArrayList = APExternal.ToArrayList(columnsStr);
                Hashtable jsons = APExternal.ToHashtable(jsonStr);
                ArrayList datas = (ArrayList)jsons["data"];
                //性别数据切换
                string lanNan = ChangeLang.GetBackstageString("LanNan", "Employee", "");
                string lanNv = ChangeLang.GetBackstageString("LanNv", "Employee", "");
                foreach (Hashtable data in datas)
                {
                    data["Sex"] = APExternal.ToBoolean(data["Sex"]) ? lanNv : lanNan;
                }

                DaReport daReport = new DaReport();
                daReport.ExportExcel(Response, ColumNameArrayList, datas, reportTitle);
            }
        }

        public void SetVisitorConfig()
        {
            if (!VisitorPermission())
                return;
            string visitorconifg = Request["data"];

            // The data parameter is JSON, and the decoded object is expected to carry EndTime and
            // MaxCardTimes keys.
            Hashtable bj = AcsSystem.APJson.Decode(visitorconifg) as Hashtable;

            Hashtable data = new System.Collections.Hashtable();
            bool flag = false;

            if (bj.Count > 0)
            {
                if(bj["MaxCardTimes"].ToString()!=""|| bj["MaxCardTimes"].ToString() != null)
                {
                    // EndTime is stored under minute and MaxCardTimes under Cardnum, the same keys
                    // the page actions read back into ViewData.
                    data["minute"] = bj["EndTime"].ToString();
                    data["Cardnum"] = bj["MaxCardTimes"].ToString();
                   
                    flag = AcsSystem.GlobalAPConfig.VisitorConfig.SetData(data);
                }
                
            }
            
                // The client gets "1" only when SetData reports success; an empty object leaves
                // flag false and yields "0".
                if (flag)
                {
                    Response.Write("1");
                }
                else
                { Response.Write("0"); }
            

        }

        #region 访问权限

        public void AddAccess()
        {
            if (!VisitorPermission())
                return;
            string id = Request["id"];

            // A returned row means the ID already has an access entry, so "0" is written and
            // nothing is added. Otherwise the entry is added and "1" is written.
            DataTable dt = DALVisitor.SelectAccess(id);
        
            if (dt.Rows.Count>0)
            {
                Response.Write("0");
            }
            else{
               
                DALVisitor.AddAccess(id);
                Response.Write("1");
            }



           
        }

        public void RemoveAccess()
        {
            if (!VisitorPermission())
                return;

            string id = Request["id"];

             // Removes the entry and writes no response body, so the client receives no status.
             DALVisitor.RemoveAccess(id);

        }

        public void GetACSList()
        {
            if (!VisitorPermission())
                return;
            ArrayList list = DALVisitor.Query(); ;

            // If Query returns no entries, GetACSData is called with an empty Hashtable and that
            // list is sent instead.
            if (list.Count>0)
            {
                 Response.Write(APExternal.Encode(list));
                
            }
            else
            {
                ArrayList listall = DALVisitor.GetACSData(new Hashtable());

                Response.Write(APExternal.Encode(listall));
            }
        }

        public void GetACCESS()
        {
            if (!VisitorPermission())
                return;
            // Encodes whatever GetAcs returns; an empty list is still encoded and written.
            ArrayList list = DALVisitor.GetAcs();

            Response.Write(APExternal.Encode(list));
        }

        #endregion

        #endregion
    }
}
