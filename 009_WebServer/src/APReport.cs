/*
 * Builds SQL text for access-control reports and runs it through DBSys. The reports cover
 * card-swipe history, alarms, daily first and last swipes, swipe counts by card, door, month or
 * day, and blacklist history. Each report returns a Hashtable or a JSON string from
 * APExternal.Encode or APJson.Encode. Page filters from APPage (search key, department, job,
 * controller, the user's areas and departments, sorting and paging) are joined in as SQL
 * fragments, and dates and keys pass through EscapeSql first. Card history runs SearchCardEventD,
 * then SearchCardEvent, then GetSearchCardEventSql, and UpdateDoorName rewrites door names through
 * the controllers held by the mediator. Blacklist rows pass through the shared blcklists field,
 * and ExportExcel writes report rows as an HTML table saved with an .xls extension.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
namespace WebServer
{
    /// <summary>
    /// Keeps one Mediator for controller lookups and user scopes; the blcklists field also keeps
    /// its contents on the instance between calls to GetEmployeeBlackliInfo.
    /// </summary>
    public class APReport
    {
        /// <summary>
        /// One blacklist history row plus the name of its user. AddEmpBlcklist fills it and
        /// GetBlacklistFromEmp copies it before encoding.
        /// </summary>
        public class Blcklist
        {
            /// <summary>
            /// Held as text already formatted with AcsTime.TimeShortFormat, not as a DateTime.
            /// </summary>
            public string BlcklistTime { get; set; }
            public int EmployeeID { get; set; }
            public int BlcklistId { get; set; }
            public int UserID { get; set; }
            /// <summary>
            /// Looked up in TUser for each row; it stays null when UserID is 0 or no TUser row
            /// matches.
            /// </summary>
            public string UserName { get; set; }
            
            public string EmployeeCode { get; set; }

            public string EmployeeName { get; set; }

            public string CardNo { get; set; }

            public string PersonCode { get; set; }

            public string Home { get; set; }

            public string Phone { get; set; }
            
            public string JobName { get; set; }
            
            public string DeptName { get; set; }
            
            public string AccessName { get; set; }
            public string Birthday { get; set; }
            public string RegDate { get; set; }
            /// <summary>
            /// Converted from the row value by APExternal.ToBoolean.
            /// </summary>
            public bool Sex { get; set; }
            
            public string EndDate { get; set; }
        }
        /// <summary>
        /// Resolves controllers by id for door-name rewriting, and gives the areas and departments
        /// a user may see, for CheckIsIn and SearchAlarmEvent.
        /// </summary>
        private Mediator mediator;
        public APReport(Mediator mediator ) {
            this.mediator = mediator;
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null stays null, and string concatenation then adds nothing.
        /// The LIKE wildcards % and _ are left alone, so in a key they still match as wildcards.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Turns loosely typed inputs into strings, defaulting to empty, and passes the dates in a
        /// Hashtable to SearchCardEvent. The result is encoded as JSON only when type is empty.
        /// </summary>
        public string SearchCardEventD(APPage page, object vType, object vFrmDate, object vToDate, object vEmployeeID)
        {
            ArrayList data = new ArrayList();
            ArrayList columns = new ArrayList();
            string type = APExternal.ToString(vType,"");
            string FrmDate = APExternal.ToString(vFrmDate,"");
            string ToDate = APExternal.ToString(vToDate,"");
            string EmployeeID = APExternal.ToString(vEmployeeID,"");
            string strjsondata1 = "";
            //分页
            page.Size = String.IsNullOrEmpty(type) ? page.Size : 0;
            Hashtable hs = new Hashtable();
            hs["FrmDate"] = FrmDate;
            hs["ToDate"] = ToDate;
            hs["EmployeeID"] = EmployeeID;
            // hs has no IsStranger or MCardsOpenInOut keys, so SearchCardEvent leaves both as
            // empty strings after its null checks.
            Hashtable ht = SearchCardEvent(page, hs);
            if (string.IsNullOrEmpty(type))
            {
                strjsondata1 = APJson.Encode(ht);
                return strjsondata1;
            }
            return "";
        }
        /// <summary>
        /// Returns one T-SQL batch that yields two result sets, the event count and then one page
        /// of events. SELECT ... INTO produces no result set, so the callers can read Tables[0] as
        /// the count and Tables[1] as the rows. Adding a plain SELECT earlier in the batch would
        /// shift those indexes. People go into #t1, filtered people into #t2, events in the date
        /// range into #TemporaryEvent, and the page into #topEvent.
        /// </summary>
        private string GetSearchCardEventSql(APPage page, string FrmDate, string ToDate,
            string strControlID,string IsStranger = "", string MCardsOpenInOut = ""
            , bool IsOnlyLookVisitor = false)
        {
            bool stranger = APExternal.ToBoolean(IsStranger);
            // -1 means no event-type filter; the default is used when MCardsOpenInOut is empty or
            // cannot be read as an int.
            int cardsInOut = APExternal.ToInt(MCardsOpenInOut, -1);
            // Number of newest events skipped before this page. For example, Index 2 and Size 50
            // give 100, so the page holds the 101st to 150th newest events.
            int offset = page.Index * page.Size;
            StringBuilder sql = new StringBuilder();
            // The SELECT INTO creates #t1 with columns typed from TEmployee, and both INSERTs list
            // the same columns in the same order. Deleted employees from TEmpDeleted get isVisitor
            // 0. Visitors get EmployeeID 0 and blanks for missing columns, their VisitorDept and
            // VisitorJob fill DeptName and JobName, and they get isVisitor 1. A visitor is skipped
            // when its EmpID is already in #t1.
            sql.Append(@"SELECT distinct t.EmpID,t.EmployeeID, t.EmployeeCode, t.EmployeeName, t.EnglishName,
                   t.CardNo, t.pin, t.EmpEnable, t.Sex, t.Birthday, t.PersonCode, t.Home,
                   t.Phone, t.Email, t.Car, t.JobID, t.DeptID, t.RegDate, t.EndDate,
                   t.ACCESSID, t.[Deleted], t.Leave, t.LeaveDate, t.BeKQ, t.[Password],
                   t.MapID, t.[Status], t.TimeStampx, t.[TimeStamp],
                   t.isBlackCard, t.AcsString, t.BeInt, t.PhotoName, t.MaxCardTimes,
                   t.CardTimesNow, t.QRCode,t2.AccessName,ta.DeptName,t3.JobName,t.isVisitor INTO #t1
              FROM TEmployee t LEFT JOIN TACCESS t2 ON t2.ACCESSID = t.ACCESSID
              LEFT JOIN TDeptA ta ON ta.DeptID=t.DeptID LEFT JOIN TJob t3 ON t3.JobID=t.JobID

            INSERT INTO #t1(EmpID,EmployeeID, EmployeeCode, EmployeeName, EnglishName,
                   CardNo, pin, EmpEnable, Sex, Birthday, PersonCode, Home,
                   Phone, Email, Car, JobID, DeptID, RegDate, EndDate,
                   ACCESSID, [Deleted], Leave, LeaveDate, BeKQ, [Password],
                   MapID, [Status], TimeStampx, [TimeStamp],
                   isBlackCard, AcsString, BeInt, PhotoName, MaxCardTimes,
                   CardTimesNow, QRCode,AccessName,DeptName,JobName,isVisitor) SELECT distinct t.EmpID,t.EmployeeID, t.EmployeeCode, t.EmployeeName, t.EnglishName,
                   t.CardNo, t.pin, t.EmpEnable, t.Sex, t.Birthday, t.PersonCode, t.Home,
                   t.Phone, t.Email, t.Car, t.JobID, t.DeptID, t.RegDate, t.EndDate,
                   t.ACCESSID, t.[Deleted], t.Leave, t.LeaveDate, t.BeKQ, t.[Password],
                   t.MapID, t.[Status], t.TimeStampx, t.[TimeStamp],
                   t.isBlackCard, t.AcsString, t.BeInt, t.PhotoName, t.MaxCardTimes,
                   t.CardTimesNow, t.QRCode,t2.AccessName,ta.DeptName,t3.JobName,0 FROM TEmpDeleted t LEFT JOIN TACCESS t2 ON t2.ACCESSID = t.ACCESSID
              LEFT JOIN TDeptA ta ON ta.DeptID=t.DeptID LEFT JOIN TJob t3 ON t3.JobID=t.JobID 
              
              INSERT INTO #t1(EmpID,EmployeeID, EmployeeCode, EmployeeName, EnglishName,
                   CardNo, pin, EmpEnable, Sex, Birthday, PersonCode, Home,
                   Phone, Email, Car, JobID, DeptID, RegDate, EndDate,
                   ACCESSID, [Deleted], Leave, LeaveDate, BeKQ, [Password],
                   MapID, [Status], TimeStampx, [TimeStamp],
                   isBlackCard, AcsString, BeInt, PhotoName, MaxCardTimes,
                   CardTimesNow, QRCode,AccessName,DeptName,JobName,isVisitor) SELECT distinct t.EmpID,0, t.EmployeeCode, t.EmployeeName, '',
                   t.CardNo, '', '', t.Sex, '', t.PersonCode, '',
                   t.Phone, '', '', '', '', t.RegDate, t.EndDate,
                   '', '', '', '', '', '',
                   '', '', '', '',
                   '', '', '', '', t.MaxCardTimes,
                   '', t.QRCode,'',t.VisitorDept,t.VisitorJob,1 FROM TVisitor t WHERE t.EmpID NOT IN(SELECT empid FROM #t1)");
            
            // isw is set when any person filter is added. Only then does the event query join #t2;
            // without the join, events are kept whatever their EmpID.
            bool isw = false;
            string sqlw = "";
            // The key is matched as a substring in seven name and code columns. The parentheses
            // keep the OR group from mixing with the ANDed filters.
            if (!String.IsNullOrEmpty(page.Key))
            {
                string key = EscapeSql(page.Key);
                sqlw = sqlw + " and (EmployeeName LIKE '%"+key+"%'";
                sqlw = sqlw + " OR EnglishName LIKE '%"+key+"%'";
                sqlw = sqlw + " OR EmployeeCode LIKE '%"+key+"%'";
                sqlw = sqlw + " OR CardNo LIKE '%"+key+"%'";
                sqlw = sqlw + " OR AccessName LIKE '%"+key+"%'";
                sqlw = sqlw + " OR DeptName LIKE '%"+key+"%'";
                sqlw = sqlw + " OR JobName LIKE '%"+key+"%')";
                isw = true;
                
            }
            // Stranger mode keeps people whose DeptID is 0 or null and ignores the page's
            // department and job filters.
            if (stranger)
            {
                sqlw += " and (#t1.DeptID=0 or #t1.DeptID is null)";
                isw = true;
            }
            else 
            {
                // SearchCardEvent sets StrDeptID to the department and its sub-departments before
                // this point. SearchCardEventDT uses whatever StrDeptID the page already holds.
                if (page.DeptID > 0)
                {
                    sqlw = sqlw + " and #t1.DeptID in(" + page.StrDeptID + ")";
                    isw = true;
                }
                if (page.JobID > 0)
                {
                    isw = true;
                    sqlw += string.Format(" and #t1.JobID={0}", page.JobID);
                }
            }
            // The visitor-only condition is ANDed with the other person filters.
            if (IsOnlyLookVisitor)
            {
                isw = true;
                sqlw += "  AND #t1.isVisitor=1";
            }
            // where 1=1 lets every fragment start with " and", even when none are added.
            sql.Append(" SELECT * INTO #t2 FROM #t1 where 1=1" + sqlw);
            // sqlw is reused here for the event-level conditions.
            sqlw = "";
            if (isw)
            {
                 sqlw = " JOIN #t2 ON #t2.EmpID=a.EmpID";
            }
            sqlw += " where 1=1";
            // 11 selects the controller in-type list from DBUtil, 10 the out-type list, and any
            // other value except -1 selects event type 1. For example, MCardsOpenInOut "10" adds
            // AND a.EventType IN(<out types>).
            if (cardsInOut != -1)
            {
                string controltype = "";
                if (cardsInOut == 11)
                {
                    controltype = DBUtil.GetControllerInTypeString();
                }
                else if (cardsInOut == 10)
                {
                    controltype = DBUtil.GetControllerOutTypeString();
                }
                else
                {
                    controltype = "1";
                }
                sqlw = sqlw + " AND a.EventType IN(" + controltype + ")";

            }
            // A comma-separated list placed inside IN(). An empty list means all controllers, and
            // SearchCardEvent turns "-1" or "0" into empty.
            if (strControlID != "")
            {
                sqlw = sqlw + " AND a.ControlID in(" + strControlID + ")";
            }
            // The inner query limits TEvent to the date range, with both ends inclusive under
            // BETWEEN. The outer query applies the #t2 join and the event-type and controller
            // conditions.
            sql.Append(" SELECT a.EventID,a.EventTime,a.EventType,a.ControlID INTO #TemporaryEvent FROM (SELECT t.EventID, t.EmpID,EventTime,t.EventType,t.ControlID FROM TEvent t ");
            sql.Append(" WHERE t.EventTime BETWEEN '" + EscapeSql(FrmDate) + "' AND '" + EscapeSql(ToDate) + "')a"+sqlw);
            //获取总记录数
            sql.Append(" SELECT count(EventID) FROM #TemporaryEvent");
            // Pages by exclusion. It takes the TOP Size events whose ids are not among the TOP
            // offset newest, both ordered by EventTime descending. For example, Size 20 and offset
            // 40 return the 41st to 60th newest events. It then joins back to TEvent for the
            // columns #TemporaryEvent lacks.
            sql.Append(string.Format(@" SELECT t.EventID,t.EventTime,CardNo,t.ControlID,DoorID,t.EventType,t.EmpID,Reader,ESDValue,IsUpload,Note,ESDResult INTO #topEvent
                FROM(SELECT TOP {0} * FROM #TemporaryEvent t WHERE EventID NOT IN(SELECT TOP {1} t.EventID FROM #TemporaryEvent t  ORDER BY t.EventTime desc) ORDER BY t.EventTime DESC)te 
                LEFT JOIN TEvent t ON te.EventID = t.EventID", page.Size, offset));



            // This is the second result set. The date is formatted with the
            // AcsTime.SqlShortFormatType style and the time with style 108. Person columns come
            // from #t2, which holds every #t1 row when no person filter was given. Event text,
            // controller name, door name, access, department and job are resolved by LEFT JOINs,
            // so missing matches give nulls instead of dropping the event.
            sql.Append(@" SELECT te.EventID,t2.ControlID,te.EventTime,CONVERT(varchar(10), te.EventTime," + AcsTime.SqlShortFormatType + @") as time1,Reader,ESDValue,te.IsUpload,Note,
                convert(char(8),te.EventTime,108) as time2,te.CardNo,t.EmployeeCode,t.EmployeeID,t.EmployeeName,tt.[Event],t2.[Name],t3.DoorName,
                t4.AccessName,ta.DeptName,t5.JobName,te.EmpID,te.ESDResult 
                FROM #topEvent te LEFT JOIN #t2 t ON te.EmpID=t.EmpID AND t.empid<>'' 
                LEFT JOIN TEventType tt ON te.EventType=tt.EventID 
                LEFT JOIN TControl t2 ON te.ControlID=t2.ControlID
                LEFT JOIN TDoor t3 ON te.DoorID=t3.DoorID 
                LEFT JOIN TACCESS t4 ON t.ACCESSID=t4.ACCESSID 
                LEFT JOIN TDeptA ta ON t.DeptID=ta.DeptID 
                LEFT JOIN TJob t5 ON t.JobID=t5.JobID ORDER BY te.EventTime DESC");
            // The drops let the same session run the batch again, since SELECT INTO fails when the
            // temp table already exists.
            sql.Append(" DROP TABLE #t1 DROP TABLE #t2 DROP TABLE #TemporaryEvent DROP TABLE #topEvent");
            return sql.ToString();
        }
        //搜索黑名单历史
        private void GetBlackliSql(ref string sql, APPage page, string FrmDate, string ToDate, string EmployeeID)
        {
              // Both time bounds are inclusive, and the key is matched as a substring in six
              // columns.
              sql = string.Format("select b.BlcklistTime,b.UserID,b.BlcklistId,b.EndDate,b.Sex,b.RegDate,b.Birthday,b.JobName,b.DeptName,b.AccessName,b.EmployeeID,b.EmployeeCode,b.EmployeeName,b.CardNo,b.PersonCode,b.Home,b.Phone from Blcklist b where b.BlcklistTime >= '{0}' and b.BlcklistTime <= '{1}'", EscapeSql(FrmDate), EscapeSql(ToDate));
            if (!string.IsNullOrEmpty(page.Key))
            {
                string key = EscapeSql(page.Key);
                sql = sql + " and ((b.EmployeeCode like '%" + key + "%') or (b.EmployeeName like '%" + key + "%') or (b.CardNo like '%" + key + "%') or (b.PersonCode like '%" + key + "%') or (b.Phone like '%" + key + "%') or (b.Home like '%" + key + "%')) ";
            }

        }
        /// <summary>
        /// hs must contain FrmDate, ToDate and EmployeeID, because calling ToString on a missing
        /// key throws NullReferenceException. Every matching row is returned, and total equals the
        /// number of rows.
        /// </summary>
        public string GetEmployeeBlackliInfo(APPage page, Hashtable hs)
        {
            string sql = "";
            GetBlackliSql(
                ref sql,
                page,
                hs["FrmDate"].ToString(),
                hs["ToDate"].ToString(),
                hs["EmployeeID"].ToString()
                );
            bool isfilter = false;
            
            ArrayList data;
            ArrayList dataAll;

            if (isfilter)
            {
                if (page.Sortfield == "KQDay") page.Sortfield = "";
                data = DBSys.Select(sql, null); //全部记录
                dataAll = APSystem.GetSelectAryObj(data, page.Key, page.Index, page.Size);// 按信息过滤记录
            }
            else
            {
                // page.Index and page.Size do not limit this query; every row it returns is used.
                data = DBSys.Select(sql, null);
                dataAll = data;
            }
            int dataNums = dataAll.Count;
            // blcklists is recreated on each call, so rows from an earlier search do not add up.
            blcklists = new List<Blcklist>();
            for (int i = 0; i < dataNums; i++)
            {
                Hashtable rec = (Hashtable)dataAll[i];
                // Null entries are skipped, so total counts only rows that were converted.
                if (rec != null)
                {
                    AddEmpBlcklist(rec);
                }
            }
            ArrayList bll = GetBlacklistFromEmp();
            Hashtable ht = new Hashtable();
            ht["data"] = bll;
            ht["total"] = bll.Count;
            return APExternal.Encode(ht);
        }
        //blcklist=================================================================================================
        public List<Blcklist> blcklists = new List<Blcklist>();
        /// <summary>
        /// Converts one result row into a Blcklist and appends it. For each row with a non-zero
        /// UserID, it runs an extra TUser query to get the user name. If that query returns several
        /// rows, the last one wins.
        /// </summary>
        private void AddEmpBlcklist(Hashtable rec)
        {
            Blcklist p;
            int id = -1;
            if (id >= 0)
            {
                p = blcklists[id];
                blcklists[id] = p;
            }
            else
            {
                p = new Blcklist();
                p.UserID = APExternal.ToInt(rec["UserID"], 0);
                if(p.UserID != 0)
                {
                    string sql11 = "select t.UserName from TUser t where t.UserID=" + p.UserID.ToString();
                    DataTable dt = DBSys.QueryDataTable(sql11);
                    foreach (DataRow dr in dt.Rows)
                    {
                        p.UserName = dr["UserName"].ToString();
                    }
                }
                p.BlcklistId = APExternal.ToInt(rec["BlcklistId"], 0);
                p.CardNo = APExternal.ToString(rec["CardNo"], "");
                // The stored time is converted to DateTime and reformatted with
                // AcsTime.TimeShortFormat, so the JSON holds display text.
                p.BlcklistTime = Convert.ToDateTime(rec["BlcklistTime"]).ToString(AcsTime.TimeShortFormat);
                p.EmployeeCode = APExternal.ToString(rec["EmployeeCode"], "");
                p.EmployeeName = APExternal.ToString(rec["EmployeeName"], "");
                p.Home = APExternal.ToString(rec["Home"], "");
                p.PersonCode = APExternal.ToString(rec["PersonCode"], "");
                p.EmployeeID = APExternal.ToInt(rec["EmployeeID"], 0);
                p.Birthday = APExternal.ToString(rec["Birthday"], "");
                p.JobName = APExternal.ToString(rec["JobName"], "");
                p.DeptName = APExternal.ToString(rec["DeptName"], "");
                p.AccessName = APExternal.ToString(rec["AccessName"], "");
                p.RegDate = APExternal.ToString(rec["RegDate"], "");
                p.Sex = APExternal.ToBoolean(rec["Sex"]);
                p.EndDate = APExternal.ToString(rec["EndDate"], "");
                p.Phone = APExternal.ToString(rec["Phone"], "");
                blcklists.Add(p);
            }
        }
        //获取黑名单，从人员
        private ArrayList GetBlacklistFromEmp()
        {
            int empairs = blcklists.Count;
            ArrayList arrEmpair = new ArrayList();
            for (int i = 0; i < empairs; i++)
            {
                Blcklist bli = new Blcklist();
                Blcklist pair = blcklists[i];
                bli.UserID = pair.UserID;
                bli.UserName = pair.UserName;
                bli.BlcklistId = pair.BlcklistId;
                bli.BlcklistTime = pair.BlcklistTime;
               
                bli.CardNo = pair.CardNo;
                bli.EmployeeCode = pair.EmployeeCode;
                bli.EmployeeName = pair.EmployeeName;
                bli.Home = pair.Home;
                bli.PersonCode = pair.PersonCode;
                bli.EmployeeID = pair.EmployeeID;
                bli.DeptName = pair.DeptName;
                bli.JobName = pair.JobName;
                bli.AccessName = pair.AccessName;
                bli.Birthday = pair.Birthday;
                bli.RegDate = pair.RegDate;
                bli.Sex = pair.Sex;
                bli.EndDate = pair.EndDate;
                bli.Phone = pair.Phone;
                arrEmpair.Add(bli);
            }
            return arrEmpair;
        }

        /// <summary>
        /// FrmDate and ToDate must be present. IsStranger, MCardsOpenInOut and IsOnlyLookVisitor
        /// are optional. The method changes page: StrDeptID is set when DeptID is above 0, and in
        /// bulk mode Index moves forward.
        /// </summary>
        public Hashtable SearchCardEvent(APPage page, Hashtable hs)
        {
            string FrmDate = hs["FrmDate"].ToString();
            string ToDate = hs["ToDate"].ToString();
            string IsStranger = "";
            string MCardsOpenInOut = "";
            bool IsOnlyLookVisitor = APExternal.ToBoolean(hs["IsOnlyLookVisitor"]);
            string strControlID = APExternal.ToString(page.StrControlID, "");
            int cpageDeptID = page.DeptID;
            if (cpageDeptID > 0)
            {
                // Expands the chosen department into itself plus its sub-departments, for the IN
                // list in GetSearchCardEventSql.
                page.StrDeptID = MemoryTBHandle.tDeptA.GetDeptSubset(cpageDeptID.ToString());
            }
            
            if(hs["IsStranger"] != null)
            {
                IsStranger = hs["IsStranger"].ToString();
            }
            if (hs["MCardsOpenInOut"] != null)
            {
                MCardsOpenInOut = hs["MCardsOpenInOut"].ToString();
            }

            // Any list that contains "-1" means all controllers, and the exact value "0" does too;
            // both become empty so no controller filter is added.
            if (strControlID != "")
                if (strControlID.Contains("-1"))
                {
                    strControlID = "";//全部门禁
                }
                else
                {
                    strControlID = strControlID == "0" ? "" : strControlID;
                }
            ArrayList cardlist = new ArrayList();
            // Bulk mode for a Size above 10000 runs the batch page after page. Each page's rows go
            // into cardlist as their own list, and the loop stops after the first page shorter
            // than Size. For example, Size 20000 with 45000 events runs three times: 20000, 20000
            // and 5000 rows. A failing query ends the loop by throwing to the caller.
            if (page.Size > 10000)
            {
                while (true)
                {
                    try
                    {
                        DataSet ds = DBSys.Query(GetSearchCardEventSql(page, FrmDate, ToDate, strControlID,
                        IsStranger, MCardsOpenInOut, IsOnlyLookVisitor), null);
                        DataTable dataAll = ds.Tables[1];
                        UpdateDoorName(ref dataAll);
                        DBSys.CardFormatArrayList(dataAll, "CardNo");
                        ArrayList datasArr = APExternal.DataTableToArrayList(dataAll);
                        cardlist.Add(datasArr);
                        page.Index += 1;
                        if (dataAll.Rows.Count < page.Size)
                        {
                            break;
                        }

                    }
                    catch (Exception)
                    {
                        throw;

                    }
                }

                // data is a list of pages, each a list of rows, not one flat list.
                Hashtable rs = new Hashtable();
                rs["createtime"] = DateTime.Now;
                rs["data"] = cardlist;
                rs["total"] = 100;
                return rs;
            }
            else
            {
                // Normal mode runs one page. Tables[0] holds the count of all matching events, and
                // GetSelectRs pairs it with the page rows from Tables[1].
                DataSet ds = DBSys.Query(GetSearchCardEventSql(page, FrmDate, ToDate, strControlID,
                IsStranger, MCardsOpenInOut, IsOnlyLookVisitor), null);
                DataTable dataAll = ds.Tables[1];
                DataTable count = ds.Tables[0];
                UpdateDoorName(ref dataAll);
                DBSys.CardFormatArrayList(dataAll, "CardNo");
                // The count is read as text and falls back to 0 when it cannot be read as an int.
                Hashtable rs = DBUtil.GetSelectRs(dataAll,APExternal.ToInt(count.Rows[0][0].ToString(),0));
                return rs;
            }
        }
        //门内人员，历史报表查询
        public Hashtable SearchCardEventDT(APPage page,string FrmDate, string ToDate, int ControlID)
        {
            try
            {
                string strControlID = ControlID <= 0 ? "" : ControlID.ToString();
                DataSet ds = DBSys.Query(GetSearchCardEventSql(page, FrmDate, ToDate, strControlID), null);
                DataTable dataAll = ds.Tables[1];
                DataTable count = ds.Tables[0];

                UpdateDoorName(ref dataAll);
                DBSys.CardFormatArrayList(dataAll, "CardNo");
                Hashtable rs = DBUtil.GetSelectRs(dataAll, APExternal.ToInt(count.Rows[0][0].ToString(), 0)); 
                return rs;
            }
            catch (Exception)
            {
                return new Hashtable();
            }

        }
        /// <summary>
        /// For each row, finds the controller by ControlID and asks its hardware type, cast to
        /// ITcpCmd, for a door name based on the stored name and the reader number. Any exception
        /// during lookup, cast or call is swallowed, and that row keeps its original DoorName.
        /// </summary>
        private void UpdateDoorName(ref ArrayList dataAll)
        {
            for (int i = 0; i < dataAll.Count; i++)
            {
                Hashtable data = (Hashtable)dataAll[i];
                APControl ctrl = mediator.GetControlByID(APExternal.ToString(data["ControlID"],""));
                try
                {
                    data["DoorName"] = ((ITcpCmd)ctrl.hardwareType).GetDoorName(
                        APExternal.ToString(data["DoorName"],""),APExternal.ToInt(data["Reader"],0)
                        );
                }
                catch { }
                dataAll[i] = data;
            }
        }
        /// <summary>
        /// Does the same as the ArrayList overload but writes into each DataRow, so the table must
        /// have DoorName, ControlID and Reader columns; GetSearchCardEventSql's final SELECT
        /// supplies all three.
        /// </summary>
        private void UpdateDoorName(ref DataTable dataAll)
        {
            for (int i = 0; i < dataAll.Rows.Count; i++)
            {
                DataRow data = dataAll.Rows[i];
                APControl ctrl = mediator.GetControlByID(APExternal.ToString(data["ControlID"],""));
                try
                {
                    data["DoorName"] = ((ITcpCmd)ctrl.hardwareType).GetDoorName(
                        APExternal.ToString(data["DoorName"],""),APExternal.ToInt(data["Reader"],0)
                        );
                }
                catch { }
                
            }
        }
        /// <summary>
        /// Appends the user's area and department limits to a WHERE clause. An empty or "0" scope
        /// adds nothing, and the view being queried must have AreaID and DeptID columns.
        /// </summary>
        private string CheckIsIn(string sql, APPage page)
        {
            string areas = mediator.GetUserAreas(page.Userid);
            if (!String.IsNullOrEmpty(areas))
                if (areas != "0") sql = sql + " and (AreaID in(" + areas + "))";
            string depts = mediator.GetUserDept(page.Userid);
            if (!String.IsNullOrEmpty(depts))
                if (depts != "0") sql = sql + " and (DeptID in(" + depts + "))";
            return sql;
        }
        /// <summary>
        /// Lists alarms from VAlarm in an inclusive time range and also returns EventID as id. The
        /// key is matched against event text, door name and controller name. Only the area scope is
        /// applied, not the department scope. Sorting and paging go through DBUtil.GetsortOrder,
        /// and then door names are rewritten.
        /// </summary>
        public string SearchAlarmEvent(APPage page, Hashtable hs)
        {
            string sql;
            string FrmDate = EscapeSql(hs["FrmDate"].ToString());
            string ToDate = EscapeSql(hs["ToDate"].ToString());
            sql = "SELECT EventID, EventTime, PhotoFileName, Name,ControlID, DoorName, AlarmType, Event,EventID as id FROM VAlarm \r\n                   where  ((EventTime >= '" + FrmDate + "' ) and (EventTime<= '" + ToDate + "' )) ";
            if (!String.IsNullOrEmpty(page.Key))
            {
                string key = EscapeSql(page.Key);
                sql = sql + " and ((Event like '%" + key + "%')  or (DoorName like '%" + key + "%')  or (Name like '%" + key + "%'))";
            }
           
            sql = sql + " and " + DBUtil.GetControllerType();
            string areas = mediator.GetUserAreas(page.Userid);
            if (!String.IsNullOrEmpty(areas))
                if (areas != "0") sql = sql + " and (AreaID in(" + areas + "))";
            sql = DBUtil.GetsortOrder(sql, page, "");
            ArrayList data = DBSys.Select(sql, null);
            UpdateDoorName(ref data);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        //专用查询进出范围，首卡末卡
        public string SearchCardEventFistLast(APPage page, string FrmDate, string ToDate, int EmployeeID)
        {
            string sql;
            string startTime = EscapeSql(FrmDate);
            string toTime = EscapeSql(ToDate);
            string key = EscapeSql(page.Key);
            // With no key, every row in the range is read. Otherwise the key is matched as a
            // substring in ten columns.
            if (String.IsNullOrEmpty(page.Key))//查所有记录
            {
                sql = "select EmployeeID, EmployeeCode, EmployeeName,Sex, CardNo,KQDay,DeptName,JobName,AccessName,AccessName,FrmID,FrmTime,FrmDoor,FrmEvent, FrmEventType, ToID,ToTime, ToDoor,ToEvent,ToEventType,datediff from VFLEvent where ((KQDay >= '" + startTime + "' ) and (KQDay<= '" + toTime + "' )) ";
            }
            else
            {
                sql = "select EmployeeID, EmployeeCode, EmployeeName, Sex, CardNo,KQDay,DeptName,JobName,AccessName,FrmID,FrmTime,FrmDoor,FrmEvent, FrmEventType, ToID,ToTime, ToDoor,ToEvent,ToEventType,datediff from VFLEvent where ((KQDay >= '" + startTime + "' ) and (KQDay<= '" + toTime + "' ))  and ((CardNo like '%" + key + "%')  or (FrmEventType like '%" + key + "%')  or (ToEvent like '%" + key + "%')  or (EmployeeCode like '%" + key + "%')  or (AccessName  like '%" + key + "%')  or (DeptName like '%" + key + "%')  or (JobName  like '%" + key + "%')  or (FrmDoor like '%" + key + "%')  or (ToDoor like '%" + key + "%')  or (EmployeeName like '%" + key + "%')) ";
            }
            // 0 means all employees; any other value limits the rows to that EmployeeID.
            if (EmployeeID != 0)
            {
                sql = sql + " and (EmployeeID=" + EmployeeID.ToString() + ")";
            }
            // Both controller-type conditions from DBUtil are ANDed with the date and key filters.
            sql = sql + " and " + DBUtil.GetControllerType1();
            sql = sql + " and " + DBUtil.GetControllerType();
          
            sql = CheckIsIn(sql, page);
            sql = DBUtil.GetsortOrder(sql, page, "");
            ArrayList data = DBSys.Select(sql, null);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        /// <summary>
        /// Returns an empty string for an empty key. Otherwise it returns a nine-column OR group
        /// that starts with " and", ready to append to a WHERE clause. The count reports over
        /// VEventEmpOn share it.
        /// </summary>
        private string FilterKey(string key)
        {
            string filter = "";
            if (!String.IsNullOrEmpty(key))
            {
                key = EscapeSql(key);
                filter = "  and ((CardNo like '%" + key + "%')  or (Event like '%" + key + "%')  or (EmployeeCode like '%" + key + "%')  or (DoorName like '%" + key + "%')  or (DeptName like '%" + key + "%')  or (JobName like '%" + key + "%')  or (EmployeeName like '%" + key + "%')  or (Name like '%" + key + "%')  or (EnglishName like '%" + key + "%')) ";
            }
            return filter;
        }
        /// <summary>
        /// Counts swipe events per employee and card in the range. The key, controller-type and
        /// scope conditions must be appended before the GROUP BY, because they extend the WHERE
        /// clause. The default sort is EmployeeCode.
        /// </summary>
        public string SearchNumsOfCard(APPage page, Hashtable hs)
        {
            string sql;
            string FrmDate = EscapeSql(hs["FrmDate"].ToString());
            string ToDate = EscapeSql(hs["ToDate"].ToString());
            sql = "select count(EmployeeID) as value,EmployeeID, CardNo,EmployeeCode, EmployeeName  from VEventEmpOn\r\n                   where ((EventTime >= '" + FrmDate + "' ) and (EventTime<= '" + ToDate + "' )) ";
            sql += FilterKey(page.Key);
            sql = sql + " and " + DBUtil.GetControllerType();
            sql = CheckIsIn(sql, page);
            sql += " group by EmployeeID,CardNo,EmployeeCode, EmployeeName";
            sql = DBUtil.GetsortOrder(sql, page, "EmployeeCode");
            ArrayList data = DBSys.Select(sql, null);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        /// <summary>
        /// Counts events per door; the controller's Name is returned as ControlName. The default
        /// sort is DoorName.
        /// </summary>
        public string SearchNumsOfDoor(APPage page, Hashtable hs)
        {
            string sql;
            string FrmDate = EscapeSql(hs["FrmDate"].ToString());
            string ToDate = EscapeSql(hs["ToDate"].ToString());
            sql = "select count(EmployeeID) as value,DoorID, DoorName,Name as ControlName from VEventEmpOn\r\n                   where ((EventTime >= '" + FrmDate + "' ) and (EventTime<= '" + ToDate + "' )) ";
            sql += FilterKey(page.Key);
            sql = sql + " and " + DBUtil.GetControllerType();
            sql = CheckIsIn(sql, page);
            sql += " group by DoorID, DoorName,Name";
            sql = DBUtil.GetsortOrder(sql, page, "DoorName");
            ArrayList data = DBSys.Select(sql, null);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        /// <summary>
        /// Groups by the first seven characters of the date formatted in the
        /// AcsTime.SqlShortFormatType style. That gives year and month only when the style begins
        /// with them. The same expression appears in SELECT and GROUP BY, so the two must change
        /// together.
        /// </summary>
        public string SearchNumsOfMonth(APPage page, Hashtable hs)
        {
            string sql;
            string FrmDate = EscapeSql(hs["FrmDate"].ToString());
            string ToDate = EscapeSql(hs["ToDate"].ToString());
            sql = "select count(EventID) as value,convert(varchar(7),EventTime," + AcsTime.SqlShortFormatType + ") as month from VEventEmpOn \r\n                     where ((EventTime >= '" + FrmDate + "' ) and (EventTime<= '" + ToDate + "'))";
            sql += FilterKey(page.Key);
            sql = sql + " and " + DBUtil.GetControllerType();
            sql = CheckIsIn(sql, page);
            sql = sql + " group by convert(varchar(7),EventTime," + AcsTime.SqlShortFormatType + ")";
            sql = DBUtil.GetsortOrder(sql, page, "month");
            ArrayList data = DBSys.Select(sql, null);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        /// <summary>
        /// The inner query lists one row per event as the card and its formatted day. With
        /// isDistinct, duplicates are removed, so a card swiped three times on one day counts 1
        /// instead of 3. The outer query counts cards per day. No sort from the page is applied
        /// here.
        /// </summary>
        public string SearchNumsOfDay(APPage page, Hashtable hs)
        {
            string sql;
            string FrmDate = EscapeSql(hs["FrmDate"].ToString());
            string ToDate = EscapeSql(hs["ToDate"].ToString());
            bool isDistinct = APExternal.ToBoolean(hs["isDistinct"]);
            string distinctQl = "";
            if (isDistinct)
            {
                distinctQl = "Distinct";
            }
            sql = "SELECT " + distinctQl + " CardNo,convert(varchar(10),EventTime," + AcsTime.SqlShortFormatType + ") AS EventTime from VEventEmpOn\r\n                   where((EventTime >= '" + FrmDate + "') and(EventTime <= '" + ToDate + "'))";
            sql += FilterKey(page.Key);
            sql = sql + " and " + DBUtil.GetControllerType();
            sql = CheckIsIn(sql, page);
            string sqlCount = "SELECT count(CardNo) as value,convert(varchar(10),EventTime," + AcsTime.SqlShortFormatType + ") as [day]  FROM (" + sql + ")a group by a.EventTime";
            ArrayList data = DBSys.Select(sqlCount, null);
            Hashtable rs = DBUtil.GetSelectRs(data, page);
            return APExternal.Encode(rs);
        }
        /// <summary>
        /// 报表导出excel格式
        /// </summary>
        public void ExportExcel(System.Web.HttpResponse Response,ArrayList columns,ArrayList data,string ExcelName)
        {
            Response.Clear();
            string strexcel = ExportTable(data, columns);
          
            string components = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string excelName = ExcelName + ".xls";
            string filepath = string.Format("{0}{1}", components,"ProjectData\\"+ excelName);
            Response.Write("ProjectData\\" + excelName);
             using (FileStream fs = System.IO.File.Create(filepath))
             {
                StreamWriter sw = new StreamWriter(fs);
                 sw.Write(strexcel);
                //刷新此编写器，更新底基存储区。 
                sw.Flush();
                //关闭流
                sw.Close();
             }
            
        }
        /***************************************
         * 导出 HTML 格式的 excel 内容
         * 返回html 样式的excel数据
         * **************************************/
        private string ExportTable(ArrayList data, ArrayList columns)
        {
            StringBuilder strExcel = new StringBuilder();
            int numrows = 0;
            //写入文件，开启html头
            strExcel.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
            //写入表格头和格式参数
            strExcel.AppendLine("<table cellspacing=\"0\" cellpadding=\"5\" rules=\"all\" border=\"1\">");
            //写入表格标题
            strExcel.AppendLine("<tr style=\"font-weight: bold; white-space: nowrap;\">");
            foreach(Hashtable h in columns)
            {
                strExcel.AppendLine("<td>" + h["header"]?.ToString() + "</td>");
            }
            strExcel.AppendLine("</tr>");

           
            foreach (Hashtable row in data)
            {
                strExcel.Append("<tr>");
                foreach (Hashtable rows in columns)
                {
                    // A column with no field still gets a header cell above, but no cell in the
                    // data rows.
                    if(rows["field"] == null)continue;
                    object val = row[rows["field"]];
                    strExcel.AppendLine("<td>" + val?.ToString() + "</td>");
                }
              
                strExcel.AppendLine("</tr>");
                numrows++;
            }
            //写入表格结束符
            strExcel.AppendLine("</table>");
            return strExcel.ToString();
        }
    }
}
