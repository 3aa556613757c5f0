/*
 * Turns door access events into attendance figures for several report views; the page-style views
 * return encoded hashtables and the month grid views return lists. The daily view queries in/out
 * events ordered by employee and time and groups them per employee and day in Lists through
 * AddEmp2List and AddEmpEvent. It pairs each in with the following out, totals the paired minutes
 * in MakeList and pages the flattened rows. The area views walk each employee's events date by
 * date and spread minutes over per-area columns or emit one row per in/out pair. The month grid
 * views collect a department subtree and a day header, then let parallel tasks append per-day rows
 * for chunks of 100 employees to one locked list while broadcasting progress.
 */
using NorleVo;
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using AcsLanguage;

namespace WebServer
{
    /**********************考勤分析*********************/
    public class DayWorkTime
    {
        /// <summary>
        /// 员工事件(只包括进出事件）
        /// </summary>
        public struct REmpEvent  //事件结构
        {
            /// <summary>
            /// Two kinds of "no event" exist: a never-filled struct has a null EventID, while the
            /// empty side of a half-open pair built by InsertOneEvent has an empty string. That is
            /// why the checks below test for both null and "".
            /// </summary>
            public string EventID;
            public System.DateTime EventTime;    //事件时间
            /// <summary>
            /// In SearchDayWorkTime isOut is always set to !isIn, so exactly one of the two flags
            /// holds there; FirstAccess and DoubleAccess test isIn first and fall through to isOut.
            /// </summary>
            public bool isIn;
            public bool isOut;
            public string EventType;    //事件类型
        }
        /// <summary>
        /// 员工对象
        /// </summary>
        public struct REmpObj
        {
            /// <summary>
            /// Together with KQDay this string is the key GetEmpIndex matches on, so one REmpObj
            /// exists per employee per calendar day.
            /// </summary>
            public string EmpID;     //人员ID
            public string EmployeeCode;//工号
            public string EmployeeName;//姓名
            public string EnglishName;//英文名
            public string DeptName;//部门
            public string JobName;//职位
            public string AccessName;//权限名称
            public string CardNo;//卡号
            public string AreaName;//区域名称
            public string Workinghour;
            public string Area1;
            public string Area2;
            public string Area3;
            public string Area4;
            public string AreaTime1;
            public string AreaTime2;
            public string AreaTime3;
            public string AreaTime4;
            public System.DateTime ClosingTime_A;
            public System.DateTime Timeon_A;
            public System.DateTime ClosingTime_B;
            public System.DateTime Timeon_B;
            public System.DateTime ClosingTime_C;
            public System.DateTime Timeon_C;
            public System.DateTime ClosingTime_D;
            public System.DateTime Timeon_D;
            public bool sex;//性别
            /// <summary>
            /// Set from EventTime.Date, so it is midnight of the event's day; GetEmpIndex compares
            /// it with that same midnight value.
            /// </summary>
            public System.DateTime KQDay;//考勤日期
            /// <summary>
            /// Filled by AddEmpEvent with the first in event that opened a pair, and never replaced
            /// afterwards. A day that only has out events leaves it default with a null EventID,
            /// and GetEventFromEmp then leaves the First text unset.
            /// </summary>
            public REmpEvent First;//首次（上班）
            /// <summary>
            /// Overwritten by every out event that InsertOneEvent records, so it ends as the latest
            /// recorded out of the day.
            /// </summary>
            public REmpEvent Last;//最后(下班)
            #region
            /// <summary>
            /// Updated after every incoming event, even one that DoubleAccess ignores. DoubleAccess
            /// reads it to drop an in that directly follows another in.
            /// </summary>
            public REmpEvent before;//上一次事件
            /// <summary>
            /// Created in AddEmp2List. The list is a reference held inside a struct, so every copy
            /// of the REmpObj made by Lists[i] points at the same list.
            /// </summary>
            public List<REventInOut> InOutEvent;//进出事件
            /// <summary>
            /// Sum, in minutes, over pairs that have both an in and an out, added up by MakeList;
            /// pairs missing either side add nothing.
            /// </summary>
            public int worktime;//上班时间（分钟）=下班事件-上班事件 进出事件的累计
            /// <summary>
            /// Number of complete pairs counted by MakeList; it stays 0 for a day with only
            /// unmatched events.
            /// </summary>
            public int Times;//出入几次
            /// <summary>
            /// Text built by MakeList such as "08:00:00-12:00:00 | 13:00:00-17:30:00", one "in-out"
            /// span per complete pair joined by " | ".
            /// </summary>
            public string RecStr;
            #endregion
        }
        /// <summary>
        /// 进出事件
        /// </summary>
        public struct REventInOut
        {
            /// <summary>
            /// Either side may be an event whose EventID is "", meaning the pair is still open on
            /// that side.
            /// </summary>
            public REmpEvent In;//进
            public REmpEvent Out;//出
            /// <summary>
            /// MakeList computes this on a local copy of each pair and adds it to REmpObj.worktime;
            /// the copy stored in InOutEvent keeps its earlier value.
            /// </summary>
            public int worktime;//上班时间（分钟）=下班事件-上班事件
        }
        /// <summary>
        /// Per-employee-per-day accumulators filled by AddEmp2List, finished by MakeList and
        /// flattened by GetEventFromEmp; each entry is a struct, so changes must be written back
        /// with Lists[i] = copy.
        /// </summary>
        public List<REmpObj> Lists;
        private Mediator mediator;
        /// <summary>
        /// The mediator supplies user filters, the in/out event type list and classification, and
        /// the broadcast channel used for progress messages.
        /// </summary>
        public DayWorkTime(Mediator mediator)
        {
            Lists = new List<REmpObj>();
            this.mediator = mediator;
        }
        /// <summary>
        /// Linear scan for the entry matching both EmpID and KQDay; returns -1 when none exists,
        /// which tells AddEmp2List to create a new entry.
        /// </summary>
        private int GetEmpIndex(string EmpID, DateTime KQDay)
        {
            for (int i = 0; i < Lists.Count; i++)
            {
                REmpObj t = Lists[i];
                if (t.EmpID == EmpID && t.KQDay == KQDay)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Routes the event through InsertOneEvent and uses its return value: -1 means a new pair
        /// was opened by an in, 1 means an out was recorded, and 0 means the event was ignored.
        /// Emp.before is updated in every case, so the next call sees this event as the previous
        /// one.
        /// </summary>
        private void AddEmpEvent(ref REmpObj Emp, REmpEvent e)
        {
            // For example, an in at 08:00 on an empty day returns -1 and sets First; an out at
            // 12:00 then returns 1 and sets Last; a second in at 08:05 right after the first in
            // returns 0 and changes neither.
            int index = InsertOneEvent(ref Emp, e);
            Emp.before = e;
            if (index < 0)
            {
                if (e.isIn && (Emp.First.EventID == null || Emp.First.EventID == ""))
                    Emp.First = e;
            }
            if (index > 0)
                Emp.Last = e;
        }
        /// <summary>
        /// Handles the first event of a day. An in opens a pair whose Out is the empty event, and
        /// an out creates a pair whose In is the empty event. It returns -1 or 1 to match
        /// AddEmpEvent's codes, and 0 only when neither flag is set.
        /// </summary>
        private int FirstAccess(ref REmpObj Emp, REmpEvent e, REmpEvent vETmp)
        {
            REventInOut item = new REventInOut();
            //如果是进门或者出门
            if (e.isIn)
            {
                item.Out = vETmp;
                item.In = e;
                Emp.InOutEvent.Add(item);
                return -1;
            }
            else if (e.isOut)
            {
                item.In = vETmp;
                item.Out = e;
                Emp.InOutEvent.Add(item);
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Handles every later event against the last pair. An in opens a new pair unless the
        /// previous event was also an in. An out always lands in the last pair's Out, so
        /// consecutive outs keep only the latest. For example, in 08:00, out 12:00, out 12:10
        /// leaves one pair 08:00-12:10.
        /// </summary>
        private int DoubleAccess(ref REmpObj Emp, REmpEvent e, REmpEvent vETmp, int index)
        {
            // Count is passed in, so decrementing turns it into the index of the last pair; item
            // is a copy of that pair because REventInOut is a struct.
            index--;
            REventInOut item = Emp.InOutEvent[index];
            //进门and再次进门   跳出
            if (Emp.before.isIn && e.isIn)
            {
                // An in directly after an in is dropped, keeping the earliest entry time of that
                // stretch.
                return 0;
            }
            if (e.isIn)
            {
                // Reuses the copied last pair as a template for the new pair, replacing both
                // sides, and appends it rather than overwriting the last pair.
                item.Out = vETmp;
                item.In = e;
                Emp.InOutEvent.Add(item);
                return -1;
            }
            if (e.isOut)
            {
                // The change is made on the copy, so it is stored back at the same index; without
                // that write the list would keep the old Out.
                item.Out = e;
                Emp.InOutEvent[index] = item;

                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Dispatches on whether the day already has pairs. It hands both helpers an event with
        /// EventID "" to use as the missing side of a pair.
        /// </summary>
        private int InsertOneEvent(ref REmpObj Emp, REmpEvent e)
        {
            int index = Emp.InOutEvent.Count;
            // The empty EventID is what MakeList and AddEmpEvent later treat as "side not filled".
            REmpEvent vETmp = new REmpEvent();
            vETmp.EventID = "";
            if (index == 0)
            {
                return FirstAccess(ref Emp, e, vETmp);
            }
            else
            {
                return DoubleAccess(ref Emp, e, vETmp, index);
            }
        }
        /// <summary>
        /// Walks every pair of one employee-day and counts only pairs with both sides set. It adds
        /// their minutes to worktime, bumps Times and appends the span text to RecStr. It must run
        /// once per entry after all events are added; running it again would double the totals,
        /// because nothing is reset here.
        /// </summary>
        private void MakeList(ref REmpObj Emp)
        {
            for (var i = 0; i < Emp.InOutEvent.Count; i++)
            {
                REventInOut t = Emp.InOutEvent[i];
                // A pair opened by an in but never closed, or closed by an out with no in, fails
                // one of these checks and contributes nothing.
                if (t.In.EventID != null && t.In.EventID != "")
                    if (t.Out.EventID != null && t.Out.EventID != "")
                    {
                        // Minutes are absolute and rounded by Convert.ToInt32; for example,
                        // 08:00:00 to 12:00:00 gives 240, and 13:00:00 to 17:30:00 gives 270.
                        t.worktime = Convert.ToInt32(Math.Abs((t.Out.EventTime - t.In.EventTime).TotalMinutes));
                        string str = t.In.EventTime.ToString("HH:mm:ss") + "-" + t.Out.EventTime.ToString("HH:mm:ss");
                        // The first span is written without a separator; later spans are prefixed
                        // with " | ".
                        if (Emp.RecStr == null || Emp.RecStr == "")
                            Emp.RecStr += str;
                        else
                            Emp.RecStr += " | " + str;
                        Emp.worktime += t.worktime;
                        Emp.Times = Emp.Times + 1;
                    }
            }
        }
        /// <summary>
        /// Turns each non-empty hashtable value into an AND clause of the form " and ((Key )value)
        /// ". The value is placed right after the column name, so it must be a SQL fragment that
        /// completes an expression on that column, such as the strings built by
        /// APSystem.GetSelctInStr. Entries with null, empty or non-string values add nothing.
        /// </summary>
        private string CheckIsNullOrEmpty(Hashtable ht)
        {
            string res = "";
            foreach (DictionaryEntry de in ht)
            {
                if (!string.IsNullOrEmpty(de.Value as string))
                {
                    // The clauses are joined with AND, so the unspecified Hashtable enumeration
                    // order does not change the meaning of the query.
                    res += string.Format(" and (({0} )" + de.Value + ") ", de.Key);
                }
            }
            return res;
        }
        /// <summary>
        /// Flattens Lists into RRecEvent records in list order for sorting and paging. First and
        /// Last are formatted as HH:mm:ss only when their EventID is non-null, and worktime is
        /// copied only when positive.
        /// </summary>
        private ArrayList GetEventFromEmp()
        {
            int count = Lists.Count;
            ArrayList list = new ArrayList();
            for (int i = 0; i < count; i++)
            {
                RRecEvent rec = new RRecEvent();
                REmpObj emp = Lists[i];
                rec.KQDay = emp.KQDay;
                rec.AccessName = emp.AccessName;
                rec.CardNo = emp.CardNo;
                rec.DeptName = emp.DeptName;
                rec.JobName = emp.JobName;
                rec.EmpID = emp.EmpID;
                rec.EmployeeCode = emp.EmployeeCode;
                rec.EmployeeName = emp.EmployeeName;
                rec.AreaName = emp.AreaName;
                // A day that only had outs has a default First with a null EventID, so its First
                // text is left unset instead of showing the default time.
                if (emp.First.EventID != null)
                    rec.First = emp.First.EventTime.ToString("HH:mm:ss");
                if (emp.Last.EventID != null)
                    rec.Last = emp.Last.EventTime.ToString("HH:mm:ss");

                if (emp.worktime > 0)
                    rec.worktime = emp.worktime;
                rec.RecStr = emp.RecStr;
                rec.Times = emp.Times;
                rec.Sex = emp.sex;
                list.Add(rec);
            }
            return list;
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null becomes an
        /// empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        /// <summary>
        /// Rebuilds a comma-separated id list by trimming each piece and converting it with
        /// APExternal.ToInt, using 0 as the fallback. The joined result therefore holds integers
        /// only, for example "3, 5" becomes "3,5".
        /// </summary>
        private static string ToIdList(string ids)
        {
            return string.Join(",", ids.Split(',').Select(id => APExternal.ToInt(id.Trim(), 0)));
        }
        /// <summary>
        /// Builds the event query shared by the daily and area reports. It restricts rows to the
        /// date range, the controller type and the user's stored employee, controller, department,
        /// door, job and area filters. It then applies the in/out event types, the quick-search key
        /// and explicit employee, department, job and area values. The final order by EmployeeID,
        /// EventTime is required by SearchDayWorkTime, whose pairing assumes each employee's events
        /// arrive in time order.
        /// </summary>
        private void Buildsql(ref string sql, string vFrmDate, string vToDate, string userid, string key, int EmployeeID, int DeptID, int JobID, int AreaID = 0)
        {

            // The user's saved filter for the worktime report is fetched once, and each field
            // filter is carved out of it and converted into an in-list fragment for
            // CheckIsNullOrEmpty.
            string userTFilter = mediator.GetFilter(userid, "RWorktime", "");
            string EmpFilter = APSystem.GetSelctInStr(mediator.GetFieldFilter(userTFilter, "Emp")); ;
            string ControlFilter = APSystem.GetSelctInStr(mediator.GetFieldFilter(userTFilter, "Control"));
            string DeptFilter = APSystem.GetSelctInStr(mediator.GetFieldFilter(userTFilter, "Dept"));
            string DoorFilter = APSystem.GetSelctInStr(mediator.GetFieldFilter(userTFilter, "Door"));
            string JobFilter = APSystem.GetSelctInStr(mediator.GetFieldFilter(userTFilter, "Job"));
            //取得过优控制器过来的事件
            sql = "select EventID, EventTime, EmployeeID, PhotoFileName, CardNo, ControlID, DoorID, EventType, Modify, UserID, " +
            "Event, AreaID, DoorName, Name, JobID, DeptID, EmployeeCode, EmployeeName, EnglishName, DeptName,JobName,AccessName, " +
            "EmpEnable, BeKQ, Leave, Sex ,eventid as id, AreaName from VEventEmpOn where (EmployeeID>0) and ((EventTime >= '" + SqlText(vFrmDate) + "' ) and (EventTime<= '" + SqlText(vToDate) + "' )) ";
            // DBUtil.GetControllerType supplies a complete condition, so it is joined with a plain
            // " and ".
            sql += " and " + DBUtil.GetControllerType();

            //数据过滤
            string areaIDs = mediator.GetUserAreas(userid);  //获取用户区域设置中的区域
            string deptIDs = mediator.GetUserDept(userid);  //获取用户部门管理权限设置中的部门

            // Keys are column names of VEventEmpOn; CheckIsNullOrEmpty uses each key as the column
            // the fragment applies to.
            Hashtable t = new Hashtable();
            t.Add("EmployeeID", EmpFilter);
            t.Add("ControlID", ControlFilter);
            // An area setting of "0" adds no AreaID clause, leaving areas unrestricted.
            if (areaIDs != "0")
                t.Add("AreaID", APSystem.GetSelctInStr(areaIDs));
            t.Add("DeptID", DeptFilter);
            // The user's department permission replaces the filter-derived department fragment
            // rather than adding to it, unless the permission value is "0".
            if (deptIDs != "0")
                t["DeptID"] = APSystem.GetSelctInStr(deptIDs);
            t.Add("DoorID", DoorFilter);
            t.Add("JobID", JobFilter);
            // A caller-supplied area replaces the user's area permission fragment; the same area
            // is also added as an equality clause further down.
            if (AreaID != 0)
            {
                t["AreaID"] = APSystem.GetSelctInStr(AreaID.ToString());
            }
            sql += CheckIsNullOrEmpty(t);
            // Only in/out event types count, since the pairing logic treats every row as either an
            // in or an out.
            sql += " and (EventType in(" + mediator.EventIsInOutStr() + ")) ";
            if (!string.IsNullOrEmpty(key))   // 用于快速查询
            {
                // The key is quote-escaped once and then reused in every LIKE, so a match in any
                // listed column keeps the row.
                key = SqlText(key);
                sql += " and ((CardNo like '%" + key + "%') "
                + " or (Event like '%" + key + "%') "
                + " or (EmployeeCode like '%" + key + "%') "
                + " or (AccessName  like '%" + key + "%') "
                + " or (DeptName like '%" + key + "%') "
                + " or (JobName  like '%" + key + "%') "
                + " or (DoorName like '%" + key + "%') "
                + " or (EmployeeName like '%" + key + "%') "
                + " or (Name like '%" + key + "%') "
                + " or (EnglishName like '%" + key + "%')) ";
            }

            // Zero means "any"; department, job and area below use "> 0" instead, so negative
            // values also mean no restriction there.
            if (EmployeeID != 0)
            {
                sql += " and (EmployeeID=" + EmployeeID.ToString() + ")";
            }
            if (DeptID > 0)
            {
                sql += " and (DeptID=" + DeptID.ToString() + ")";
            }

            if (JobID > 0)
            {
                sql += " and (JobID=" + JobID.ToString() + ")";
            }
            if (AreaID > 0)
            {
                sql += " and (AreaID=" + AreaID.ToString() + ")";
            }

            // The order is what lets AddEmp2List and DoubleAccess treat consecutive rows as a
            // timeline per employee.
            sql += " order by EmployeeID,EventTime";
        }
        /// <summary>
        /// Leaner query for the month grids and the first/last view: it selects only the columns
        /// those callers read. It applies no per-user filters, only date range, controller type,
        /// in/out types, key and explicit employee, department, job and area. DeptID is an object
        /// so callers can pass either a single id or a comma list.
        /// </summary>
        private void Buildsql2(ref string sql, string vFrmDate, string vToDate, string userid, string key, int EmployeeID, object DeptID, int JobID, int AreaID = 0)
        {
            // Reader and DoorName are selected because TaskCardEventFistLast2 uses them to pick a
            // door label via GetDoorName.
            sql = "select EventTime, EmployeeID,EventType,DeptID,JobID,[Event],DoorName,Reader from VEventEmpOn where (EmployeeID>0) and ((EventTime >= '" + SqlText(vFrmDate) + "' ) and (EventTime<= '" + SqlText(vToDate) + "' )) ";
            sql += " and " + DBUtil.GetControllerType();
            sql += " and (EventType in(" + mediator.EventIsInOutStr() + ")) ";
            if (!string.IsNullOrEmpty(key))   // 用于快速查询
            {
                key = SqlText(key);
                sql += " and ((CardNo like '%" + key + "%') "
                + " or (Event like '%" + key + "%') "
                + " or (EmployeeCode like '%" + key + "%') "
                + " or (AccessName  like '%" + key + "%') "
                + " or (DeptName like '%" + key + "%') "
                + " or (JobName  like '%" + key + "%') "
                + " or (DoorName like '%" + key + "%') "
                + " or (EmployeeName like '%" + key + "%') "
                + " or (Name like '%" + key + "%') "
                + " or (EnglishName like '%" + key + "%')) ";
            }
            if (EmployeeID != 0)
            {
                sql += " and (EmployeeID=" + EmployeeID.ToString() + ")";
            }
            // A value containing a comma, such as "3,5", becomes an in-list cleaned by ToIdList.
            // Any other value is converted to an integer and only restricts the query when it is
            // positive.
            string deptStr = APExternal.ToString(DeptID, "");
            if (deptStr.Contains(","))
            {
                sql += " and DeptID in(" + ToIdList(deptStr) + ")";
            }
            else
            {
                int deptId = APExternal.ToInt(DeptID, 0);
                if (deptId > 0)
                {
                    sql += " and (DeptID=" + deptId.ToString() + ")";
                }
            }
            if (JobID > 0)
            {
                sql += " and (JobID=" + JobID.ToString() + ")";
            }
            if (AreaID > 0)
            {
                sql += " and (AreaID=" + AreaID.ToString() + ")";
            }
            sql += " order by EmployeeID,EventTime";
        }
        /// <summary>
        /// Runs the daily worktime report. It queries events, feeds each row into the
        /// per-employee-day accumulators and finishes each entry with MakeList. It then flattens,
        /// sorts and pages the rows and returns { data, total } encoded. The total is the number of
        /// employee-days before paging.
        /// </summary>
        public string SearchDayWorkTime(APPage page, Hashtable hs)
        {
            string sql = "";
            // Dates come straight from the hashtable, so a missing FrmDate or ToDate key throws
            // here; department, job and area come from the page object.
            Buildsql(ref sql, hs["FrmDate"].ToString(), hs["ToDate"].ToString(), page.Userid, page.Key,
                APExternal.ToInt(hs["EmployeeID"], 0), page.DeptID, page.JobID, page.areaID);
            ArrayList eventRows = DBSys.Select(sql);
            int count = eventRows.Count;
            for (int i = 0; i < count; i++)
            {
                Hashtable ht = (Hashtable)eventRows[i];
                if (ht != null)
                {
                    string empid = APExternal.ToString(ht["EmployeeID"], "");
                    REmpEvent e;
                    e.EventID = APExternal.ToString(ht["EventID"], "");
                    // A missing or unreadable EventTime falls back to the current time, which puts
                    // that event on today's KQDay.
                    e.EventTime = APExternal.ToDate(ht["EventTime"], DateTime.Now);
                    e.EventType = APExternal.ToString(ht["EventType"], "");
                    e.isIn = mediator.EventIsIn(e.EventType);
                    // Every row is classified as either in or out, so the "neither" branches of
                    // FirstAccess and DoubleAccess do not occur on this path.
                    e.isOut = !e.isIn;
                    AddEmp2List(empid, e, ht);
                }
            }
            // MakeList runs once per entry, and only after all events are added, because totals
            // depend on the final pairs.
            count = Lists.Count;
            for (int i = 0; i < count; i++)
            {
                // The entry is a struct, so it is copied out, modified through ref and written
                // back; without the write-back the totals would be lost.
                REmpObj Emp = Lists[i];
                MakeList(ref Emp);
                Lists[i] = Emp;
            }
            // GetEventFromEmp reads the finished entries, so this call must follow the MakeList
            // loop.
            ArrayList list = GetEventFromEmp();
            count = list.Count;
            list.Sort(new DayWorkTimeCompare(page.Sortfield, page.Sortorder));
            // Sorting happens on the full list before paging, so the requested page reflects the
            // global order.
            ArrayList DataSort = APSystem.GetSelectAryObj(list, page.Key, page.Index, page.Size);
            list.Clear();
            list = (ArrayList)DataSort.Clone();
            Hashtable result = new Hashtable();
            result["data"] = list;
            // total keeps the count captured before paging, so the client can compute page
            // numbers.
            result["total"] = count;
            return APExternal.Encode(result);
        }
        /// <summary>
        /// Adds one event to the entry for that employee and day, creating the entry from the event
        /// row's employee columns when none exists yet. Later rows for the same day only contribute
        /// their event, so descriptive fields come from the day's first row.
        /// </summary>
        void AddEmp2List(string empid, REmpEvent e, Hashtable rec)
        {
            REmpObj vEmp;
            // The day key is the event's date, so an employee who badges across midnight gets two
            // separate entries.
            int index = GetEmpIndex(empid, e.EventTime.Date);
            if (index >= 0)
            {
                vEmp = Lists[index];
                AddEmpEvent(ref vEmp, e);
                // Writes the modified copy back, since Lists holds structs by value.
                Lists[index] = vEmp;
            }
            else
            {
                // A fresh entry needs its own InOutEvent list before AddEmpEvent runs, otherwise
                // InsertOneEvent would read Count on a null list.
                vEmp = new REmpObj();
                vEmp.KQDay = e.EventTime.Date;
                vEmp.EmpID = APExternal.ToString(rec["EmployeeID"], "");
                vEmp.sex = APExternal.ToBoolean(rec["Sex"]);
                vEmp.CardNo = APExternal.ToString(rec["CardNo"], "");
                vEmp.EmployeeCode = APExternal.ToString(rec["EmployeeCode"], "");
                vEmp.EmployeeName = APExternal.ToString(rec["EmployeeName"], "");
                vEmp.EnglishName = APExternal.ToString(rec["EnglishName"], "");
                vEmp.DeptName = APExternal.ToString(rec["DeptName"], "");
                vEmp.JobName = APExternal.ToString(rec["JobName"], "");
                vEmp.AreaName = APExternal.ToString(rec["AreaName"], "");
                vEmp.AccessName = APExternal.ToString(rec["AccessName"], "");
                vEmp.InOutEvent = new List<REventInOut>();
                AddEmpEvent(ref vEmp, e);
                Lists.Add(vEmp);
            }
        }
        /**区域考勤统计报表*/
        public string SearchDayWorkTimeArea(APPage page, Hashtable hs)
        {
            // Builds the per-area minute report. It queries events for every area, loads all areas
            // to become columns, and creates one output row per employee per date with minutes per
            // area and their sum in AreaCount. The caller's area selection is not applied here,
            // since 0 is passed as AreaID.
            string sql = "";
            Buildsql(ref sql, hs["FrmDate"].ToString(), hs["ToDate"].ToString(), page.Userid, page.Key,
                APExternal.ToInt(hs["EmployeeID"], 0), page.DeptID, page.JobID, 0);
            DataTable dtTemp = DBSys.QueryDataTable(sql);
            //取得区域数据 销售模式取得销售区域
            sql = "SELECT t.AreaID, t.AreaName FROM TArea t";
            // Every area name from TArea becomes both a column of dtNew and a key of the per-row
            // minute table, so these names decide which areas can receive minutes.
            DataTable dtTempArea = DBSys.QueryDataTable(sql);
            //创建新Datatable
            DataTable dtNew = GetNewDayWorkTimeArea(dtTempArea);

            //对合并后的Datatable排序，并生成新的Datataable
            EnumerableRowCollection<DataRow> drRows = dtTemp.AsEnumerable();
            try
            {
                //存在多个区域的员工
                var distEmp = drRows.Select(t => t["EmployeeID"].ToString()).Distinct();
                foreach (var eid in distEmp)
                {
                    try
                    {
                        // This query is lazy, so it is re-evaluated each time it is enumerated
                        // inside the date loop.
                        var distemprow = drRows.Where(t => t["EmployeeID"].ToString() == eid).OrderBy(t => DateTime.Parse(t["EventTime"].ToString()));

                        // Distinct dates are taken as short-format strings and ordered as strings;
                        // each string is later extended with " 00:00:00" or " 23:59:59" to mark
                        // day boundaries.
                        var disttime = distemprow.Select(t => DateTime.Parse(t["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat)).Distinct().OrderBy(t => t);
                        foreach (var time in disttime)
                        {
                            // One output row per employee per date; its identity columns come from
                            // the employee's earliest event overall.
                            DataRow drNew = dtNew.NewRow();

                            var dr1 = distemprow.First();
                            drNew["CardNo"] = dr1["CardNo"].ToString();
                            drNew["EmployeeCode"] = dr1["EmployeeCode"].ToString();
                            drNew["EmployeeName"] = dr1["EmployeeName"].ToString();
                            drNew["DeptName"] = dr1["DeptName"].ToString();
                            drNew["JobName"] = dr1["JobName"].ToString();
                            drNew["EventTime"] = time;
                            int areacountsum = 0;

                            bool bfrom = false;

                            // Every area starts at 0 for each date, so areas with no presence
                            // still show a zero column.
                            Hashtable htTemp = new Hashtable();
                            foreach (DataRow row in dtTempArea.Rows)
                            {
                                htTemp[row["AreaName"].ToString()] = 0;
                            }

                            // Within a date the walk follows numeric EventID order rather than
                            // EventTime; a non-numeric EventID makes int.Parse throw and ends this
                            // employee.
                            var distrow = distemprow.Where(t => DateTime.Parse(t["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == time)
                                .OrderBy(t => int.Parse(t["EventID"].ToString()));
                            string starttime = "";
                            string lasttime = "";
                            string startarea = "";
                            int tempcount = 0;

                            foreach (var dr in distrow)
                            {
                                //最开始不一定是第一条数据，找最开始的有区域的第一条数据
                                if (!bfrom)
                                {
                                    // The first event of the date decides how the day opens. No
                                    // area means presence is assumed from midnight with no area
                                    // yet, and an in starts a stay in its area. An out credits its
                                    // area with the minutes since midnight.
                                    bfrom = true;
                                    if (dr["AreaName"].ToString() == "")
                                    {
                                        // The midnight start is later closed in the "different
                                        // area" branch, which credits the elapsed minutes to the
                                        // area of the next event that has one.
                                        starttime = DateTime.Parse(time + " 00:00:00").ToString(AcsTime.TimeLongFormat);
                                    }
                                    else
                                    {
                                        if (EventTypeHandle.IsInEventType(dr["EventType"]))
                                        {
                                            starttime = dr["EventTime"].ToString();
                                            startarea = dr["AreaName"].ToString();
                                        }
                                        else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                                        {

                                            // For example, an out from area A at 07:30 as the
                                            // date's first event credits A with 450 minutes,
                                            // counted from 00:00:00.
                                            tempcount = int.Parse((DateTime.Parse(dr["EventTime"].ToString()) - DateTime.Parse(time + " 00:00:00")).TotalMinutes.ToString("0"));
                                            htTemp[dr["AreaName"].ToString()] = APExternal.ToInt(htTemp[dr["AreaName"].ToString()],0) + tempcount;
                                        }
                                    }
                                }
                                else
                                {
                                    // Events without an area name are skipped after the first one;
                                    // they neither open nor close a stay.
                                    if (dr["AreaName"].ToString() == "")
                                    {
                                        continue;
                                    }
                                    //区域不同，切换
                                    if (dr["AreaName"].ToString() == startarea)
                                    {
                                        // In the same area, an in only starts a stay when none is
                                        // open, and an out closes the open stay and credits its
                                        // minutes. For example, in 08:00 and out 12:00 in area A
                                        // add 240 to A.
                                        if (EventTypeHandle.IsInEventType(dr["EventType"]))
                                        {

                                            if (starttime == "")
                                            {
                                                starttime = dr["EventTime"].ToString();
                                                startarea = dr["AreaName"].ToString();
                                            }
                                        }
                                        else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                                        {
                                            // An out with no open stay in this area records
                                            // lasttime but credits nothing.
                                            lasttime = dr["EventTime"].ToString();
                                            if (starttime != "")
                                            {
                                                tempcount = int.Parse((DateTime.Parse(lasttime) - DateTime.Parse(starttime)).TotalMinutes.ToString("0"));
                                                htTemp[dr["AreaName"].ToString()] = APExternal.ToInt(htTemp[dr["AreaName"].ToString()],0) + tempcount;

                                                starttime = "";
                                                lasttime = "";
                                                startarea = "";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //上一个区域最后出去
                                        if (starttime != "")
                                        {
                                            // Moving to another area closes the open stay at this
                                            // event's time and credits it to the previous area. A
                                            // stay opened at midnight has no area yet, so it is
                                            // credited to the area of this event instead.
                                            tempcount = int.Parse((DateTime.Parse(dr["EventTime"].ToString()) - DateTime.Parse(starttime)).TotalMinutes.ToString("0"));
                                            // This covers the midnight-start case from the first
                                            // event, where startarea was left empty.
                                            if (startarea == "")
                                            {
                                                startarea = dr["AreaName"].ToString();
                                            }
                                            htTemp[startarea] = APExternal.ToInt(htTemp[startarea],0) + tempcount;
                                            starttime = "";
                                            startarea = "";
                                        }
                                        if (EventTypeHandle.IsInEventType(dr["EventType"]))
                                        {
                                            if (starttime == "")
                                            {
                                                starttime = dr["EventTime"].ToString();
                                                startarea = dr["AreaName"].ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            // A stay still open at the end of the date is credited up to 23:59:59.
                            // For example, in area B at 13:00 adds 660 minutes, because 659.98
                            // rounds to 660.
                            if(starttime!="" && startarea!="")
                            {
                                // The "0" format rounds TotalMinutes to a whole number before
                                // int.Parse, so each credited stay is an integer number of
                                // minutes.
                                tempcount = int.Parse((DateTime.Parse(time + " 23:59:59") - DateTime.Parse(starttime)).TotalMinutes.ToString("0"));
                                htTemp[startarea] = APExternal.ToInt(htTemp[startarea], 0) + tempcount;
                                starttime = "";
                                startarea = "";
                            }
                            areacountsum = 0;
                            // Copies each area's minutes into its column and sums them into
                            // AreaCount. Each key must match a column created from TArea; the
                            // DataRow indexer throws for an unknown column name, which ends this
                            // employee through the catch.
                            foreach (DictionaryEntry de in htTemp)
                            {
                                drNew[de.Key.ToString()] = de.Value;
                                areacountsum += APExternal.ToInt(de.Value, 0);
                            }
                            drNew["AreaCount"] = areacountsum.ToString();
                            dtNew.Rows.Add(drNew);
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }
                // total counts every built row, before the page is cut out of dtNew.
                Hashtable result = new Hashtable();
                ArrayList list = GetEventFromEmp();
                result["total"] = dtNew.Rows.Count;
                list.Sort(new DayWorkTimeCompare(page.Sortfield, page.Sortorder));
                // Paging is applied to the DataTable overload of APSystem.GetSelectAryObj with the
                // page key, index and size.
                DataTable DataSort = APSystem.GetSelectAryObj(dtNew, page.Key, page.Index, page.Size);
                result["data"] = DataSort;
                return APExternal.Encode(result);
            }
            catch (Exception ex)
            {
                // Any failure outside the per-employee loop returns whatever rows dtNew already
                // holds, with total forced to 0.
                Hashtable result = new Hashtable();
                result["data"] = dtNew;
                result["total"] = 0;
                return APExternal.Encode(result);
            }
        }


        /// <summary>
        /// Builds a stay list per area. For each employee and date it matches an in to a later out
        /// in the same area and emits one row with InTime, OutTime and minutes in AreaOne. A final
        /// summary row holds the total minutes of all rows. Unlike the area report, this one passes
        /// the page's area to the query.
        /// </summary>
        public string SearchDayWorkTimeInOut(APPage page, Hashtable hs)
        {
            string sql = "";
            Buildsql(ref sql, hs["FrmDate"].ToString(), hs["ToDate"].ToString(), page.Userid, page.Key,
                APExternal.ToInt(hs["EmployeeID"], 0), page.DeptID, page.JobID, page.AreaID);
            DataTable dtTemp = DBSys.QueryDataTable(sql);
            //取得区域数据 销售模式取得销售区域
            sql = "SELECT t.AreaID, t.AreaName FROM TArea t";
            DataTable dtTempArea = DBSys.QueryDataTable(sql);
            //创建新Datatable
            DataTable dtNew = GetNewDayWorkTimeArea(dtTempArea);

            //对合并后的Datatable排序，并生成新的Datataable
            EnumerableRowCollection<DataRow> drRows = dtTemp.AsEnumerable();
            try
            {
                //存在多个区域的员工
                int areaonesum = 0;
                // areaonesum is shared across all employees, so the closing summary row totals
                // minutes for the whole result, not per employee.
                var distEmp = drRows.Select(t => t["EmployeeID"].ToString()).Distinct();
                foreach (var eid in distEmp)
                {
                    try
                    {
                        // Same per-employee, per-date grouping as the area report; a failure
                        // inside one employee is caught and the remaining employees still run.
                        var distemprow = drRows.Where(t => t["EmployeeID"].ToString() == eid).OrderBy(t => DateTime.Parse(t["EventTime"].ToString()));

                        var disttime = distemprow.Select(t => DateTime.Parse(t["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat))
                            .Distinct().OrderBy(t => t);
                        foreach (var time in disttime)
                        {
                            // bfrom marks that an in with an area has been found and a stay is
                            // open; it is cleared after each completed pair or area change.
                            bool bfrom = false;
                            Hashtable htTemp = new Hashtable();
                            foreach (DataRow row in dtTempArea.Rows)
                            {
                                htTemp[row["AreaName"].ToString()] = 0;
                            }

                            // Events are walked in numeric EventID order within the date, as in
                            // the area report.
                            var distrow = distemprow.Where(t => DateTime.Parse(t["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == time)
                                .OrderBy(t => int.Parse(t["EventID"].ToString()));
                            string starttime = "";
                            string lasttime = "";
                            string startarea = "";
                            foreach (var dr in distrow)
                            {
                                //最开始不一定是第一条数据，找最开始的有区域的第一条数据
                                if (!bfrom)
                                {
                                    // Before a stay opens, events without an area and outs are
                                    // skipped; only an in with an area can open a stay.
                                    if(dr["AreaName"].ToString() == "")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // Opening sets start time, start area and bfrom together,
                                        // so starttime is never empty while bfrom is true.
                                        if (EventTypeHandle.IsInEventType(dr["EventType"]))
                                        {
                                            starttime = dr["EventTime"].ToString();
                                            startarea = dr["AreaName"].ToString();
                                            bfrom = true;
                                        }
                                    }
                                }
                                else
                                {

                                    //区域不同重置
                                    if (dr["AreaName"].ToString() == "")
                                    {
                                        continue;
                                    }
                                    // An out in the start area closes the pair and produces a row.
                                    // For example, in A 08:00 and out A 11:30 gives AreaOne 210; a
                                    // second in in the same area while open is ignored.
                                    if (dr["AreaName"].ToString() == startarea)
                                    {
                                        if (EventTypeHandle.IsInEventType(dr["EventType"]))
                                        {

                                            if (starttime == "")
                                            {
                                                starttime = dr["EventTime"].ToString();
                                                startarea = dr["AreaName"].ToString();
                                            }
                                        }
                                        else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                                        {
                                            // The row is only added when a start time exists. Its
                                            // identity columns come from the employee's earliest
                                            // event, and EventTime holds the date string.
                                            DataRow drNew = dtNew.NewRow();

                                            var dr1 = distemprow.First();
                                            drNew["CardNo"] = dr1["CardNo"].ToString();
                                            drNew["EmployeeCode"] = dr1["EmployeeCode"].ToString();
                                            drNew["EmployeeName"] = dr1["EmployeeName"].ToString();
                                            drNew["DeptName"] = dr1["DeptName"].ToString();
                                            drNew["JobName"] = dr1["JobName"].ToString();
                                            drNew["EventTime"] = time;
                                            drNew["AreaName"] = dr["AreaName"].ToString();
                                            lasttime = dr["EventTime"].ToString();
                                            drNew["OutTime"] = lasttime;

                                            // After adding the row the state is reset, so the next
                                            // in with an area starts a new pair.
                                            if (starttime != "")
                                            {
                                                drNew["InTime"] = starttime;
                                                int tempcount = int.Parse((DateTime.Parse(lasttime) - DateTime.Parse(starttime)).TotalMinutes.ToString("0"));
                                                drNew["AreaOne"] = tempcount;
                                                starttime = "";
                                                lasttime = "";
                                                startarea = "";
                                                bfrom = false;
                                                areaonesum += tempcount;
                                                dtNew.Rows.Add(drNew);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An event in a different area discards the open stay
                                        // without producing a row. That event is not taken as a
                                        // new start; the search resumes with the next event. For
                                        // example, in B 12:00 followed by out A 13:00 yields
                                        // nothing.
                                        bfrom = false;
                                        starttime = "";
                                        lasttime = "";
                                        startarea = "";
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }

                //统计行
                DataRow drNew2 = dtNew.NewRow();
                // The summary row leaves identity columns empty and shows the localized "total"
                // label in the name column.
                drNew2["CardNo"] = "";
                drNew2["EmployeeCode"] = "";
                drNew2["EmployeeName"] = AcsLanguage.ChangeLang.GetBackstageString("total", "Backstage");
                drNew2["DeptName"] = "";
                drNew2["JobName"] = "";
                drNew2["EventTime"] = "";
                // AreaOne here is the sum of every pair's minutes added above.
                drNew2["AreaOne"] = areaonesum;
                dtNew.Rows.Add(drNew2);

                Hashtable result = new Hashtable();
                ArrayList list = GetEventFromEmp();
                // The count includes the summary row, which is paged along with the data rows.
                result["total"] = dtNew.Rows.Count;
                list.Sort(new DayWorkTimeCompare(page.Sortfield, page.Sortorder));
                DataTable DataSort = APSystem.GetSelectAryObj(dtNew, page.Key, page.Index, page.Size);
                result["data"] = DataSort;
                return APExternal.Encode(result);
            }
            catch (Exception ex)
            {
                // On an outer failure the rows built so far are returned unpaged with total 0.
                Hashtable result = new Hashtable();
                result["data"] = dtNew;
                result["total"] = 0;
                return APExternal.Encode(result);
            }
        }
        /// <summary>
        /// Creates the report table: fixed text columns used by both area reports, plus one text
        /// column per area name from adt. DataColumnCollection.Add throws DuplicateNameException
        /// when two areas share a name or an area is named like a fixed column, such as "AreaName".
        /// </summary>
        private DataTable GetNewDayWorkTimeArea(DataTable adt)
        {
            DataTable dtnew = new DataTable();
            dtnew.Columns.Add("EventTime", typeof(string));
            dtnew.Columns.Add("CardNo", typeof(string));
            dtnew.Columns.Add("EmployeeCode", typeof(string));
            dtnew.Columns.Add("EmployeeName", typeof(string));
            dtnew.Columns.Add("DeptName", typeof(string));
            dtnew.Columns.Add("JobName", typeof(string));
            dtnew.Columns.Add("AreaCount", typeof(string));
            dtnew.Columns.Add("AreaName", typeof(string));
            dtnew.Columns.Add("AreaOne", typeof(string));
            dtnew.Columns.Add("InTime", typeof(string));
            dtnew.Columns.Add("OutTime", typeof(string));
            // Column order follows the row order of the TArea query.
            foreach (DataRow dr in adt.Rows)
            {
                dtnew.Columns.Add(dr["AreaName"].ToString(), typeof(string));
            }
            return dtnew;
        }
        #region 按天统计"区域"考勤 使用任务
        /// <summary>
        /// Runs QueryWorkCountData on a new task and blocks on Result, so the caller still waits
        /// for the whole computation. Exceptions inside QueryWorkCountData are already caught there
        /// and turned into an empty list.
        /// </summary>
        public ArrayList QueryWorkCountData1(string json, Hashtable pdata)
        {
            var task = new Task<ArrayList>(() => QueryWorkCountData(json, pdata));
            task.Start();
            var result = task.Result;
            return result;
        }
        #endregion
        #region 按天统计"区域"考勤 不使用任务
        /// <summary>
        /// Builds the monthly per-day minutes grid. It resolves the month and filters, and queries
        /// events once. It puts two header rows from QueryKQInfoSummaryDate into the result, then
        /// collects the selected department and all its descendants. Enabled, non-deleted employees
        /// that match are split into chunks of 100 and run through TaskCount on parallel tasks. The
        /// result is [day numbers, weekday labels, rows], or an empty list when no employee matches
        /// or anything throws.
        /// </summary>
        public ArrayList QueryWorkCountData(string json, Hashtable pdata)
        {
            try
            {
                Hashtable ht = new Hashtable();
                string vFrmTime = "";
                string vToTime = "";
                string vkey = APExternal.ToString(pdata["key"], "");
                string vDeptID = APExternal.ToString(pdata["DeptID"], "0");
                string vJobID = APExternal.ToString(pdata["JobID"], "0");
                string vAreaID = APExternal.ToString(pdata["AreaID"], "0");
                string vUserid = APExternal.ToString(pdata["Userid"], "");
                string vShowValueType = APExternal.ToString(pdata["ShowValueType"], "");
                // With a JSON filter, the month of its FrmTime is used from the first to the last
                // day. Its Dept and Job override the values from pdata. The re-encoded json is
                // only kept in this local variable.
                if (!string.IsNullOrEmpty(json))
                {
                    ArrayList jsonarr = APExternal.ToArrayList(json);
                    ht = (Hashtable)jsonarr[0];
                    // Both bounds come from the FrmTime month; the JSON ToTime is overwritten, not
                    // read.
                    vFrmTime = DateTimeHelper.FirstDayOfMonth(DateTime.Parse(ht["FrmTime"].ToString())).ToString(AcsTime.TimeLongFormat);
                    vToTime = DateTimeHelper.LastDayOfMonth(DateTime.Parse(ht["FrmTime"].ToString())).ToString(AcsTime.TimeLongFormat);
                    ht["FrmTime"] = vFrmTime;
                    ht["ToTime"] = vToTime;
                    vDeptID = APExternal.ToString(ht["Dept"], "0");
                    vJobID = APExternal.ToString(ht["Job"], "0");
                    json = APExternal.Encode(jsonarr);
                }
                else
                {
                    // Without JSON the current month is used, from 00:00:00 on the first day to
                    // 23:59:59 on the last.
                    vFrmTime = DateTimeHelper.FirstDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                    vToTime = DateTimeHelper.LastDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                }
                string sql = "";
                // vDeptID is passed as a string so a comma list reaches Buildsql2's in-list
                // branch. JobID and AreaID must parse as integers; int.Parse throwing sends the
                // method to its catch and returns an empty list.
                Buildsql2(ref sql, vFrmTime, vToTime, vUserid, vkey, 0, vDeptID, int.Parse(vJobID), int.Parse(vAreaID));
                //根据条件獲取记录数据
                DataTable dtEvent = DBSys.QueryDataTable(sql);
                ArrayList result = new ArrayList();
                DateTime Stime = DateTime.Parse(vFrmTime);
                DateTime Etime = DateTime.Parse(vToTime);
                // The header rows are added before the data rows, so result[0] and result[1] are
                // always the headers and result[2] the employee rows.
                QueryKQInfoSummaryDate(Stime, Etime, result);
                string vdeptids = vDeptID;
                Hashtable htdeptid2 = new Hashtable();
                // With no department, or a non-positive one, no where clause is added, so every
                // department row is read; the department filter further down is then skipped
                // anyway because vDeptID is "0".
                sql = "select DeptID from TDeptA";
                // A comma list marks each listed id as selected and starts the descent from all
                // their direct children.
                if (vdeptids.Contains(","))
                {
                    sql += " where UpDeptID in(" + ToIdList(vdeptids) + ")";
                    string[] sarr = vdeptids.Split(',');
                    foreach (string strdeptid in sarr)
                    {
                        htdeptid2[strdeptid] = 1;
                    }
                }
                else
                {
                    // A single positive id marks itself and starts from its direct children.
                    int idept = APExternal.ToInt(vdeptids, 0);
                    if (idept > 0)
                    {
                        sql += " where UpDeptID =" + idept.ToString();
                        htdeptid2[idept.ToString()] = 1;
                    }
                }
                DataTable dtdept = DBSys.QueryDataTable(sql);
                List<DataTable> tList = new List<DataTable>();
                // tList acts as a work list of child tables. Each DeptID seen is marked in
                // htdeptid2, and its own children are queried and appended, so every descendant of
                // the starting departments ends up marked.
                if (dtdept.Rows.Count > 0)
                {
                    tList.Add(dtdept);
                }
                // The inner loop re-reads tList.Count, so tables appended during the pass are
                // visited in the same pass before the first table is removed.
                while (tList.Count > 0)
                {
                    for (var k = 0; k < tList.Count; k++)
                    {
                        for (int s = 0; s < tList[k].Rows.Count; s++)
                        {
                            vdeptids = tList[k].Rows[s]["DeptID"].ToString();
                            sql = "select DeptID from TDeptA where UpDeptID=" + vdeptids;
                            DataTable tmp = DBSys.QueryDataTable(sql);
                            if (tmp.Rows.Count > 0)
                            {
                                tList.Add(tmp);
                            }
                            htdeptid2[tList[k].Rows[s]["DeptID"].ToString()] = 1;
                        }
                    }
                    tList.RemoveAt(0);
                }
                //获取所有员工信息数据
                var d = MemoryTBHandle.VEmployee.GetAllData();
                // Employees come from the in-memory employee table, not from the event query; only
                // rows not flagged Deleted and flagged EmpEnable are kept.
                var empdt = d.Where(t => APExternal.ToBoolean(t["Deleted"]) == false&& APExternal.ToBoolean(t["EmpEnable"]) ==true);

                if (vDeptID != "0")
                {
                    // Keeps employees whose DeptID was marked above, that is, the chosen
                    // departments and all their descendants.
                    empdt = empdt.Where(t => htdeptid2[APExternal.ToString(t["DeptID"],"")] != null);
                }
                if (vJobID != "0")
                {
                    empdt = empdt.Where(t => t["JobID"].ToString() == vJobID);
                }
                // An empty selection returns an empty list without the header rows.
                if(empdt.Count()==0)
                {
                    return new ArrayList();
                }
                // Whole days between the bounds. For example, 00:00:00 on the first of a 30-day
                // month to 23:59:59 on the last gives 29, so TaskCount fills 30 day columns.
                int day = (int)(Etime - Stime).TotalDays;
                DateTime nowdt = DateTime.Parse(vFrmTime);
                //存放数据的地方
                ArrayList rows = new ArrayList();
                // empCount and empindex drive the percentage broadcast by TaskCount; empindex is
                // shared by all tasks and is incremented under the rows lock.
                double empCount = empdt.Count(), empindex = 0;

                // For example, 250 employees give chunks of 100, 100 and 50, and therefore three
                // tasks.
                List<List<Hashtable>> dtSplit = SplitDataTable(empdt.ToList(), 100);
                Task[] tasks = new Task[dtSplit.Count];
                int index = 0;
                foreach (var fempdt in dtSplit)
                {
                    // The lambda captures the locals rows and empindex, so every task passes the
                    // same variables by ref and appends to one list.
                    Task vTask = new Task(() =>
                    {
                        TaskCount(fempdt, dtEvent, day, nowdt, vShowValueType, ref rows, ref empindex, empCount);
                    });
                    vTask.Start();
                    tasks[index] = vTask;
                    index++;
                }
                // WaitAll makes sure every task has finished before rows is added. Rows appear in
                // the order tasks produce them, not in employee order.
                Task.WaitAll(tasks);
                result.Add(rows);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception, such as a bad date or a non-numeric job id, yields an empty list
                // with no headers.
                return new ArrayList();
            }
        }
        #endregion

        #region 按天统计"区域"考勤 时间排序 不使用任务
        /// <summary>
        /// Builds a per-day pass/fail grid over an explicit date range: a day shows "√" when its
        /// paired minutes reach pdata["min"]. The structure matches QueryWorkCountData, with the
        /// header rows first and the employee rows as the third element. The day count is capped at
        /// 30 so the grid never exceeds 31 day columns.
        /// </summary>
        public ArrayList QueryWorkCountDataBytime(string json, Hashtable pdata)
        {
            try
            {
                Hashtable ht = new Hashtable();
                string vFrmTime = "";
                string vToTime = "";
                string vkey = APExternal.ToString(pdata["key"], "");
                string vDeptID = APExternal.ToString(pdata["DeptID"], "0");
                string vJobID = APExternal.ToString(pdata["JobID"], "0");
                string vAreaID = APExternal.ToString(pdata["AreaID"], "0");
                string vUserid = APExternal.ToString(pdata["Userid"], "");
                string vmin = APExternal.ToString(pdata["min"], "");
                if (!string.IsNullOrEmpty(json))
                {
                    ArrayList jsonarr = APExternal.ToArrayList(json);
                    ht = (Hashtable)jsonarr[0];
                    // With JSON, the range runs from FrmTime to the end of ToTime's day, so a
                    // single-day range still covers the full day.
                    vFrmTime = DateTime.Parse(ht["FrmTime"].ToString()).ToString(AcsTime.TimeLongFormat);
                    // Appending " 23:59:59" to the short-format date makes the upper bound
                    // inclusive for events throughout that day.
                    vToTime = DateTime.Parse(ht["ToTime"].ToString()).ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                    ht["FrmTime"] = vFrmTime;
                    ht["ToTime"] = vToTime;
                    vDeptID = APExternal.ToString(ht["Dept"], "0");
                    vJobID = APExternal.ToString(ht["Job"], "0");
                    json = APExternal.Encode(jsonarr);
                }
                else
                {
                    vFrmTime = DateTimeHelper.FirstDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                    vToTime = DateTimeHelper.LastDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                }
                string sql = "";
                // Here the department must be a single integer; a comma list makes int.Parse throw
                // and the method returns an empty list.
                Buildsql2(ref sql, vFrmTime, vToTime, vUserid, vkey, 0, int.Parse(vDeptID), int.Parse(vJobID), int.Parse(vAreaID));
                //根据条件獲取记录数据
                DataTable dtEvent = DBSys.QueryDataTable(sql);
                ArrayList result = new ArrayList();
                DateTime Stime = DateTime.Parse(vFrmTime);
                DateTime Etime = DateTime.Parse(vToTime);
                QueryKQInfoSummaryDate(Stime, Etime, result);
                string vdeptids = vDeptID;
                // The descent always starts from the direct children of vDeptID, even when it is
                // "0"; the result is only used when vDeptID is not "0".
                sql = "select DeptID from TDeptA where UpDeptID=" + vdeptids;
                DataTable dtdept = DBSys.QueryDataTable(sql);
                Hashtable htdeptid2 = new Hashtable();
                List<DataTable> tList = new List<DataTable>();
                if (dtdept.Rows.Count > 0)
                {
                    tList.Add(dtdept);
                }
                while (tList.Count > 0)
                {
                    for (var k = 0; k < tList.Count; k++)
                    {
                        for (int s = 0; s < tList[k].Rows.Count; s++)
                        {
                            vdeptids = tList[k].Rows[s]["DeptID"].ToString();
                            sql = "select DeptID from TDeptA where UpDeptID=" + vdeptids;
                            DataTable tmp = DBSys.QueryDataTable(sql);
                            if (tmp.Rows.Count > 0)
                            {
                                tList.Add(tmp);
                            }
                            htdeptid2[tList[k].Rows[s]["DeptID"].ToString()] = 1;
                        }
                    }
                    tList.RemoveAt(0);
                }
                // The chosen department itself is marked after the descent, so its own employees
                // pass the filter together with those of its descendants.
                htdeptid2[vDeptID.ToString()] = 1;
                //获取所有员工信息数据
                var d = MemoryTBHandle.VEmployee.GetAllData();
                var empdt = d.Where(t => APExternal.ToBoolean(t["Deleted"]) == false && APExternal.ToBoolean(t["EmpEnable"]) == true);

                if (vDeptID != "0")
                {
                    empdt = empdt.Where(t => htdeptid2[t["DeptID"].ToString()] != null);
                }
                if (vJobID != "0")
                {
                    empdt = empdt.Where(t => t["JobID"].ToString() == vJobID);
                }
                if (empdt.Count() == 0)
                {
                    return new ArrayList();
                }
                int day = (int)(Etime - Stime).TotalDays;
                // Longer ranges are cut to 31 days from the start, matching the 31 columns of the
                // header from QueryKQInfoSummaryDate.
                if (day > 30)
                    day = 30;
                DateTime nowdt = DateTime.Parse(vFrmTime);
                //存放数据的地方
                ArrayList rows = new ArrayList();
                double empCount = empdt.Count(), empindex = 0;

                List<List<Hashtable>> dtSplit = SplitDataTable(empdt.ToList(), 100);
                Task[] tasks = new Task[dtSplit.Count];
                int index = 0;
                foreach (var fempdt in dtSplit)
                {
                    Task vTask = new Task(() =>
                    {
                        // vmin is the minimum number of minutes for a "√" day; an empty or
                        // non-numeric value becomes 0 inside TaskCountByTime.
                        TaskCountByTime(fempdt, dtEvent, day, nowdt, ref rows, ref empindex, empCount, vmin);
                    });
                    vTask.Start();
                    tasks[index] = vTask;
                    index++;
                }
                Task.WaitAll(tasks);
                result.Add(rows);
                return result;
            }
            catch (Exception ex)
            {
                return new ArrayList();
            }
        }
        #endregion

        /// <summary>
        ///  员工考勤报表
        /// </summary>
        /// <param name="page"></param>
        /// <param name="hs"></param>
        /// <returns></returns>
        public string SearcWorkTimeReport(APPage page, Hashtable hs)
        {
            // Produces the paged employee report: days with any paired minutes and total minutes
            // per employee over the range. When the requested page is the last one, it appends a
            // summary row computed over all matching employees. Any exception returns an empty
            // string.
            try
            {
                int total = 0;
                string vstime = hs["FrmDate"].ToString();
                string vetime = hs["ToDate"].ToString();
                string vtype = hs["ManipulateType"].ToString();
                DateTime vSDate = DateTime.Parse(vstime);
                DateTime vEDate = DateTime.Parse(vetime);
                string vDeptIds = "";
                string vJobIds = "";
                // 0 and -1 both mean no department restriction, so the DAL receives an empty id
                // string.
                if (page.DeptID != 0 && page.DeptID != -1)
                {
                    vDeptIds = APExternal.ToString(page.DeptID, "");
                }

                if (page.JobID != 0 && page.JobID != -1)
                {
                    vJobIds = APExternal.ToString(page.JobID, "");
                }
                //先获取员工的信息
                Hashtable resulttsc = DALEmployee.SearchEmpsByConditionPageReport1(page, vDeptIds, null, 0, vJobIds);
                // total is the DAL's full match count, used both for the response and to find the
                // last page.
                total = APExternal.ToInt(resulttsc["total"], 0);
                DataTable vempdt = resulttsc["data"] as DataTable;

                // Events come from TEvent without a type filter; GetWorkerEvent only pairs events
                // recognised as in or out and skips the rest.
                string vsql1 = "select EventID,EventTime,EmployeeID,CardNo,EventType from TEvent where EventTime between '" + SqlText(vstime) + "' and '" + SqlText(vetime) + "'";
                DataTable vdtevent = DBSys.QueryDataTable(vsql1);
                // For example, a range from 00:00:00 on one day to 23:59:59 six days later gives
                // 6, and allDay below becomes 7.
                int day = (int)(vEDate - vSDate).TotalDays;

                ArrayList rows = new ArrayList();
                // Rows are built only for the employees of the current page.
                GetWorkerEvent(vempdt, vdtevent, day, vSDate, ref rows);
                foreach (Hashtable row in rows)
                {
                    row["Stime"] = vSDate.ToString(AcsTime.TimeShortFormat);
                    row["Etime"] = vEDate.ToString(AcsTime.TimeShortFormat);
                    // allDay counts the days inclusive of both ends, which is why one is added to
                    // the difference.
                    row["allDay"] = day+1;
                }
                //先取得数据总页数，然后获取当前页的数据
                double rpagecount = (double)total / (double)page.Size;
                // Page.Index is zero-based. For example, with 45 employees and a page size of 20
                // there are 3 pages, so the summary row appears when Index is 2. With no employees
                // pagecount is 0, so no summary row is added.
                int pagecount = (int)Math.Ceiling(rpagecount);
                ArrayList rows2 = new ArrayList();
                int vcount = 0,vtimecount = 0;
                //最后一页获取
                if (page.Index + 1 == pagecount)
                {
                    // The page object is temporarily widened to every matching employee so the DAL
                    // returns them all, then restored so the caller's page state is unchanged.
                    int vsize = page.Size, vindex = page.Index;
                    page.Size = total;
                    page.Index = 0;
                    resulttsc = DALEmployee.SearchEmpsByConditionPageReport1(page, vDeptIds, null, 0, vJobIds);
                    page.Size = vsize;
                    page.Index = vindex;
                    DataTable vallempdt = resulttsc["data"] as DataTable;
                    // Totals for the summary row are computed over all employees, not just the
                    // rows shown on this page.
                    GetWorkerEvent(vallempdt, vdtevent, day, vSDate, ref rows2);
                    foreach (Hashtable row in rows2)
                    {
                        vcount += APExternal.ToInt(row["Count"], 0);
                        vtimecount += APExternal.ToInt(row["timeCount"], 0);
                    }
                    Hashtable ht = new Hashtable();
                    ht["EmployeeCode"] = ""; ;
                    ht["EmployeeName"] = AcsLanguage.ChangeLang.GetBackstageString("total", "Backstage"); ;
                    ht["CardNo"] = "";
                    ht["DeptName"] = "";
                    ht["JobName"] = "";
                    ht["Count"] = vcount;
                    ht["timeCount"] = vtimecount;
                    // The summary row is appended after the page's rows and does not change total.
                    rows.Add(ht);
                }

                Hashtable vresult = new Hashtable();
                vresult["data"] = rows;
                vresult["total"] = total;
                return APExternal.Encode(vresult);
            }
            catch (Exception)
            {

                // Any failure, including missing FrmDate, ToDate or ManipulateType keys, yields an
                // empty string.
                return "";
            }
        }
        #region 任务改写
        /// <summary>
        /// 任务
        /// </summary>
        void TaskCount(List<Hashtable> vempdt, DataTable eventData, int day, DateTime nowdt, string ShowValueType, 
            ref ArrayList rows, ref double empindex, double empCount)
        {
            // Per employee, pairs each day's in and out events into minutes and fills one cell per
            // day, up to day 0 through day. It pads the row to 31 cells with "" and appends it to
            // the shared rows list under a lock. After each employee it broadcasts the overall
            // completion percentage. Exceptions end this chunk quietly, and rows already appended
            // remain.
            try
            {
                ArrayList columndt;
                var queryindt = vempdt.AsEnumerable();

                // The projection is lazy: it is re-parsed for every employee's Where, and an
                // unparsable EventTime throws and ends the chunk.
                var eventtime = eventData.AsEnumerable().Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()), EmployeeID = t["EmployeeID"].ToString() });

                foreach (var qempdt in queryindt)
                {
                    int eid = APExternal.ToInt(qempdt["EmployeeID"], 0);
                    // The employee's events are sorted by time, so within a day ins and outs are
                    // seen chronologically.
                    var empevent = eventtime.Where(t => t.EmployeeID == eid.ToString()).OrderBy(t => t.EventTime);
                    Hashtable ht;
                    List<Hashtable> data = new List<Hashtable>();
                    foreach (var e in empevent)
                    {
                        ht = new Hashtable();
                        ht["EventTime"] = e.EventTime;
                        ht["EventType"] = e.EventType;
                        data.Add(ht);
                    }
                    columndt = new ArrayList();
                    double valcount = 0;
                    // Inclusive loop: day + 1 cells, one per date starting at nowdt.
                    for (int i = 0; i <= day; i++)
                    {
                        double sum = 0;
                        string vfrom = "";
                        string vto = "";
                        string t = nowdt.AddDays(i).ToString(AcsTime.TimeShortFormat);
                        // Events are matched to the day by comparing short-format date strings, so
                        // only events from that calendar date count.
                        var result = data.Where(k => DateTime.Parse(k["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == t);

                        foreach (Hashtable dr in result)
                        {
                            // Pairing rule: the first in opens a span, later ins while open are
                            // ignored, and an out closes the span and adds its rounded minutes. An
                            // out with nothing open adds nothing. For example, in 08:00, in 08:10,
                            // out 12:00, out 12:05 yields 240.
                            if (EventTypeHandle.IsInEventType(dr["EventType"]))
                            {
                                if (vfrom == "")
                                {
                                    vfrom = dr["EventTime"].ToString();
                                }
                            }
                            else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                            {
                                // vto is recorded for every out, but only an out that finds an
                                // open span contributes minutes.
                                vto = dr["EventTime"].ToString();
                                if (vfrom != "")
                                {
                                    TimeSpan dtime = (DateTime.Parse(vto) - DateTime.Parse(vfrom));
                                    sum += int.Parse(dtime.TotalMinutes.ToString("0"));
                                    vfrom = "";
                                }
                            }
                        }
                        // A span still open at the end of the day is dropped and adds no minutes.
                        if (vfrom != "")
                        {
                            vfrom = "";
                        }
                        // ShowValueType "1" converts minutes to hours with two decimals; for
                        // example, 510 minutes becomes 8.5. Any other value keeps minutes.
                        if (ShowValueType == "1")
                        {
                            sum = double.Parse((sum / 60).ToString("0.00"));
                        }
                        columndt.Add(sum);
                        valcount += sum;
                    }
                    // Pads to 31 cells to align with the header rows; when there are already 31 or
                    // more cells the count is zero or negative and nothing is added.
                    int roweventcount = 31 - columndt.Count;
                    for (int j = 0; j < roweventcount; j++)
                    {
                        columndt.Add("");
                    }
                    Hashtable result2 = new Hashtable();
                    result2["EmployeeCode"] = qempdt["EmployeeCode"].ToString();
                    result2["EmployeeName"] = qempdt["EmployeeName"].ToString();
                    // Count is the row total in the same unit as the cells, rounded to two
                    // decimals.
                    result2["Count"] = double.Parse(valcount.ToString("0.00"));
                    result2["row1"] = columndt;

                    // rows and empindex are shared by all chunk tasks, so both are updated inside
                    // one lock on rows.
                    lock (rows)
                    {
                        rows.Add(result2);
                        empindex = empindex + 1;
                    }
                    // The percentage is read after the lock. For example, when 100 of 250
                    // employees are done it sends "40.00".
                    string vperc = (empindex / empCount * 100).ToString("0.00");
                    string sendStr = mediator.buildStr2Send("", "Event", vperc);
                    mediator.send2AllClient(sendStr);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// 任务 时间
        /// </summary>
        void TaskCountByTime(List<Hashtable> vempdt, DataTable eventData, int day, DateTime nowdt, ref ArrayList rows, ref double empindex, double empCount,string min = "480")
        {
            // Same per-day pairing as TaskCount, but each cell is "√" when the day's minutes are
            // non-zero and at least min, and "✕" otherwise. The row starts with the department
            // name, and Count is the number of "√" days. The default min of "480" only applies
            // when no argument is passed.
            try
            {
                ArrayList columndt;
                var queryindt = vempdt.AsEnumerable();

                var eventtime = eventData.AsEnumerable().Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()), EmployeeID = t["EmployeeID"].ToString() });

                foreach (var qempdt in queryindt)
                {
                    int eid = APExternal.ToInt(qempdt["EmployeeID"], 0);
                    var empevent = eventtime.Where(t => t.EmployeeID == eid.ToString()).OrderBy(t => t.EventTime);
                    Hashtable ht;
                    List<Hashtable> data = new List<Hashtable>();
                    foreach (var e in empevent)
                    {
                        ht = new Hashtable();
                        ht["EventTime"] = e.EventTime;
                        ht["EventType"] = e.EventType;
                        data.Add(ht);
                    }
                    columndt = new ArrayList();
                    // The department name occupies the first cell, which is why padding below
                    // targets 32 cells instead of 31.
                    columndt.Add(APExternal.ToString(qempdt["DeptName"],""));
                    int validday = 0;
                    for (int i = 0; i <= day; i++)
                    {
                        double sum = 0;
                        string vfrom = "";
                        string vto = "";
                        string t = nowdt.AddDays(i).ToString(AcsTime.TimeShortFormat);
                        var result = data.Where(k => DateTime.Parse(k["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == t);

                        foreach (Hashtable dr in result)
                        {
                            if (EventTypeHandle.IsInEventType(dr["EventType"]))
                            {
                                if (vfrom == "")
                                {
                                    vfrom = dr["EventTime"].ToString();
                                }
                            }
                            else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                            {
                                vto = dr["EventTime"].ToString();
                                if (vfrom != "")
                                {
                                    TimeSpan dtime = (DateTime.Parse(vto) - DateTime.Parse(vfrom));
                                    sum += int.Parse(dtime.TotalMinutes.ToString("0"));
                                    vfrom = "";
                                }
                            }
                        }
                        if (vfrom != "")
                        {
                            vfrom = "";
                        }
                        // Non-numeric or empty min becomes 0, so any day with paired minutes then
                        // counts as "√".
                        int imin = APExternal.ToInt(min, 0);
                        string colvalue = "✕";
                        // For example, with min 480 a day of 510 minutes gives "√" and 300 gives
                        // "✕"; validday counts only the "√" days.
                        if (sum >= imin)
                        {
                            colvalue = "√";
                            validday++;
                        }
                        // A day with zero paired minutes always shows "✕". Because validday is
                        // incremented before this check, with min 0 such a day is still counted in
                        // Count.
                        if (sum != 0)
                        {
                            columndt.Add(colvalue);
                        }
                        else
                        {
                            columndt.Add("✕");
                        }
                    }
                    // One department cell plus up to 31 day cells.
                    int roweventcount = 32 - columndt.Count;
                    for (int j = 0; j < roweventcount; j++)
                    {
                        columndt.Add("");
                    }
                    Hashtable result2 = new Hashtable();
                    result2["EmployeeCode"] = qempdt["EmployeeCode"].ToString();
                    result2["EmployeeName"] = qempdt["EmployeeName"].ToString();
                    // Count is stored as a string of the number of days that met the minimum.
                    result2["Count"] = validday.ToString();
                    result2["row1"] = columndt;

                    lock (rows)
                    {
                        rows.Add(result2);
                        empindex = empindex + 1;
                    }
                    string vperc = (empindex / empCount * 100).ToString("0.00");
                    string sendStr = mediator.buildStr2Send("", "Event", vperc);
                    mediator.send2AllClient(sendStr);
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// 员工考勤报表
        /// </summary>
        /// <returns></returns>
        void GetWorkerEvent(DataTable vempdt, DataTable eventData, int day, DateTime nowdt,ref ArrayList rows)
        {
            // For each employee row of vempdt, pairs in and out events per day with the same rule
            // as TaskCount. It counts days with non-zero minutes into Count and totals minutes
            // into timeCount, appending one summary hashtable per employee to rows. It runs on the
            // calling thread and takes no lock; an exception stops the remaining employees, and
            // rows already added stay.
            try
            {
                ArrayList columndt;
                EnumerableRowCollection<DataRow> queryin = vempdt.AsEnumerable();

                var eventtime = eventData.AsEnumerable().Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()), EmployeeID = t["EmployeeID"].ToString() });

                foreach (DataRow empdtr in queryin)
                {
                    // vinday counts days with any paired minutes, independent of how many minutes.
                    int vinday = 0;
                    int eid = APExternal.ToInt(empdtr["EmployeeID"], 0);
                    var empevent = eventtime.Where(t => t.EmployeeID == eid.ToString()).OrderBy(t => t.EventTime);
                    Hashtable ht;
                    List<Hashtable> data = new List<Hashtable>();
                    foreach (var e in empevent)
                    {
                        ht = new Hashtable();
                        ht["EventTime"] = e.EventTime;
                        ht["EventType"] = e.EventType;
                        data.Add(ht);
                    }
                    columndt = new ArrayList();
                    double vcount = 0;
                    // Inclusive loop covering day + 1 dates from nowdt; no 31-day cap is applied
                    // here.
                    for (int i = 0; i <= day; i++)
                    {
                        double sum = 0;
                        string vfrom = "";
                        string vto = "";
                        string t = nowdt.AddDays(i).ToString(AcsTime.TimeShortFormat);
                        var result = data.Where(k => DateTime.Parse(k["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == t);
                        foreach (Hashtable dr in result)
                        {
                            if (EventTypeHandle.IsInEventType(dr["EventType"]))
                            {
                                if (vfrom == "")
                                {
                                    vfrom = dr["EventTime"].ToString();
                                }
                            }
                            else if (EventTypeHandle.IsOutEventType(dr["EventType"]))
                            {
                                vto = dr["EventTime"].ToString();
                                if (vfrom != "")
                                {
                                    TimeSpan dtime = (DateTime.Parse(vto) - DateTime.Parse(vfrom));
                                    sum += int.Parse(dtime.TotalMinutes.ToString("0"));
                                    vfrom = "";
                                }
                            }
                        }
                        if (vfrom != "")
                        {
                            vfrom = "";
                        }
                        // A day counts as attended only when at least one span closed; unmatched
                        // ins or outs alone do not count.
                        if (sum != 0)
                        {
                            vinday = vinday + 1;
                        }
                        vcount += sum;
                    }
                    Hashtable Row = new Hashtable();
                    Row["EmployeeCode"] = APExternal.ToString(empdtr["EmployeeCode"], "");
                    Row["EmployeeName"] = APExternal.ToString(empdtr["EmployeeName"], "");
                    Row["CardNo"] = APExternal.ToString(empdtr["CardNo"], "");
                    Row["DeptName"] = APExternal.ToString(empdtr["DeptName"], "");
                    Row["JobName"] = APExternal.ToString(empdtr["JobName"], "");

                    Row["Count"] = vinday;
                    // timeCount is in whole minutes, since each span's minutes are rounded before
                    // being added.
                    Row["timeCount"] = vcount;
                    rows.Add(Row);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// 拆分DataTable
        /// </summary>
        /// <param name="originalTab">原始数据集</param>
        /// <param name="rowsNum">每个DataTable存储条数</param>
        /// <returns></returns>
        private List<List<Hashtable>> SplitDataTable(List<Hashtable> originalTab, int rowsNum)
        {
            //原始数据集的行数除以每个DataTable存储条数
            int tableCount = originalTab.Count / rowsNum;
            //是否有余数
            int remainder = originalTab.Count % rowsNum;

            //最终生成的拆分完的数据集
            List<List<Hashtable>> newTabs = new List<List<Hashtable>>();

            //如果原始数据集的行数小于每个DataTable存储条数
            if (tableCount == 0)
            {
                // With fewer items than rowsNum, the original list itself is returned as the
                // single chunk; an empty list also yields one empty chunk.
                newTabs.Add(originalTab);
            }
            else
            {
                //如果有余数，循环次数+1
                tableCount += remainder > 0 ? 1 : 0;
                //创建容器
                for (int i = 0; i < tableCount; i++)
                {
                    // One more chunk is created when there is a remainder. For example, 250 items
                    // with rowsNum 100 give chunks of 100, 100 and 50.
                    newTabs.Add(new List<Hashtable>());
                }
                //循环次数
                int tableIndex = 0;
                for (int i = 0; i < originalTab.Count; i++)
                {
                    //当新建的每个table里的行数小于指定的存储条数，向newTabs集合中指定的table里加一行
                    newTabs[tableIndex].Add(originalTab[i]);
                    // The target chunk index advances once the current chunk reaches rowsNum, so
                    // items keep their original order across chunks.
                    if (newTabs[tableIndex].Count == rowsNum)
                    {
                        tableIndex++;
                    }
                }
                return newTabs;
            }
            return newTabs;
        }

        /// <summary>
        /// DataTable version of the chunking. Each chunk is a new table with the same column names
        /// and types, filled by ImportRow, and the chunks are returned as tables of one DataSet in
        /// order. Fewer rows than rowsNum yield a single table holding all of them.
        /// </summary>
        private DataSet SplitDataTable(DataTable originalTab, int rowsNum)
        {
            //原始数据集的行数除以每个DataTable存储条数
            int tableCount = originalTab.Rows.Count / rowsNum;
            //是否有余数
            int remainder = originalTab.Rows.Count % rowsNum;

            //最终生成的拆分完的数据集
            DataSet newTabs = new DataSet();

            //如果原始数据集的行数小于每个DataTable存储条数
            if (tableCount == 0)
            {
                // The single-table case still copies rows into a new table, so the returned
                // DataSet never contains originalTab itself.
                DataTable table = new DataTable();
                foreach (DataColumn dc in originalTab.Columns)
                {
                    table.Columns.Add(dc.ColumnName, dc.DataType);
                }
                for (int i = 0; i < originalTab.Rows.Count; i++)
                {
                    // ImportRow copies values and row state into the new table, which has a
                    // matching schema built above.
                    table.ImportRow(originalTab.Rows[i]);
                }
                newTabs.Tables.Add(table);
            }
            else
            {
                //如果有余数，循环次数+1
                tableCount += remainder > 0 ? 1 : 0;
                //创建容器
                DataTable[] tempTabs = new DataTable[tableCount];
                // Every chunk table gets the full column set before any rows are imported.
                for (int i = 0; i < tableCount; i++)
                {
                    tempTabs[i] = new DataTable();
                    foreach (DataColumn dc in originalTab.Columns)
                    {
                        tempTabs[i].Columns.Add(dc.ColumnName, dc.DataType);
                    }
                }
                //循环次数
                int tableIndex = 0;
                for (int i = 0; i < originalTab.Rows.Count; i++)
                {
                    //当新建的每个table里的行数小于指定的存储条数，向newTabs集合中指定的table里加一行
                    tempTabs[tableIndex].ImportRow(originalTab.Rows[i]);
                    // When the current table reaches rowsNum rows, import continues into the next
                    // one.
                    if (tempTabs[tableIndex].Rows.Count  == rowsNum)
                    {
                        tableIndex++;
                    }
                }
                foreach (DataTable dt in tempTabs)
                {
                    newTabs.Tables.Add(dt);
                }
            }

            return newTabs;
        }
        /// <summary>
        /// 汇总日期头部
        /// </summary>
        /// <param name="Stime">开始时间</param>
        /// <param name="Etime">结束时间</param>
        /// <param name="data">结果</param>
        void QueryKQInfoSummaryDate(DateTime Stime, DateTime Etime, ArrayList data)
        {
            // Builds the two header rows of the month grids: day-of-month numbers and localized
            // weekday labels. It covers at most 31 days from Stime and pads both rows with "" to
            // 31 entries, appending them to data in that order.
            ArrayList headData = new ArrayList();
            ArrayList dateData = new ArrayList();
            // TotalDays is fractional; for example, 00:00:00 to 23:59:59 across a 30-day month is
            // 29.99, so the inclusive loop runs for i 0 through 29 and produces 30 columns.
            double colCount = (Etime - Stime).TotalDays;
            if (colCount > 30)
                colCount = 30;
            for (int i = 0; i <= colCount; i++)
            {
                // The day number is taken from the "dd" format and stored as an int, so the first
                // of a month shows as 1.
                headData.Add(int.Parse(Stime.AddDays(i).ToString("dd")));
                dateData.Add(GetWeek2(Stime.AddDays(i)));
            }
            // Padding makes both header rows exactly 31 entries long whenever the range is
            // shorter, matching the padded data rows.
            int colNum = 31 - headData.Count;
            for (int i = 0; i < colNum; i++)
            {
                headData.Add("");
                dateData.Add("");
            }
            data.Add(headData);
            data.Add(dateData);
        }
        /// <summary>
        /// Maps the English DayOfWeek name to a localized label from the backstage strings. All
        /// seven names are mapped, so the default branch keeps the English name only for a value
        /// outside them.
        /// </summary>
        string GetWeek2(DateTime time)
        {
            string week = time.DayOfWeek.ToString();
            switch (week)
            {
                case "Monday": week = AcsLanguage.ChangeLang.GetBackstageString("MON", "Backstage"); break;
                case "Tuesday": week = AcsLanguage.ChangeLang.GetBackstageString("TUE", "Backstage"); break;
                case "Wednesday": week = AcsLanguage.ChangeLang.GetBackstageString("WED", "Backstage"); break;
                case "Thursday": week = AcsLanguage.ChangeLang.GetBackstageString("THU", "Backstage"); break;
                case "Friday": week = AcsLanguage.ChangeLang.GetBackstageString("FRI", "Backstage"); break;
                case "Saturday": week = AcsLanguage.ChangeLang.GetBackstageString("SAT", "Backstage"); break;
                case "Sunday": week = AcsLanguage.ChangeLang.GetBackstageString("SUN", "Backstage"); break;
                default:
                    break;
            }
            return week;
        }

        #region 按照员工查看首末次刷卡记录 改
        /// <summary>
        /// Builds the first and last event view. The virtual result has one cell per enabled
        /// employee per day, in employee-major order. It pages those cells using Page.Index and
        /// Size and computes each cell's earliest and latest event with TaskCardEventFistLast2,
        /// returning the page with the total cell count. It returns an empty string when no
        /// employee matches or anything throws.
        /// </summary>
        public string SearchCardEventFistLast1(APPage page, Hashtable h1)
        {
            try
            {
                string vFrmDate = h1["FrmDate"].ToString();
                string vToDate = h1["ToDate"].ToString();

                // notDir is forwarded to TaskCardEventFistLast2, which selects the earliest and
                // latest events in both of its branches.
                bool notDir = APExternal.ToBoolean(h1["notDir"]);
                string sKey = APExternal.ToString(page.Key, "");

                //首先获取员工有效的打卡记录
                string sql = "";
                // Only the key restricts this query; department, job and area are passed as 0, so
                // every matching in/out event in the range is loaded once.
                Buildsql2(ref sql, vFrmDate, vToDate, page.Userid, sKey, 0, 0, 0, 0);
                DataTable dtEvent = DBSys.QueryDataTable(sql);

                DateTime Stime = DateTime.Parse(vFrmDate);
                DateTime Etime = DateTime.Parse(vToDate);

                // With a key, employees come from the keyed lookup of the in-memory table;
                // otherwise all employees are read.
                List<Hashtable> lists;
                if (!string.IsNullOrEmpty(sKey))
                {
                    lists = MemoryTBHandle.VEmployee.GetAllData(sKey);
                }
                else
                {
                    lists = MemoryTBHandle.VEmployee.GetAllData();
                }
                // Deleted or disabled employees are dropped before paging, so they neither count
                // toward total nor occupy cells.
                var listsil = lists.Where(t => APExternal.ToBoolean(t["Deleted"].ToString()) == false && APExternal.ToBoolean(t["EmpEnable"].ToString()) ==true);
                if(listsil.Count() == 0)
                {
                    return "";
                }
                // Events are copied into hashtables once here, so every cell searches the same
                // in-memory list instead of the DataTable.
                var eventdata = dtEvent.AsEnumerable().Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()), EmployeeID = t["EmployeeID"].ToString(),
                    Event = t["Event"].ToString(), DoorName = t["DoorName"].ToString(), Reader = t["Reader"].ToString() });
                List<Hashtable> listsj = new List<Hashtable>();
                Hashtable listhts;
                foreach (var et in eventdata)
                {
                    listhts = new Hashtable();
                    listhts["EmployeeID"] = et.EmployeeID;
                    listhts["EventTime"] = et.EventTime;
                    listhts["EventType"] = et.EventType;
                    listhts["Event"] = et.Event;
                    listhts["DoorName"] = et.DoorName;
                    listhts["Reader"] = et.Reader;
                    listsj.Add(listhts);
                }
                int day = (int)(Etime - Stime).TotalDays;
                // end is one past the last cell index of the requested page; subtracting the page
                // size below gives the number of cells to skip.
                int end = page.Size * (page.Index + 1);
                //计算总数
                int total = listsil.Count() * (day+1);

                // total is the employee count times the number of days, for example 3 employees
                // over 5 days give 15 cells.
                Hashtable vrow = new Hashtable();
                ArrayList rows = new ArrayList();
                int isinsert = 0;
                // j counts cells still to skip. For example, with 3 employees, 5 days, Size 4 and
                // Index 2, j starts at 8. That skips employee 1's five days and employee 2's first
                // three, and collects employee 2's days 4 and 5 and employee 3's days 1 and 2.
                int j = end - page.Size;
                foreach (Hashtable ht in listsil)
                {
                    for (int i = 0; i < day+1; i++) //根据检索的天数，去获取当天的首末次刷卡记录
                    {
                        //去除掉无用的行数
                        if (j > 0)
                        {
                            // Skipped cells are only counted down, so no event work is done for
                            // them.
                            j--;
                        }
                        else
                        {
                            vrow = new Hashtable();
                            vrow["EmployeeID"] = ht["EmployeeID"].ToString();
                            vrow["time"] = Stime.AddDays(i).ToString(AcsTime.TimeShortFormat);
                            vrow["emp"] = ht;
                            rows.Add(vrow);
                            isinsert++;
                            // The inner break stops the day loop, and the matching check below
                            // stops the employee loop, once the page is full.
                            if (isinsert == page.Size)
                            {
                                break;
                            }
                        }
                    }
                    if (isinsert == page.Size)
                    {
                        break;
                    }
                }
                List<Hashtable> resultsj = new List<Hashtable>();
                // Only a page size of exactly 500000 takes the parallel path; smaller pages are
                // computed sequentially in rows order.
                if (page.Size == 500000)//导出就获取当前行
                {
                    //多线程支持
                    List<ArrayList> fordeleteH = new List<ArrayList>();
                    ArrayList fordelete = new ArrayList();
                    int fn = 0;
                    // Cells are batched 1000 at a time, one task per batch. The batch list is
                    // added when it fills and the final partial batch after the loop.
                    int ff = 1000;

                    foreach (Hashtable ht in rows)
                    {
                        if (fn == 0)
                        {
                            fordelete = new ArrayList();
                        }
                        fordelete.Add(ht);
                        fn++;
                        if (fn == ff)
                        {
                            fordeleteH.Add(fordelete);
                            fn = 0;
                        }
                    }
                    if (fordelete.Count > 0)
                    {
                        fordeleteH.Add(fordelete);
                    }
                    // The task array is sized to the batch count so WaitAll covers every batch.
                    Task[] delTasks = new Task[fordeleteH.Count];
                    int delindex = 0;
                    foreach (ArrayList ft in fordeleteH)
                    {
                        // Each task closes over its own batch ft and only reads the shared event
                        // list, writing results into resultsj.
                        Task delTask = new Task(() =>
                        {
                            foreach (Hashtable item in ft)
                            {
                                Hashtable data = TaskCardEventFistLast2(item["EmployeeID"].ToString(), listsj, item["time"].ToString(), item["emp"] as Hashtable, notDir);
                                if (data != null)
                                {
                                    // resultsj is shared by all batch tasks, so additions are
                                    // serialized with a lock.
                                    lock (resultsj)
                                    {
                                        resultsj.Add(data);
                                    }
                                }
                            }
                        });
                        delTask.Start();
                        delTasks[delindex] = delTask;
                        delindex++;
                    }
                    Task.WaitAll(delTasks);
                    var rowss = resultsj.ToArray();

                    // Tasks finish in any order, so results are re-sorted by numeric EmployeeID
                    // and then by KQDay date to restore a stable order.
                    var orderrowss = rowss.OrderBy(t => int.Parse(t["EmployeeID"].ToString())).ThenBy(t => DateTime.Parse(t["KQDay"].ToString()));
                    List<Hashtable> reData = new List<Hashtable>();
                    if (orderrowss.Count() > 0)
                    {
                        foreach (var v in orderrowss)
                        {
                            reData.Add(v);
                        }
                    }
                    resultsj = reData;

                }
                else
                {
                    // Sequential path: results keep the employee-major, day-minor order in which
                    // cells were collected.
                    foreach (var item in rows)
                    {
                        Hashtable vdata1 = item as Hashtable;
                        Hashtable data = TaskCardEventFistLast2(vdata1["EmployeeID"].ToString(), listsj, vdata1["time"].ToString(), vdata1["emp"] as Hashtable, notDir);
                        if (data != null)
                        {
                            resultsj.Add(data);
                        }
                    }
                }
                // total is the full cell count, not the number of rows returned, so the client can
                // page through every cell.
                Hashtable vresult = DBUtil.GetSelectRs(resultsj, total);
               return APExternal.Encode(vresult);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing FrmDate or ToDate or an unparsable date, returns
                // an empty string.
                return "";
            }
        }

        /// <summary>
        /// 按照员工查看首末次刷卡记录 改
        /// </summary>
        /// <returns></returns>
        Hashtable TaskCardEventFistLast2(string strEmployeeID, List<Hashtable> eventData, string time, Hashtable ddr,bool NotDir)
        {
            // Computes one cell: the earliest and latest event of the employee on the given date,
            // their event texts, door labels and the minutes between them. Employee details are
            // copied from ddr. A cell without events still returns a row with empty times and
            // datediff "0". Any exception returns null, and the caller then drops the cell.
            try
            {
                var queryindt = eventData.Where(t => t["EmployeeID"].ToString() == strEmployeeID && DateTime.Parse(t["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == time);
                /*************变量*************/
                Hashtable Row = new Hashtable();

                // The second filter keeps only rows whose EmployeeID equals the integer form of
                // strEmployeeID, so an id with leading zeros or spaces matches no events.
                var eventdata = queryindt.Where(t => t["EmployeeID"].ToString() == (APExternal.ToInt(strEmployeeID,0).ToString()))
                    .Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()), EmployeeID = t["EmployeeID"].ToString(),
                        Event = t["Event"].ToString(), DoorName = t["DoorName"].ToString(), Reader = t["Reader"].ToString() });
                string v1 = "", v2 = "", vFrmEvent = "", vToEvent = "",vFrmDoor = "",vToDoor = "";
                var vfirst = eventdata.OrderBy(t => t.EventTime);
                var vlast = eventdata.OrderByDescending(t => t.EventTime);
                // Both branches choose the earliest event as the start and the latest as the end
                // regardless of event type; event type does not affect the result.
                if (NotDir)
                {

                    var incuq = eventdata.OrderBy(t => t.EventTime);
                    var outcuq = eventdata.OrderByDescending(t => t.EventTime);
                    if (incuq.Count() > 0)
                    {
                        var dr = incuq.First();
                        v1 = dr.EventTime.ToString(AcsTime.TimeLongFormat);
                        vFrmEvent = dr.Event;
                        // Reader must parse as an integer; a non-numeric value throws and the
                        // whole cell becomes null.
                        vFrmDoor = GetDoorName(dr.DoorName, int.Parse(dr.Reader));
                    }
                    if (outcuq.Count() > 0)
                    {
                        var dr = outcuq.First();
                        v2 = dr.EventTime.ToString(AcsTime.TimeLongFormat);
                        vToEvent = dr.Event;
                        vToDoor = GetDoorName(dr.DoorName, int.Parse(dr.Reader));
                    }
                }
                else
                {
                    if (vfirst.Count() > 0)
                    {
                        var dr = vfirst.First();
                        v1 = dr.EventTime.ToString(AcsTime.TimeLongFormat);
                        vFrmEvent = dr.Event;
                        vFrmDoor = GetDoorName(dr.DoorName, int.Parse(dr.Reader));
                    }
                    if (vlast.Count() > 0)
                    {
                        var dr = vlast.First();
                        v2 = dr.EventTime.ToString(AcsTime.TimeLongFormat);
                        vToEvent = dr.Event;
                        vToDoor = GetDoorName(dr.DoorName, int.Parse(dr.Reader));
                    }
                }
                // With no events both times are empty and datediff is "0". With one event both
                // times are equal, so datediff also comes out "0".
                if (v1 == "" || v2 == "")
                {
                    Row["datediff"] = "0";
                }
                else
                {
                    // Minutes between first and last event, rounded to a whole number; for example
                    // 08:02:00 to 17:31:00 gives 569.
                    Row["datediff"] = (DateTime.Parse(v2) - DateTime.Parse(v1)).TotalMinutes.ToString("0");
                }
                Row["FrmTime"] = v1;
                Row["ToTime"] = v2;

                Row["EmployeeID"] = APExternal.ToString(ddr["EmployeeID"], "");
                Row["EmployeeCode"] = APExternal.ToString(ddr["EmployeeCode"], "");
                Row["EmployeeName"] = APExternal.ToString(ddr["EmployeeName"], "");
                Row["Sex"] = APExternal.ToString(ddr["Sex"], "");
                Row["CardNo"] = APExternal.ToString(ddr["CardNo"], "");
                Row["KQDay"] = time;
                Row["DeptName"] = APExternal.ToString(ddr["DeptName"], "");
                Row["JobName"] = APExternal.ToString(ddr["JobName"], "");
                Row["AccessName"] = APExternal.ToString(ddr["AccessName"], "");

                Row["FrmEvent"] = vFrmEvent;
                Row["ToEvent"] = vToEvent;

                Row["FrmDoor"] = vFrmDoor;
                Row["ToDoor"] = vToDoor;
                return Row;
            }
            catch (Exception ex)
            {
                // Returning null lets the caller skip cells whose events could not be read.
                return null;
            }
        }

        /// <summary>
        /// 按照员工查看首末次刷卡记录 原版
        /// </summary>
        void TaskCardEventFistLast(DataTable vempdt, DataTable eventData, int day, DateTime nowdt, ref ArrayList rows, ref double empindex, double empCount)
        {
            // Earlier first/last calculation over DataTables: per employee and day, the earliest
            // event whose type is "11" and the latest whose type is "10" give the start and end.
            // Days missing either are skipped entirely. Each kept day appends a row with times,
            // minutes between them, event texts, door labels and employee details. An exception
            // stops the remaining employees, and rows already added stay.
            try
            {
                EnumerableRowCollection<DataRow> queryindt = vempdt.AsEnumerable();

                var eventtime = eventData.AsEnumerable().Select(t => new { EventType = t["EventType"].ToString(), EventTime = DateTime.Parse(t["EventTime"].ToString()),
                    EmployeeID = t["EmployeeID"].ToString(),Event = t["Event"].ToString(), DoorName = t["DoorName"].ToString() });
                foreach (DataRow dr in queryindt)
                {
                    Hashtable Row;
                    int eid = APExternal.ToInt(dr["EmployeeID"], 0);
                    var eventdata = eventtime.Where(t => t.EmployeeID == eid.ToString()).OrderBy(t => t.EventTime);
                    List<Hashtable> datatime = new List<Hashtable>();
                    Hashtable dated;
                    foreach (var et in eventdata)
                    {
                        dated = new Hashtable();
                        dated["EventTime"] = et.EventTime;
                        dated["EventType"] = et.EventType;
                        dated["Event"] = et.Event;
                        dated["DoorName"] = et.DoorName;

                        datatime.Add(dated);
                    }
                    for (int i = 0; i <= day; i++)
                    {
                        /*************变量*************/
                        Row = new Hashtable();
                        string v1 = "", v2 = "",vFrmEvent = "",vToEvent = "",vFrmDoor = "",vToDoor = "";
                        string time = nowdt.AddDays(i).ToString(AcsTime.TimeShortFormat);
                        var vdatatime = datatime.Where(k => DateTime.Parse(k["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) == time);
                        // Start candidates are events with EventType "11", ordered ascending so
                        // First() is the earliest.
                        var indata = vdatatime.Where(k => k["EventType"].ToString() == "11").OrderBy(t => DateTime.Parse(t["EventTime"].ToString()));
                        // End candidates are events with EventType "10", ordered descending so
                        // First() is the latest.
                        var outdata = vdatatime.Where(k => k["EventType"].ToString() == "10").OrderByDescending(t => DateTime.Parse(t["EventTime"].ToString()));
                        if (indata.Count() > 0)
                        {
                            var dr1 = indata.First();
                            v1 = dr1["EventTime"].ToString();
                            vFrmEvent = dr1["Event"].ToString();
                            // The start door label is read with Reader 0 and the end label with
                            // Reader 1, so GetDoorName picks its "In" and "Out" entries
                            // respectively.
                            vFrmDoor = GetDoorName(dr1["DoorName"].ToString(), 0);
                        }
                        if (outdata.Count() > 0)
                        {
                            var dr1 = outdata.First();
                            v2 = dr1["EventTime"].ToString();
                            vToEvent = dr1["Event"].ToString();
                            vToDoor = GetDoorName(dr1["DoorName"].ToString(), 1);

                        }
                        // Unlike TaskCardEventFistLast2, a day without both a start and an end
                        // produces no row.
                        if (v1 == "" || v2 == "")
                        {
                            continue;
                        }

                        Row["FrmTime"] = v1;
                        Row["ToTime"] = v2;

                        // Minutes from start to end rounded to a whole number; a start later than
                        // the end gives a negative value.
                        Row["datediff"] = (DateTime.Parse(v2) - DateTime.Parse(v1)).TotalMinutes.ToString("0");

                        Row["EmployeeID"] = APExternal.ToString(dr["EmployeeID"], "");
                        Row["EmployeeCode"] = APExternal.ToString(dr["EmployeeCode"], "");
                        Row["EmployeeName"] = APExternal.ToString(dr["EmployeeName"], "");
                        Row["Sex"] = APExternal.ToString(dr["Sex"],"");
                        Row["CardNo"] = APExternal.ToString(dr["CardNo"], "");
                        Row["KQDay"] = time;
                        Row["DeptName"] = APExternal.ToString(dr["DeptName"], "");
                        Row["JobName"] = APExternal.ToString(dr["JobName"], "");
                        Row["AccessName"] = APExternal.ToString(dr["AccessName"], "");

                        Row["FrmEvent"] = vFrmEvent;
                        Row["ToEvent"] = vToEvent;

                        Row["FrmDoor"] = vFrmDoor;
                        Row["ToDoor"] = vToDoor;
                        rows.Add(Row);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        /// <summary>
        /// Returns a door label for the reader side. When p contains "In", it is parsed into a
        /// hashtable and the "In" entry is returned for Reader 0, the "Out" entry for any other
        /// Reader. Otherwise p is returned unchanged.
        /// </summary>
        public string GetDoorName(string p, int Reader = 0)
        {
            // The test is a case-sensitive substring match, so any door text containing "In" goes
            // through the hashtable parse.
            if (p.Contains("In"))
            {
                Hashtable ht = APExternal.ToHashtable(p);
                // Only 0 selects the "In" entry; every other reader number, including negatives,
                // selects "Out".
                if(Reader == 0)
                {
                    return APExternal.ToString(ht["In"], "");
                }
                else
                {
                    return APExternal.ToString(ht["Out"], "");
                }
            }
            return p;
        }
        /// <summary>
        /// 排序
        /// </summary>
        public class myComparer : IComparer<Hashtable>
        {
            #region IComparer 成员

            /// <summary>
            /// Orders hashtables by numeric EmployeeID; int.Parse throws when either EmployeeID is
            /// missing or not an integer, for example "12" sorts before "100" here, unlike a string
            /// comparison.
            /// </summary>
            public int Compare(Hashtable x, Hashtable y)
            {
                return int.Parse(x["EmployeeID"].ToString()).CompareTo(int.Parse(y["EmployeeID"].ToString()));
            }

            #endregion
        }
    }
}
