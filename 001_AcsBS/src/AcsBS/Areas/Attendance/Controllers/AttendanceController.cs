/*
 * Serves the attendance area of an MVC site. Most parameterless actions return a Razor view whose
 * path is the current language prefix, the Attendance folder and a file name. The other handlers
 * read request values, call DaAttendance, DaTKQRule, DaReport or DaHardware, and write the
 * returned string straight to Response. AjaxAttendance loads the session user and permission into
 * fields, then passes the request's method name to MethodInvoke.MInvoke. Many handlers call
 * GetRequest first so the key, paging and sort fields are filled before use. Changes to time
 * stands, time fields or time systems end by reloading AcsTimeSystemHandle, and two list queries
 * become an Excel download when type is "excel".
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using WebServer;
using AcsSystem;

namespace AcsBS
{
    public class AttendanceController : Controller
    {
        /// <summary>
        /// Filled only in AjaxAttendance from Session["UserID"]. Until that runs it stays empty, so
        /// the handlers that pass it on (reviews, card saves, paging) send an empty user id.
        /// </summary>
        private string LoginUserID = "";
        /// <summary>
        /// Also set only in AjaxAttendance; in this class it is only handed to
        /// MethodInvoke.MInvoke.
        /// </summary>
        private string WebPower = "";
        /// <summary>
        /// Every view path is APExternal.currLan, then this folder, then a file name, e.g. prefix +
        /// "Attendance/" + "Schedule.cshtml". Changing it moves all views of the controller at
        /// once.
        /// </summary>
        public string Folder = "Attendance/";
        /// <summary>
        /// Request "type" value copied by GetRequest; any non-empty value there also switches
        /// paging off.
        /// </summary>
        private string ManipulateType = "";
        private string FuzzyQueryKey = "";
        /// <summary>
        /// Both paging numbers fall back to 0 when the request value is missing or not a number.
        /// </summary>
        private int PageIndex = 0;
        private int PageSize = 0;
        private string SortField = "";
        private string SortOrder = "";
        /// <summary>
        /// Filled by GetRequest from the TimeStandID request value; the handlers that need an area
        /// select still build their own local copy the same way.
        /// </summary>
        private string TsSelect = "";

        /// <summary>
        /// One instance of each data-access object per controller, shared by all handlers that run
        /// on it.
        /// </summary>
        private DaAttendance  attenDance = new DaAttendance ();
        DaTKQRule daTKQRule = new DaTKQRule();
        DaReport daReport = new DaReport();
        
        /// <summary>
        /// The view actions below only differ in file name; the view is looked up under the
        /// language prefix, so each language folder needs its own copy of the file.
        /// </summary>
        public ActionResult TimeStand()
        {
            return View(APExternal.currLan + Folder + "TimeStand.cshtml");
        }
        public ActionResult Schedule()
        {
            return View(APExternal.currLan + Folder + "Schedule.cshtml");
        }
        public ActionResult AskLeave()
        {
            return View(APExternal.currLan + Folder + "AskLeave.cshtml");
        }
        public ActionResult AttendanceCalOpt()
        {
            return View(APExternal.currLan + Folder + "AttendanceCalOpt.cshtml");
        }
        public ActionResult AttendanceCal()
        {
            return View(APExternal.currLan + Folder + "AttendanceCal.cshtml");
        }

        public ActionResult AttendanceData()
        {
            return View(APExternal.currLan + Folder + "AttendanceData.cshtml");
        }

        public ActionResult EmpAttendanceData()
        {
            return View(APExternal.currLan + Folder + "EmpAttendanceData.cshtml");
        }

        public ActionResult EditTimeStand()
        {
            return View(APExternal.currLan + Folder + "EditTimeStand.cshtml");  
        }

        public ActionResult EditTimeStandItem()
        {
            return View(APExternal.currLan + Folder + "EditTimeStandItem.cshtml");
        }

        public ActionResult AskRecess()
        {
            return View(APExternal.currLan + Folder + "AskRecess.cshtml");
        }

        public ActionResult EditAskRecess()
        {
            return View(APExternal.currLan + Folder + "EditAskRecess.cshtml");
        }

        public ActionResult Evect()
        {
            return View(APExternal.currLan + Folder + "Evect.cshtml");
        }

        public ActionResult EditEvect()
        {
            return View(APExternal.currLan + Folder + "EditEvect.cshtml");
        }

        public ActionResult SumOption()
        {
            return View(APExternal.currLan + Folder + "SumOption.cshtml");
        }

        public ActionResult CheckKQInfo()
        {
            // Hands the WebSocket event push port from the global AP configuration to the view
            // through ViewData.
            ViewData["EventPushPort"] = AcsSystem.GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + Folder + "CheckKQInfo.cshtml");
        }

        public ActionResult BrowsKQCard()
        {
            return View(APExternal.currLan + Folder + "BrowsKQCard.cshtml");
        }

        public ActionResult EditKQInfo()
        {
            return View(APExternal.currLan + Folder + "EditKQInfo.cshtml");
        }

        public ActionResult EditKQNote()
        {
            return View(APExternal.currLan + Folder + "EditKQNote.cshtml");
        }

        public ActionResult EmpTimeStand()
        {
            return View(APExternal.currLan + Folder + "EmpTimeStand.cshtml");
        }

        public ActionResult ShowEmpInfo()
        {
            return View(APExternal.currLan + Folder + "ShowEmpInfo.cshtml");
        }

        public ActionResult EditSchedule()
        {
            // Default range for the page is today through the same day next month, both as
            // yyyy-MM-dd text; e.g. day 15 gives day 15 one month on.
            string startTime, endTime;
            startTime = DateTime.Now.ToString("yyyy-MM-dd");
            endTime = DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd");
            ViewData["sTime"] = startTime;
            ViewData["eTime"] = endTime;
            return View(APExternal.currLan + Folder + "EditSchedule.cshtml");
        }

        public ActionResult ScheduleList()
        {
            return View(APExternal.currLan + Folder + "ScheduleList.cshtml");
        }

        public ActionResult EditStrategy()
        {
            // Uses a wider default range than EditSchedule: from one year before today to five
            // years after it.
            string startTime, endTime;
            startTime = DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd");
            endTime = DateTime.Now.AddYears(5).ToString("yyyy-MM-dd");
            ViewData["sTime"] = startTime;
            ViewData["eTime"] = endTime;

            return View(APExternal.currLan + Folder + "EditStrategy.cshtml");
        }

        public ActionResult StrategyList()
        {
            return View(APExternal.currLan + Folder + "StrategyList.cshtml");
        }

        public ActionResult HolidayList()
        {
            return View(APExternal.currLan + Folder + "HolidayList.cshtml");
        }

        public ActionResult EditHoliday()
        {
            return View(APExternal.currLan + Folder + "EditHoliday.cshtml");
        }

        public ActionResult QueryKQWhere()
        {
            return View(APExternal.currLan + Folder + "QueryKQWhere.cshtml");
        }

        public ActionResult EditKQCard() {
            return View(APExternal.currLan + Folder + "EditKQCard.cshtml");
        }

        public ActionResult KQPieChart() {
            return View(APExternal.currLan + Folder + "KQPieChart.cshtml");
        }
        public ActionResult KQCountTable() {
            return View(APExternal.currLan + Folder + "KQCountTable.cshtml");
        }
        public ActionResult QueryKQWhere2()
        {
            return View(APExternal.currLan + Folder + "QueryKQWhere2.cshtml");
        }

        public ActionResult TKQRuleList()
        {
            return View(APExternal.currLan + Folder + "TKQRuleList.cshtml");
        }

        public ActionResult EditKQRelu()
        { 
            return View(APExternal.currLan + Folder + "EditKQRelu.cshtml");
        }

        public ActionResult ScheduleDetailed()
        {
            return View(APExternal.currLan + Folder + "ScheduleDetailed.cshtml");
        }
        public ActionResult TKQRuleBind()
        {
            return View(APExternal.currLan + Folder + "TKQRuleBind.cshtml");
        }

        //FOR  INTERFACE
        public string AjaxAttendance()
        {
            // Copies the session user and permission into the fields before MInvoke receives this
            // controller, those values, the "method" request value and Response. A missing session
            // value becomes an empty string.
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);
            // Returns an empty string, so the client receives only what was written to Response
            // during the call.
            return "";
        }
        private void GetRequest()
        {
            // Raw values are stored as sent; type, key and the sort fields stay null when absent.
            ManipulateType = Request["type"];
            FuzzyQueryKey  = Request["key"];
            PageIndex      = APExternal.ToInt(Request["pageIndex"], 0);
            PageSize       = APExternal.ToInt(Request["pageSize"], 0);
            // Any non-empty type turns paging off: with type=excel and pageSize=20, PageSize ends
            // as 0, while an empty type keeps 20.
            PageSize       = string.IsNullOrEmpty(ManipulateType) ? PageSize : 0;
            SortField      = Request["sortField"];
            SortOrder      = Request["sortOrder"];
            // Area select built from TimeStandID; GetRequest never sets LoginUserID, so callers
            // still depend on AjaxAttendance for the user.
            TsSelect = APSystem.GetAreaSelect(Request["TimeStandID"]);
        }

        //公共方法 - 获得考勤表格列表
        public void onGetTsName()
        {
            // Writes the time stand list unchanged; onGetTimeStandList makes the same call.
            Response.Write(attenDance.GetTsList());
        }
        public void GetTimeFieldList()
        {
            string tsID = Request["TimeStandID"];
            // When TimeStandID is missing or empty, nothing is written and the client gets an
            // empty body.
            if (!string.IsNullOrEmpty(tsID))
            {
                Response.Write(attenDance.GetTimeFieldList(tsID));
            }
        }
        public void QueryObjectTimeSystem()
        {
            string id = Request["ID"];
            string jid = Request["JobID"];
            string dno = Request["DeptID"];
            string kqobj = Request["KQObject"];
            string stime = Request["stime"];
            string etime = Request["etime"];
            // Default window is the current calendar month. AddDays(1 - Day) moves to day 1, and
            // adding a month then subtracting a day gives the last day. On day 15 of a 30-day
            // month the range is day 1 to day 30, both at 00:00:00. The default applies only when
            // stime is empty; a given stime with an empty etime leaves etime null.
            if (string.IsNullOrEmpty(stime))
            {
                stime = DateTime.Now.AddDays(1 - DateTime.Now.Day).ToString("yyyy-MM-dd") + " 00:00:00";
                etime = DateTime.Now.AddDays(1 - DateTime.Now.Day).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd") + " 00:00:00";
            }
            // Without an ID nothing is queried or written, even though the dates were already
            // filled.
            if (!string.IsNullOrEmpty(id))
            {
                Response.Write(attenDance.QueryObjectTimeSystem(id, stime, etime, jid, dno, kqobj));
            }
        }
        public void QueryObjectTimeSystemList()
        {
            string id = Request["ID"];
            string kqobj = Request["KQObject"];
            if (!string.IsNullOrEmpty(id))
            {
                Response.Write(attenDance.QueryObjectTimeSystemList(id, kqobj));
            }
        }
        public void RemoveTimeSystem() {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                attenDance.RemoveTimeSystem(id);
            }
            // The reload sits outside the id check, so it runs on every call, even when nothing
            // was removed.
            WebServer.HttpCard.Acs.AcsTimeSystemHandle.Reload();
        }

        #region 时段模块-【时段模块界面】

        /// <summary>
        /// Saves edits from the time stand tree. Posted rows are arranged by APSystem.ToList with
        /// parent id "-1", numbered and given ids, and then inserted or updated by their _state
        /// flag. Removed rows are deleted last.
        /// </summary>
        public void SaveTimeStandName()
        {
            ArrayList listData = new ArrayList();
            ArrayList removeList = new ArrayList();
            ArrayList listTree = new ArrayList();
            Hashtable hashResult = new Hashtable();

            string data = "";
            string removed = "";
            string _state = "";
            data = Request["data"];
            removed = Request["removed"];
            listData = APExternal.ToArrayList(data);
            removeList = APExternal.ToArrayList(removed);
            listTree = APSystem.ToList(listData, "-1", "children", "TimeStandID", "");
            // Numbering follows list order, so the first entry gets num 0. An entry without
            // TimeStandID receives a fresh GUID string through the fallback of
            // APExternal.ToString.
            for (int i = 0, n = listTree.Count; i < n; i++)
            {
                hashResult = (Hashtable)listTree[i];
                hashResult["num"] = i;
                hashResult["TimeStandID"] = APExternal.ToString(hashResult["TimeStandID"],System.Guid.NewGuid().ToString());
            }
            //获取所有支持更新的数据。
            listTree = APSystem.ToList(listData, "-1", "children", "TimeStandID", "");
            // States "added" and "add" insert the row with createtime set to now; "modified" and
            // "edit" update it. Any other state, including an empty one, leaves the row untouched.
            foreach (Hashtable hash in listTree)
            {
                _state = APExternal.ToString(hash["_state"], "");
                if (_state == "added" || _state == "add")
                {
                    hash["createtime"] = DateTime.Now;
                    attenDance.InsertTsNode(hash);
                }
                if (_state == "modified" || _state == "edit")
                {
                    attenDance.UpdateTsNode(hash);
                }
            }
            // Deletions run only after all inserts and updates; the null check lets a request
            // arrive without a removed value.
            if (removeList != null)
            {
                foreach (Hashtable hash in removeList)
                {
                    attenDance.RemoveTsNode(hash);
                }
            }
        }

        public void SaveTimeSystem()
        {
            // Every posted row goes to AddTimeSystem, and the reload runs once after the whole
            // batch rather than per row.
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            foreach (Hashtable hash in dataList)
            { 
                attenDance.AddTimeSystem(hash);
            }
            WebServer.HttpCard.Acs.AcsTimeSystemHandle.Reload();
        }
        #endregion

        #region 时段模块- 【时间段界面】 
        public void onGetTimeStandList()
        {
            Response.Write(attenDance.GetTsList ());
        }

        public void GetTimeStandField()
        {
            // The local TsSelect is built from the same TimeStandID value GetRequest already used.
            // GetRequest is still needed here for the key, paging and sort fields.
            string TsSelect = "";
            GetRequest();
            TsSelect =APSystem.GetAreaSelect (Request["TimeStandID"]);
            // PageSize is 0 whenever a type value was sent, so paging then depends on how
            // GetTimeStandField treats a zero size.
            Response.Write(attenDance.GetTimeStandField(LoginUserID, FuzzyQueryKey, TsSelect, PageIndex, PageSize, SortField, SortOrder));
        }

        public void SearchTimeStandField()
        {
            string id = "";
            id = Request["id"];
            Response.Write(attenDance.SearchTimeStandField(id));
        }

        public void RemoveTimeStandItem()
        {
            string id = "";
            id = Request["id"];
            // An empty id returns before the reload, unlike RemoveTimeSystem, which reloads in
            // every case.
            if (string.IsNullOrEmpty(id)) return;
            // Comma-separated ids are removed one at a time, e.g. "a,b" gives two calls; an empty
            // piece, as in "a,,b", is passed on as an empty string.
            string[] ids = id.Split(',');
            foreach (string sid in ids)
            {
                attenDance.RemoveTimeStandItem(sid);
            }
            WebServer.HttpCard.Acs.AcsTimeSystemHandle.Reload();
        }

        public void SaveTimeStandField()
        {
            string data = "";
            data = Request["data"];
            ArrayList dataList = APExternal.ToArrayList(data);
            foreach (Hashtable hash in dataList)
            {
                attenDance.SaveTimeStandField(hash);
            }
            // One reload after all fields are saved, so the time system cache sees the whole
            // batch.
            WebServer.HttpCard.Acs.AcsTimeSystemHandle.Reload();
        }
        #endregion

        #region 休息模块 - 【申请(休息)】
        public void ReviewRecess()
        {
            string id = "";
            // GetRequest only fills the query fields here; the reviewer id passed below comes from
            // LoginUserID.
            GetRequest();
            id = Request["id"];
            string otype = Request["otype"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                // For every id, otype "1" calls ReviewRecess and "2" calls ReviewRecessNG. Any
                // other otype, or none, makes the loop do nothing.
                if (otype == "1")
                {
                    attenDance.ReviewRecess (LoginUserID, aslid);
                }
                else if (otype == "2")
                { 
                    attenDance.ReviewRecessNG(LoginUserID, aslid); 
                
                }
            }
        }

        public void UnReviewRecess()
        {
            string id = "";
            GetRequest();
            id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                attenDance.UnReviewRecess (LoginUserID, aslid);
            }
        }

        public void SearchRecess()
        {
            GetRequest();
            // Key, paging and sort come from GetRequest; call it before reading these fields or
            // they keep their initial empty and zero values.
            Response.Write(attenDance.SearchRecess(LoginUserID, FuzzyQueryKey, PageIndex, PageSize, SortField, SortOrder));
        }

        #endregion

        #region 休息模块 - 【时段(休息)】

        public void GetRecess()
        {
            string TsSelect = "";
            GetRequest();
            TsSelect = AcsSystem.APSystem.GetAreaSelect(Request["TimeStandID"]);
            // SearchAskRecess takes only the area select, so the key, paging and sort fields
            // filled by GetRequest have no effect on this result.
            Response.Write(attenDance.SearchAskRecess (TsSelect));
        }

        public void SaveAskRecess()
        {
            string data = "";
            data = Request["data"];
            ArrayList dataList = APExternal.ToArrayList(data);
            foreach (Hashtable hash in dataList)
            {
                // Each posted row is saved on its own; no reload follows recess changes, unlike
                // time stand changes.
                attenDance.SaveAskRecess (hash);
            }
        }

        public void RemoveAskRecess()
        {
            string id = "";
            id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                attenDance.RemoveAskRecess (aslid);
            }
        }
        #endregion


        #region 出差模块 - 【申请(外出)】

        public void ReviewEvect()
        {
            string id = "";
            GetRequest();
            id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                // Unlike ReviewRecess there is no otype choice: every listed id goes to
                // ReviewEvect with the current user.
                attenDance.ReviewEvect (LoginUserID, aslid);
            }
        }
        public void UnReviewEvect()
        {
            string id = "";
            GetRequest();
            id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                attenDance.UnReviewEvect (LoginUserID, aslid);
            }
        }

        public void GetEvect()
        {
            GetRequest();
            // Same paging and sort rules as SearchRecess, applied to the evect list.
            Response.Write(attenDance.GetEvect(LoginUserID, FuzzyQueryKey, PageIndex, PageSize, SortField, SortOrder));
        }

        #endregion

        #region 出差模块 - 【时段(外出)】

        public void SearchEvect()
        {
            string TsSelect = "";
            GetRequest();
            TsSelect = APSystem.GetAreaSelect(Request["TimeStandID"]);
            // Like GetRecess, only the area select reaches the data layer.
            Response.Write(attenDance.SearchEvect(TsSelect));
        }

        public void SaveEvect()
        {
            string data = "";
            GetRequest();
            data = Request["data"];
            ArrayList dataList = APExternal.ToArrayList(data);
            foreach (Hashtable hash in dataList)
            {
                // Rows are saved one by one in posted order, and no reload follows.
                attenDance.SaveEvect(hash);
            }
        }

        public void RemoveEvect()
        {
            string id = "";
            GetRequest();
            id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            string[] ids = id.Split(',');
            foreach (string aslid in ids)
            {
                attenDance.RemoveEvect(aslid);
            }
        }
        #endregion

        #region 考勤模块- 【考勤计算】
        //------------------考勤计算 ---------------------
        public void GetTimeSystem()
        {
            // Passes an empty string, so no request value filters the time system list.
            Response.Write(attenDance.GetTimeSystem(""));
        }
        #endregion

        #region 考勤模块- 【休假管理】
        //休假管理
        public void GetKQPo()
        {
            GetRequest();
            Response.Write(attenDance.GetKQPo (LoginUserID, FuzzyQueryKey, PageIndex, PageSize, SortField, SortOrder));
        }
        public void SavePo()
        {
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            foreach (Hashtable hash in dataList)
            {
                attenDance.SavePo(hash);
            }
        }
        public void QueryKQPoList()
        {
            // id and KQObject are passed on even when missing; QueryKQPoList receives null in that
            // case.
            string id = Request["id"];
            string kqobj = Request["KQObject"];
            string outData = attenDance.QueryKQPoList(id, kqobj);
            Response.Write(outData);
        }
        public void RemovePo()
        {
            string id = Request["id"];
            attenDance.RemovePo(id);
        }
        #endregion

        #region 考勤模块- 【考勤计算选项】 
        public void GetKQOption()
        {
            Response.Write(attenDance.GetKQOption());
        }
        public void SaveOption()
        {
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            foreach (Hashtable hash in dataList)
            {
                attenDance.SaveOption(hash);
            }
        }
        #endregion

        #region 考勤模块- 【计算节假日】 

        public void GetHolidayList()
        { 
            Response.Write(attenDance.GetHolidayList ());
        }
        public void SaveHoliday()
        {
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            foreach (Hashtable hash in dataList)
            {
                attenDance.SaveHoliday(hash);
            }
        }
        public void DeleteHoliday()
        {
            string id = Request["id"];
            if (string.IsNullOrEmpty(id)) return;
            // Takes a single id, not a comma list, and stops when it is empty.
            attenDance.DeleteHoliday(id);
        }
     
        #endregion

        #region 考勤模块- 【考勤原始刷卡记录】

        public void BulkCopyKQInfo()
        { 
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            foreach (Hashtable hash in dataList)
            {
                // Every row is stamped with the current user before the copy, falling back to "1"
                // through APExternal.ToString when no user is set.
                hash["UserID"] = APExternal.ToString(LoginUserID, "1");
                attenDance.BulkCopyKQInfo(hash);
            } 
        }

        APPage GetAPPage()
        {
            // Paging object built from the raw request text for key, sort field, sort order, page
            // index and page size, with the same "1" user fallback.
            APPage obj = new APPage(APExternal.ToString(LoginUserID, "1"),
                           Request["key"],
                           Request["sortField"],
                           Request["sortOrder"],
                           Request["pageIndex"],
                           Request["pageSize"], null, null, null, null);
            // For an Excel export the page size is raised to 50000, so one page carries the rows
            // to export instead of one screen's worth.
            if (IsExportExcel()) {
                obj.Size = 50000;
            }
            return obj;
        }
        public void QueryKQInfo()
        {
            string data = Request["data"];
            string key = Request["key"];
            // Depending on the type parameter, the result is written as it is or turned into an
            // Excel file.
            PublicGetExcel(attenDance.QueryKQInfo(data, key, this.GetAPPage()));
        }

        public void QueryKQInfoCount()
        {
            string data = Request["data"];
            string key = Request["key"];
            APPage page = this.GetAPPage();
            // Same routing as QueryKQInfo, using the count query and the same paging object.
            PublicGetExcel(attenDance.QueryKQInfoCount(data, key, page));
        }

        public void RecalculationKQ()
        {
            string data = Request["data"];
            attenDance.RecalculationKQ(data);
        }

        public void UpdateKQInfo()
        {
            string data = Request["data"];
            if (string.IsNullOrEmpty(data)) return;
            attenDance.UpdateKQInfo(data);
        }

        public void UpdateKQInfoNote()
        {
            string data = Request["data"];
            if (string.IsNullOrEmpty(data)) return;
            attenDance.UpdateKQInfoNote(data);
        }
        public void RemoveKQInfo()
        {
            string data = Request["data"];
            if (string.IsNullOrEmpty(data)) return;
            attenDance.RemoveKQInfo(data);
        }

        public void SearchDoors()
        {
            // Fixed arguments are passed, so no request value affects the door search.
            string OutData = new DaHardware().SearchDoors("1", "", "", 0, 100, "", "", false);
            Response.Write(OutData);
        }
        #endregion

        #region 考勤模块- 【员工刷卡记录】

        public void SaveKQCard()
        {
            string data = Request["data"];
            if (string.IsNullOrEmpty(data)) return;
            // Reads data as a single object, not a list, and adds the current user before
            // SaveCard.
            Hashtable hash = APExternal.ToHashtable(Request["data"]);
            hash["UserID"] = LoginUserID;
            attenDance.SaveCard(hash);
        }

        public void GetKQCard()
        {
            string data = Request["data"];
            if (!string.IsNullOrEmpty(data)) {
                string strJson = attenDance.GetKQCard(data);
                Response.Write(strJson);
            }
        }

        public void RemoveCard() 
        {
            ArrayList dataList = APExternal.ToArrayList(Request["data"]);
            string empname = APExternal.ToString(Request["EmployeeName"], "");
            string empid = APExternal.ToString(Request["EmpID"], "");
            foreach (Hashtable hash in dataList)
            {
                // Each row gets the current user plus the same EmployeeName and EmpID from the
                // request, both empty strings when absent.
                hash["UserID"] = LoginUserID;
                hash["EmployeeName"] = empname;
                hash["EmpID"] = empid;
                attenDance.RemoveCard(hash);
            }
        }
        #endregion

        #region 考勤模块- 【查看休假信息】
        public void QueryStrKQPo()
        {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                // Nothing is written when id is missing.
                string strJson=attenDance.QueryStrKQPo(id);
                Response.Write(strJson);
            }
        }
        #endregion
        public void GetKQInfoCount()
        {
            string data=Request["data"];
            string key = Request["key"];
            // Writes the count for data and key directly; it never takes the Excel route.
            Response.Write(attenDance.GetKQInfoCount(data, key));
        }
        public void TimeFieldNodeMove() {
            string id = Request["ID"];
            string stype = Request["Type"];
            // Passes ID and Type through unchanged; nothing is written back.
            attenDance.TimeFieldNodeMove(id, stype);
        }
        public void QueryKQInfoSummary() {
            string data = Request["data"];
            string key = Request["key"];
            string type = Request["type"];
            string showValueType = Request["ShowValueType"];
            // The summary uses type as a plain parameter here, so it never triggers the Excel
            // export route.
            Response.Write(attenDance.QueryKQInfoSummary(data, key, type, showValueType));
        }

        #region 导出Excel

        /// <summary>
        /// ValidateInput(false) lets the posted html, which holds markup, pass ASP.NET request
        /// validation, which would otherwise reject it.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public void ExportExcel(string html)
        {
            // Forces a download whose name comes from the current time in yyyyMMddHHmmss format,
            // giving fourteen digits plus ".xls".
            Response.ContentType = "application/force-download";
            Response.AddHeader("content-disposition", "attachment; filename=" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls");
            // The Excel namespace and the XML block inside the conditional comment let Excel open
            // the HTML as a workbook with one sheet named Report Data; other readers treat the
            // block as a comment.
            Response.Write("<html xmlns:x=\"urn:schemas-microsoft-com:office:excel\">");
            Response.Write("<head>");
            Response.Write("<META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
            Response.Write("<!--[if gte mso 9]><xml>");
            Response.Write("<x:ExcelWorkbook>");
            Response.Write("<x:ExcelWorksheets>");
            Response.Write("<x:ExcelWorksheet>");
            Response.Write("<x:Name>Report Data</x:Name>");
            Response.Write("<x:WorksheetOptions>");
            Response.Write("<x:Print>");
            Response.Write("<x:ValidPrinterInfo/>");
            Response.Write("</x:Print>");
            Response.Write("</x:WorksheetOptions>");
            Response.Write("</x:ExcelWorksheet>");
            Response.Write("</x:ExcelWorksheets>");
            Response.Write("</x:ExcelWorkbook>");
            Response.Write("</xml>");
            Response.Write("<![endif]--> ");
            // The posted html is written unchanged after the header.
            Response.Write(html);
            Response.Flush();
            // Flushes, then ends the response so nothing else is appended to the downloaded file.
            Response.End();
        }
        private bool IsExportExcel()
        {
            string type = Request["type"];
            // Only the exact lowercase value "excel" counts; "Excel" or an empty value returns
            // false.
            if (type != null && type == "excel") { return true; }
            return false;
        }
        private void PublicGetExcel(string data)
        {
            if (!this.IsExportExcel())
            {
                Response.Write(data);
            }
            else {
                this.PExportExcel(data);
            }
        }
        /// <summary>
        /// With the default isArrayList false, the JSON must decode to an object whose "data" entry
        /// holds the rows; that entry is encoded again and turned into a list. If decoding gives no
        /// object, the list stays empty.
        /// </summary>
        private void PExportExcel(string datajson, bool isArrayList = false)
        {
            // Any exception is caught and dropped, so a failed export ends with whatever was
            // already written to Response.
            try
            {
                ArrayList data = new ArrayList();

                if (isArrayList)
                {
                    data = APExternal.Decode(datajson) as ArrayList;
                }
                else {
                    Hashtable ds = APExternal.Decode(datajson) as Hashtable;
                    string _data = "";
                    if (ds != null) {
                        _data = APExternal.Encode(ds["data"]);
                        data = APExternal.ToArrayList(_data);
                    }
                }
                
                // Column definitions and the Excel value come from the request and go to
                // DaReport.ExportExcel together with the rows and the Response it writes to.
                string cs = Request["columns"];
                string excel = Request["Excel"];
                ArrayList columns = APExternal.ToArrayList(cs);
                daReport.ExportExcel(Response, columns, data, excel);
            }
            catch (Exception) { }
        }
        #endregion

        #region 时段规则列表
        public void QueryTKQRuleList() {
            // Handlers for time-period rules use DaTKQRule instead of DaAttendance.
            Response.Write(daTKQRule.QueryTKQRuleList());
        }
        public void QueryTKQRule() {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id)) {
                Response.Write(daTKQRule.QueryTKQRule(id));
            }
        }
        public void SaveTKQRule() {
            string data = Request["data"];
            if (!string.IsNullOrEmpty(data)) {
                // SaveTKQRule writes nothing back, while the remove handlers write the result
                // DaTKQRule returns.
                daTKQRule.SaveTKQRule(data);
            }
        }
        public void RemoveTKQRule() {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id)) {
                Response.Write(daTKQRule.RemoveTKQRule(id));
            }
        }

        public void SaveTKQRuleBindObject() {
            string data = Request["data"];
            if (!string.IsNullOrEmpty(data)) {
                // Bind data is passed through as raw text; an empty value makes the call a no-op
                // with an empty response.
                daTKQRule.SaveTKQRuleBindObject(data);
            }
        }
        
        public void RemoveTKQRuleBindObject()
        {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                Response.Write(daTKQRule.RemoveTKQRuleBindObject(id));
            }
        }
        #endregion



    }
}
