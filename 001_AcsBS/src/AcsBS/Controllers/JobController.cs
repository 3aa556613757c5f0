/*
 * Serves the job pages and job data calls. Views come from the current language plus Job/, and
 * since this class derives from Controller directly there is no LoadLan call. Data methods call a
 * shared DaJob and write JSON or an Excel export. Saving or removing a job reloads the tJob memory
 * table and then calls RealTimeMonitoringData.AgainLoad.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Mvc;
using AcsBS.BLL.BLLImportExcel.Export;

namespace AcsBS.Controllers
{
    public class JobController : Controller
    {
        private string Folder = "Job/";
        private string LoginUserID = "";
        private string WebPower = "";
        private DaJob daJob = new DaJob();
        public ActionResult Job()
        {
            return View(APExternal.currLan + Folder + "Job.cshtml");
        }
        public ActionResult EditJob()
        {
            return View(APExternal.currLan + Folder + "EditJob.cshtml");
        }
        /// <summary>
        /// AJAX访问
        /// </summary>
        /// <returns></returns>
        public String AjaxJob()
        {
            // Session values default to empty strings; the request's method value names the
            // operation passed to MInvoke.
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response,true);
            return "";
        }
        public void GetJobs()
        {
            Response.Write(daJob.GetJobs());
        }
        public void GetJobs_J()
        {
            Response.Write(daJob.GetJobs_J());
        }
        public void GetJob()
        {
            Response.Write(daJob.GetJob(Request["id"]));
        }
        public void SearchJobs()
        {
            string json = "";
            object rows = 0;
            // rows stays 0 when a type is given (export); otherwise it is the request's pageSize.
            if(string.IsNullOrEmpty(Request["type"]))rows = Request["pageSize"];
            json = daJob.SearchJobs(Request["key"], Request["pageIndex"], rows, Request["sortField"], Request["sortOrder"]);
            if (string.IsNullOrEmpty(Request["type"]))
            {
                Response.Write(json);
            }
            else
            {
                string columns = Request["columns"];
                string Excel = Request["Excel"];
                ArrayList staticHeaders = APExternal.ToArrayList(columns);
                // For export the JSON is parsed back and its data array becomes the rows under the
                // headers taken from columns.
                Hashtable ht = APExternal.ToHashtable(json);
                ArrayList list = (ArrayList)ht["data"];
                new DaReport().ExportExcel(Response, staticHeaders, list, Excel);
            }
        }
        public void SaveJob()
        {
            daJob.SaveJob(Request["data"]);
            // Order is tJob reload first, then AgainLoad(null); RemoveJob follows the same order.
            WebServer.MemoryTBHandle.tJob.QueryData();
            WebServer.ExternalData.RealTimeMonitoringData.AgainLoad(null);

        }
        public void RemoveJob()
        {
            daJob.RemoveJob(Request["id"]);
            WebServer.MemoryTBHandle.tJob.QueryData();
            WebServer.ExternalData.RealTimeMonitoringData.AgainLoad(null);
        }
        public void AttendanceSearchJobs()
        {
            // Always uses the request's pageSize, even when exporting.
            string json = daJob.SearchJobs( Request["key"], Request["pageIndex"], Request["pageSize"], Request["sortField"], Request["sortOrder"]);
            if (string.IsNullOrEmpty(Request["type"]))
            {
                // Without a type only the data array is re-encoded and written, so any other
                // fields of the search result are dropped.
                Hashtable ht = APExternal.ToHashtable(json);
                json = APExternal.Encode(ht["data"]);
                Response.Write(json);
            }
            else
            {
                string columns = Request["columns"];
                string Excel = Request["Excel"];
                ArrayList staticHeaders = APExternal.ToArrayList(columns);
                Hashtable ht = APExternal.ToHashtable(json);
                ArrayList list = (ArrayList)ht["data"];
                new DaReport().ExportExcel(Response, staticHeaders, list, Excel);
            }
        }
    }
}
