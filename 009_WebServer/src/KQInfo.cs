/*
 * Reads, edits and computes attendance (KQ) data over the TKQInfo, TEvent and related views
 * through the DBSys helpers. Card events and KQ rows are edited directly, and each card change is
 * also written to an update log. A batch run picks the employees to compute, asks QueryObjectKQ
 * for each one's rules and has the mediator turn them into daily results. Those results are mapped
 * into a fixed DataTable shape and bulk-copied into TKQInfo, with dates that already exist
 * skipped. QueryKQInfo is the shared read path for listings, per-employee totals, grand totals and
 * the monthly symbol grid, which adds department permission, condition filters and paging on top
 * of it.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;
using WebServer.DAL;
using WebServer.DAL.Model;
using WebServer.DAL.DALEmailTask;

namespace WebServer
{
    /// <summary>
    /// Holds no state of its own beyond the mediator, so every call reads its inputs from the JSON
    /// or Hashtable it is given and goes to the database through DBSys.
    /// </summary>
    public class KQInfo
    {
        /// <summary>
        /// Supplies the rule engine (KQHandleShow) for computing results and receives progress
        /// values during batch computation; the constructor does not check it for null.
        /// </summary>
        private Mediator mediator;
        public KQInfo(Mediator _mediator) { mediator = _mediator; }

        /// <summary>
        /// 修改备注信息
        /// </summary>
        /// <param name="json"></param>
        public void UpdateNote(string json)
        {
            // The JSON is expected to be an array; only its first element is used, and an empty
            // array makes the index throw.
            ArrayList tArr = APExternal.ToArrayList(json);
            Hashtable htdata = (Hashtable)tArr[0];

            string sql = "update TKQInfo set Note=@Note where KQDate=@KQDate and EmployeeID=@EmployeeID";
            // The client field KQNote feeds the Note column; KQDate and EmployeeID pick out the
            // one row per employee and day.
            Hashtable ht = new Hashtable() { { "KQDate", htdata["KQDate"] }, { "EmployeeID", htdata["EmployeeID"] }, { "Note", htdata["KQNote"] } };
            DBSys.Execute(sql, ht);
        }
        /// <summary>
        /// 修改考勤信息
        /// </summary>
        /// <param name="json"></param>
        public void UpdateKQInfo(string json)
        {
            // As in UpdateNote, only the first element of the JSON array is applied.
            ArrayList tArr = APExternal.ToArrayList(json);
            Hashtable htdata = (Hashtable)tArr[0];

            // Setting Modify=1 marks the row as hand-edited; the values from the client are
            // written as given, with no recomputation.
            string sql = @"UPDATE TKQInfo SET CD=@CD,CDNum=@CDNum,ZT=@ZT,ZTNum=@ZTNum,KG=@KG,KGNum=@KGNum,
                    JB=@JB,JBNum=@JBNum,WorkTime=@WorkTime,QJ=@QJ,CHC=@CHC,Modify=1 WHERE 
                    KQDate=@KQDate and EmployeeID=@EmployeeID";
            // A missing key in htdata gives null here, and that null is what DBSys receives for
            // the parameter.
            Hashtable ht = new Hashtable();
            ht["CD"] = htdata["CD"];
            ht["CDNum"] = htdata["CDNum"];
            ht["ZT"] = htdata["ZT"];
            ht["ZTNum"] = htdata["ZTNum"];
            ht["KG"] = htdata["KG"];
            ht["KGNum"] = htdata["KGNum"];
            ht["JB"] = htdata["JB"];
            ht["JBNum"] = htdata["JBNum"];
            ht["WorkTime"] = htdata["WorkTime"];
            ht["QJ"] = htdata["QJ"];
            ht["CHC"] = htdata["CHC"];
            ht["KQDate"] = htdata["KQDate"];
            ht["EmployeeID"] = htdata["EmployeeID"];
            DBSys.Execute(sql, ht);
        }

        /// <summary>
        /// 删除考勤信息
        /// </summary>
        /// <param name="json"></param>
        public void RemoveKQInfo(string json)
        {
            // Every element of the array is one row to delete, matched by its KQInfoID.
            ArrayList tArr = APExternal.ToArrayList(json);

            string sql = "delete from TKQInfo where KQInfoID=@KQInfoID";
            // One parameter table is reused for every row; only KQInfoID changes between the
            // Execute calls.
            Hashtable ht = new Hashtable();
            foreach (Hashtable hs in tArr)
            {
                ht["KQInfoID"] = hs["KQInfoID"];
                DBSys.Execute(sql, ht);
            }
        }
        /// <summary>
        /// 获取考勤信息
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        public Hashtable GetKQInfo(APPage page)
        {
            // The right join keeps every VKQEvect row even when no VEmployee row matches, so
            // employee columns can come back null.
            string tSql = @"Select E.GID as id,EmployeeCode,EmployeeName,EnglishName,JobName,DeptName,E.RegDate,FrmTime,ToTime,
                    Source,E.UserID,PassDate from VEmployee V right join VKQEvect E on V.EmployeeID=E.EmployeeID 
                    where 1=1";
            Hashtable ht = new Hashtable();
            if (!string.IsNullOrEmpty(page.Key))
            {
                // The keyword matches only EmployeeName, as a contains search built from the %
                // wrapping below.
                tSql += @" and ((EmployeeName  like  @Key))";
                ht["Key"] = "%" + page.Key + "%";
            }
            // DBUtil.GetsortOrder adds the sort, with E.RegDate passed as the default field;
            // DBUtil.GetSelectRs then shapes the page result from the full list.
            tSql = DBUtil.GetsortOrder(tSql, page, "E.RegDate");
            ArrayList data = DBSys.Select(tSql, ht);
            return DBUtil.GetSelectRs(data, page);
        }
        /// <summary>
        /// 获取考勤时段
        /// </summary>
        /// <returns></returns>
        public string GetKQTimeTable(Hashtable data)
        {
            string tSql = @"";
            ArrayList tArr = DBSys.Select(tSql, null);
            Hashtable ht = DBUtil.GetFirstRec(tArr);
            return APExternal.Encode(ht);
        }
        /// <summary>
        /// 获取考勤原始记录
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetKQCard(string json)
        {
            // EmployeeID (the KQ row key) picks the events unless a non-empty EmpID is given,
            // which is matched through TEmployee instead.
            Hashtable hs = APExternal.ToHashtable(json);
            string sql = null;
            Hashtable ht = new Hashtable();
            // Only the date part of KQDate is kept; the SQL compares it against EventTime
            // converted with style 120 (yyyy-mm-dd), so this only matches when
            // AcsTime.TimeShortFormat gives the same text.
            ht["EventTime"] = DateTime.Parse(hs["KQDate"].ToString()).ToString(AcsTime.TimeShortFormat);
            if (APExternal.ToString(hs["EmpID"], "") != "")
            {
                sql = @"Select EventID, EventTime,Modify,EmployeeID,Event,DoorID,
                    DoorName from VKQCardRec where EmployeeID in(select EmployeeID from TEmployee WHERE EmpID=@EmpID) 
                    and convert(varchar(10),EventTime,120)=@EventTime";
                ht["EmpID"] = hs["EmpID"];
            }
            else
            {
                sql = @"Select EventID, EventTime,Modify,EmployeeID,Event,DoorID,
                    DoorName from VKQCardRec where EmployeeID=@EmployeeID 
                    and convert(varchar(10),EventTime,120)=@EventTime";
                ht["EmployeeID"] = hs["EmployeeID"];
            }
            ArrayList tArr = DBSys.Select(sql, ht);
            return APExternal.Encode(tArr);
        }
        /// <summary>
        /// Adds a card event when data["state"] is "add" and otherwise updates the TEvent row named
        /// by data["EventID"]; then logs the change through SetRecordUpdateLog.
        /// </summary>
        public void SaveCard(Hashtable data)
        {
            string sql;
            Hashtable ht = new Hashtable();
            // data["state"] must be present, or ToString on null throws before anything is
            // written.
            if (data["state"].ToString().Equals("add"))
            {
                ht["EventID"] = Guid.NewGuid().ToString();
                // SaveTimeStamp is filled by newid() in SQL rather than by a parameter.
                sql = @"INSERT INTO TEvent(EventTime,EmployeeID,DoorID,ControlID,
                        EventType,UserID,EmpID,CardNo,Reader,SaveTimeStamp)VALUES(@EventTime,@EmployeeID,@DoorID,
                        @ControlID,@EventType,@UserID,@EmpID,@CardNo,@Reader,newid())";
            }
            else
            {
                sql = @"UPDATE TEvent SET EventTime = @EventTime,EmployeeID = @EmployeeID,
                        DoorID = @DoorID,ControlID = @ControlID,Reader=@Reader,
                        EventType = @EventType,UserID = @UserID WHERE EventID=@EventID";
                ht["EventID"] = data["EventID"];
            }
            ht["state"] = data["state"];
            // The event time is rebuilt from the date part of EventTime plus the separate HH, mm
            // and ss fields; for example a date with HH "08", mm "30", ss "00" gives that date
            // followed by " 08:30:00".
            ht["EventTime"] = DateTime.Parse(data["EventTime"].ToString()).ToString(AcsTime.TimeShortFormat) + " " + data["HH"]?.ToString() + ":" + data["mm"]?.ToString() + ":" + data["ss"]?.ToString();
            ht["EmployeeID"] = data["EmployeeID"];
            ht["DoorID"] = data["DoorID"];
            ht["ControlID"] = data["ControlID"];
            ht["EventType"] = data["EventType"];
            ht["UserID"] = data["UserID"];
            ht["EmpID"] = data["EmpID"];
            // Reader is 0 when EventType parses to 11 and 1 for any other or unparseable value;
            // the inline comment names the two directions (in / out).
            if (!ht.ContainsKey("Reader")) ht["Reader"] = APExternal.ToInt(data["EventType"], 0) == 11 ? 0 : 1;//进门/出门
            // CardNo is passed through APSystem.ToString before it reaches the parameter.
            ht["CardNo"] = AcsSystem.APSystem.ToString(data["CardNo"]);
            DBSys.Execute(sql, ht);
            // These two keys are added after the SQL has run and are only for the log entry built
            // next.
            ht["OldEventTime"] = data["OldEventTime"];
            ht["EmployeeName"] = data["EmployeeName"];
            SetRecordUpdateLog(ht);
        }
        /// <summary>
        /// Builds one MRecordUpdateLog for an add (OTpye 1), delete (OTpye 3) or any other state
        /// treated as edit (OTpye 2).
        /// </summary>
        private void SetRecordUpdateLog(Hashtable data) 
        {
            // Every exception in building or saving the log is caught and dropped, so a log error
            // never reaches SaveCard or RemoveCard callers.
            try
            {
                string state = data["state"].ToString();
                MRecordUpdateLog model = new MRecordUpdateLog();
                model.UserID = APExternal.ToInt(data["UserID"], 0);
                model.UpdateTime = DateTime.Now;
                if (state.Equals("add"))
                {
                    // For an add, old and new time are both the new event time; a value that does
                    // not parse as a date becomes DateTime.Now.
                    model.OldTime = APExternal.ToDate(data["EventTime"], DateTime.Now);
                    model.NewTime = APExternal.ToDate(data["EventTime"], DateTime.Now);
                    model.OTpye = 1;
                }
                else if (state.Equals("del"))
                {
                    // For a delete, old and new time are both the removed event's time, which
                    // RemoveCard copies into OldEventTime.
                    model.OldTime = APExternal.ToDate(data["OldEventTime"], DateTime.Now);
                    model.NewTime = APExternal.ToDate(data["OldEventTime"], DateTime.Now);
                    model.OTpye = 3;
                }
                else 
                {
                    // For an edit, OldTime is the time before the change and NewTime the saved
                    // one; for example OldEventTime 08:05 and EventTime 08:00 log 08:05 → 08:00.
                    model.OldTime = APExternal.ToDate(data["OldEventTime"], DateTime.Now);
                    model.NewTime = APExternal.ToDate(data["EventTime"], DateTime.Now);
                    model.OTpye = 2;
                }
                model.EmpID = APExternal.ToString(data["EmpID"], "");
                // Remarks holds the employee name passed in by the caller.
                model.Remarks = APExternal.ToString(data["EmployeeName"], "");
                model.DoorID = APExternal.ToInt(data["DoorID"], 0);
                new DALRecordUpdateLog().AddOneRecordUpdateLog(model);
            }
            catch (Exception) 
            {
            }
        }
        /// <summary>
        /// Deletes one TEvent row by EventID and then logs it as a delete.
        /// </summary>
        public void RemoveCard(Hashtable data)
        {
            // The caller's Hashtable is changed in place: OldEventTime and state are written into
            // it so SetRecordUpdateLog reads the deleted time and the "del" type.
            data["OldEventTime"] = data["EventTime"];
            string sql = @"delete from TEvent where EventID=@EventID";
            Hashtable ht = new Hashtable();
            ht["EventID"] = data["EventID"];
            DBSys.Execute(sql,ht);
            data["state"] = "del";
            SetRecordUpdateLog(data);
        }

        /// <summary>
        /// 批量生成考勤数据
        /// </summary>
        /// <param name="json"></param>
        public void BulkCopyKQInfo(string json)
        {
            // Queues the batch on the thread pool and returns at once; the caller learns of
            // progress only through mediator.SetProgressbarValue, and errors only through the
            // WebSocket log.
            Hashtable data = APSystem.ToHashtable(json);
            ThreadPool.QueueUserWorkItem(ThreadBulkCopyKQInfo, data);
        }

        /// <summary>
        /// 批量生成考勤数据
        /// </summary>
        /// <param name="json"></param>
        public void BulkCopyKQInfoNoThread(string json)
        {
            // Same batch as BulkCopyKQInfo but run on the calling thread, so the call returns only
            // after every employee is done.
            Hashtable data = APSystem.ToHashtable(json);
            ThreadBulkCopyKQInfo(data);
        }

        /// <summary>
        /// Runs the batch: selects employees, narrows them to the caller's departments, then for
        /// each one computes results, drops dates already in TKQInfo and bulk-copies the rest.
        /// </summary>
        private void ThreadBulkCopyKQInfo(object o)
        {
            try
            {
                Hashtable ht = o as Hashtable;
                // IsArr is true below, so with no employee filters every enabled employee
                // (EmpEnable=1) is selected.
                bool IsExistConditions = false;
                //查询需要计算考勤的员工列表
                DataTable dt = GetKQInfoUserList(ht, ref IsExistConditions, true);

                // Per-employee values are reset from each row inside the loop; these defaults are
                // not passed to any query.
                string EmployeeID = "0";
                string JobID = "0";
                string DeptID = "0";

                // KQObject 4 is passed to QueryObjectKQ on every call in this batch.
                string KQObject = "4";
                // FrmTime, ToTime and UserID must be in the input, since ToString on a missing key
                // throws and ends the batch in the catch.
                string STime = ht["FrmTime"].ToString();
                string ETime = ht["ToTime"].ToString();
                string UserID = ht["UserID"].ToString();

                // An end time later than today is cut to today 23:59:59, so no future days are
                // computed.
                DateTime ddsss = DateTime.Parse(ETime);
                string EtimetoDateTimeNow = DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                if (ddsss > DateTime.Parse(EtimetoDateTimeNow))
                {
                    ETime = EtimetoDateTimeNow;
                }

                int userIndex = 0;
                // The count is taken before the department filter below narrows dt.
                int userCount = dt.Rows.Count;

                //如果是自定义用户组权限,只计算该用户所属权限部门下的考勤
                if (UserID != "1")
                {
                    // Department IDs the user may see are collected as dictionary keys; duplicates
                    // just overwrite the same entry.
                    Dictionary<string, int> DeptIDList = new Dictionary<string, int>();
                    ArrayList arrtDeptid = DALUser.GetDeptIdByUserid(UserID);
                    // A department ID of "0" in the user's list lifts the restriction, and the
                    // employee list stays as selected.
                    bool HAS0 = false;//是否存在部门ID为0的记录,有则不做限制
                    foreach (System.Collections.Hashtable htDept in arrtDeptid)
                    {
                        string did = APExternal.ToString(htDept["id"], "");
                        if (did == "0")
                        {
                            HAS0 = true;
                        }
                        DeptIDList[did] = 0;
                    }
                    if (!HAS0)
                    {
                        // Only employees whose DeptID text is a key in the permitted list stay in
                        // the batch.
                        IEnumerable<DataRow> sd = dt.AsEnumerable().Where(t => DeptIDList.ContainsKey(APExternal.ToString(t["DeptID"], "")));
                        // The count check comes first because CopyToDataTable throws on an empty
                        // sequence; with no match the rows are cleared instead.
                        if (sd.Count() > 0)
                        {
                            dt = sd.CopyToDataTable();
                        }
                        else
                        {
                            dt.Rows.Clear();
                        }
                    }
                }


                // For each remaining employee the steps run in a fixed order: rules, computed
                // results, mapping, dedup, bulk copy, progress.
                foreach (DataRow dr in dt.Rows)
                {
                    // EmployeeID, JobID and DeptID come from TEmployee and are passed to the
                    // stored procedure as integers.
                    EmployeeID = dr["EmployeeID"].ToString();
                    JobID = dr["JobID"].ToString();
                    DeptID = dr["DeptID"].ToString();

                    //1.根据考勤条件，查出所有所属的考勤规则
                    DataSet ds = QueryObjectKQ(EmployeeID, JobID, DeptID, KQObject, STime, ETime);

                    //2.根据考勤规则计算考勤，得到考勤结果
                    DataTable dtTKQInfo = mediator.KQHandleShow(ds, DateTime.Parse(STime), DateTime.Parse(ETime));

                    //3.将考勤结果插入到表TKQInfo
                    DataTable dtToTKQInfo = CreateKQInfoDataTableModel();
                    // Converts the mediator's result columns into the TKQInfo column shape,
                    // stamping this employee's ID on every row.
                    CopyData(dtTKQInfo, dtToTKQInfo, EmployeeID);

                    //查询TKQInfo的数据表，唯一主键为KQDate,EmployeeID，避免重复导入
                    DataTable dtFrTKQInfo = QueryDistinctTKQInfo(EmployeeID, STime, ETime);

                    //去除重复的数据
                    IEnumerable<DataRow> iq = dtToTKQInfo.AsEnumerable().Where(r => !(from rr in dtFrTKQInfo.AsEnumerable() select rr.Field<DateTime>("KQDate")).Contains(r.Field<DateTime>("KQDate")));

                    // Keeps only computed dates that DistinctTKQInfo did not return for this
                    // employee; for example computed days 1–5 with days 2 and 3 already stored
                    // leave days 1, 4 and 5 to insert.
                    dtToTKQInfo = iq.LinqDataToDataTable(dtToTKQInfo);

                    // Only the new dates go to TKQInfo; rows already stored for the other dates
                    // are left as they are, unlike RecalculationKQ, which deletes first.
                    DBSys.SqlBulkCopyByDatatable("TKQInfo", dtToTKQInfo);

                    userIndex++;
                    // Progress is a whole percentage: for example the 3rd of 8 employees gives
                    // (3/8)*100 = 37.5, cast to 37.
                    mediator.SetProgressbarValue((int)(((double)userIndex / userCount) * (double)100));
                    ds.Dispose();
                    dtTKQInfo.Dispose();
                    dtToTKQInfo.Dispose();
                    dtFrTKQInfo.Dispose();
                }
            }
            catch (Exception ex)
            {
                // An exception stops the rest of the batch; employees already copied stay in
                // TKQInfo.
                WebSocketLog.SetLog("ThreadBulkCopyKQInfo考勤计算异常:" + ex.Message + " 对象：" + ex.Source);
            }
            // 100 is sent after the loop ends or after an exception, so the progress display
            // always reaches the end.
            mediator.SetProgressbarValue((int)(Convert.ToDouble(100)));
        }

        /// <summary>
        /// Recomputes one employee for one day, replacing that day's TKQInfo rows with fresh
        /// results.
        /// </summary>
        public void RecalculationKQ(string json)
        {
            try
            {
                ArrayList arr = APExternal.ToArrayList(json);

                // Only the first element of the JSON array is used; EmployeeID, JobID, DeptID and
                // KQDate must all be present.
                Hashtable ht = (Hashtable)arr[0];

                string EmployeeID = ht["EmployeeID"].ToString();
                string JobID = ht["JobID"].ToString();
                string DeptID = ht["DeptID"].ToString();
                string KQObject = "4";
                // The day runs from 00:00:00 to 23:59:59 of the date part of KQDate.
                string time = DateTime.Parse(ht["KQDate"].ToString()).ToString(AcsTime.TimeShortFormat);
                string STime = time + " 00:00:00";
                string ETime = time + " 23:59:59";

                //1.根据考勤条件，查出所有所属的考勤规则
                DataSet ds = QueryObjectKQ(EmployeeID, JobID, DeptID, KQObject, STime, ETime);

                //2.根据考勤规则计算考勤，得到考勤结果
                DataTable dtTKQInfo = mediator.KQHandleShow(ds, DateTime.Parse(STime), DateTime.Parse(ETime));

                //3.将考勤结果插入到表TKQInfo
                DataTable dtToTKQInfo = CreateKQInfoDataTableModel();
                // Results are computed and mapped before the delete, so an error in computing
                // leaves the existing rows untouched.
                CopyData(dtTKQInfo, dtToTKQInfo, EmployeeID);

                //删除时间内的员工考勤记录
                string sql3 = "DELETE FROM TKQInfo WHERE KQDate BETWEEN @STime AND @ETime AND EmployeeID=@EmployeeID";
                // The delete covers exactly the recomputed day for this employee, so the bulk copy
                // below never clashes with an old row for the same day.
                Hashtable htDel = new Hashtable() { { "STime", STime }, { "ETime", ETime }, { "EmployeeID", EmployeeID } };
                DBSys.Execute(sql3, htDel);

                DBSys.SqlBulkCopyByDatatable("TKQInfo", dtToTKQInfo);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown to the caller.
                BaseLog.SetLog(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 接收考勤查询条件获取，用于批量计算
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        private DataTable GetKQInfoUserList(Hashtable hs, ref bool IsExistConditions, bool IsArr = false)
        {
            // The base query selects enabled employees only; the filters below add AND clauses to
            // it.
            string sql = "SELECT t.EmployeeID, t.JobID, t.DeptID FROM TEmployee t WHERE t.EmpEnable=1";

            StringBuilder sb = new StringBuilder();
            // Each condition is read as a string and counts only when non-empty.
            string EmployeeCode = APExternal.ToString(hs["EmployeeCode"], "");
            string EmployeeName = APExternal.ToString(hs["EmployeeName"], "");
            string Job = APExternal.ToString(hs["Job"], "");
            string Dept = APExternal.ToString(hs["Dept"], "");
            // Single quotes are doubled before the text goes inside a SQL string literal.
            if (EmployeeCode != "") { sb.Append(" and t.EmployeeCode='" + EmployeeCode.Replace("'", "''") + "'"); }
            if (EmployeeName != "") { sb.Append(" and t.EmployeeName = '" + EmployeeName.Replace("'", "''") + "'"); }
            // Job and Dept are comma lists passed through ToSafeIdList, so only integers reach the
            // IN clause.
            if (Job != "") { sb.Append(" and t.JobID in(" + ToSafeIdList(Job) + ")"); }
            // The cleaned department list goes to MemoryTBHandle.tDeptA.GetDeptSubset, and its
            // result is what is placed inside the IN clause.
            if (Dept != "") { sb.Append(" and t.DeptID in(" + MemoryTBHandle.tDeptA.GetDeptSubset(ToSafeIdList(Dept)) + ")"); }

            // IsExistConditions tells the caller that at least one filter was given, even when it
            // matches no employee.
            if (sb.ToString() != "")
            {
                IsExistConditions = true;
            }

            // With no filters and IsArr false, an empty DataTable with no columns is returned
            // rather than every employee.
            if (sb.ToString() == "" && !IsArr)
            {
                return new DataTable();
            }

            sql += sb.ToString();
            return DBSys.Query(sql, null).Tables[0];
        }

        /// <summary>
        /// Turns a comma list into integers, with any part that does not parse becoming 0; for
        /// example "3, x,7" gives "3,0,7".
        /// </summary>
        private static string ToSafeIdList(string ids)
        {
            return string.Join(",", ids.Split(',').Select(s => { int v; return int.TryParse(s.Trim(), out v) ? v.ToString() : "0"; }));
        }


        /// <summary>
        /// 考勤信息导入数据库的数据格式处转入
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dt"></param>
        /// <param name="EmployeeID"></param>
        private void CopyData(DataTable data, DataTable dt, string EmployeeID)
        {
            // Maps each result row from the mediator's column names (Late, LeaveEarly, Anchor1–6,
            // …) to the TKQInfo names (CD, ZT, FrmTime1–ToTime3, …).
            DataRow dr;
            foreach (DataRow drr in data.Rows)
            {
                dr = dt.NewRow();
                dr["KQDate"] = drr["UserDateTime"];
                dr["EmployeeID"] = EmployeeID;
                // An empty anchor time is stored as DBNull, since an empty string cannot go into
                // the DateTime column.
                dr["FrmTime1"] = (drr["Anchor1"].ToString() == "" ? DBNull.Value : drr["Anchor1"]);
                dr["ToTime1"] = (drr["Anchor2"].ToString() == "" ? DBNull.Value : drr["Anchor2"]);
                dr["FrmTime2"] = (drr["Anchor3"].ToString() == "" ? DBNull.Value : drr["Anchor3"]);
                dr["ToTime2"] = (drr["Anchor4"].ToString() == "" ? DBNull.Value : drr["Anchor4"]);
                dr["FrmTime3"] = (drr["Anchor5"].ToString() == "" ? DBNull.Value : drr["Anchor5"]);
                dr["ToTime3"] = (drr["Anchor6"].ToString() == "" ? DBNull.Value : drr["Anchor6"]);
                dr["CD"] = drr["Late"];
                dr["CDNum"] = drr["LateCount"];
                dr["ZT"] = drr["LeaveEarly"];
                dr["ZTNum"] = drr["LeaveEarlyCount"];
                dr["KG"] = drr["Absenteeism"];
                dr["KGNum"] = drr["AbsenteeismCount"];
                dr["JB"] = drr["Overtime"];
                dr["JBNum"] = drr["OvertimeCount"];
                dr["WorkTime"] = drr["WorkTime"];
                dr["RecessGID"] = drr["QJID"];
                dr["QJ"] = drr["Leave"];
                dr["EvectGID"] = drr["CCID"];
                dr["CHC"] = drr["KQcc"];
                // An empty TimeFieldID or AloneSetUp becomes "0" so the Int32 columns receive a
                // number.
                dr["TimeFieldID"] = (drr["TimeFieldID"].ToString() == "" ? "0" : drr["TimeFieldID"]);
                dr["TimeisAuto"] = (drr["AloneSetUp"].ToString() == "" ? "0" : drr["AloneSetUp"]);
                dr["KQSystemID"] = drr["KQSystemID"];
                dr["ResultType1"] = drr["ResultType1"];
                dr["ResultType2"] = drr["ResultType2"];
                dr["ResultType3"] = drr["ResultType3"];
                dr["WorkTime1"] = drr["WorkTime1"];
                dr["WorkTime2"] = drr["WorkTime2"];
                dr["WorkTime3"] = drr["WorkTime3"];
                dr["JB1"] = drr["JB1"];
                dr["JB2"] = drr["JB2"];
                dr["JB3"] = drr["JB3"];
                dr["CD1"] = drr["CD1"];
                dr["CD2"] = drr["CD2"];
                dr["CD3"] = drr["CD3"];
                dr["ZT1"] = drr["ZT1"];
                dr["ZT2"] = drr["ZT2"];
                dr["ZT3"] = drr["ZT3"];
                dr["KG1"] = drr["KG1"];
                dr["KG2"] = drr["KG2"];
                dr["KG3"] = drr["KG3"];
                dr["CC1"] = drr["CC1"];
                dr["CC2"] = drr["CC2"];
                dr["CC3"] = drr["CC3"];
                dr["QJ1"] = drr["QJ1"];
                dr["QJ2"] = drr["QJ2"];
                dr["QJ3"] = drr["QJ3"];
                dr["PoID"] = drr["PoID"];
                dt.Rows.Add(dr);
            }
        }
        /// <summary>
        /// 创建批量计算考勤数据存储的DATATABLE模型
        /// </summary>
        /// <returns></returns>
        private DataTable CreateKQInfoDataTableModel()
        {
            // Defines the column names and types that CopyData fills and the dedup step reads;
            // KQDate must stay DateTime because it is read with Field<DateTime>.
            DataTable dt = new DataTable("Data");
            dt.Columns.Add("KQDate", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("EmployeeID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("FrmTime1", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("ToTime1", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("FrmTime2", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("ToTime2", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("FrmTime3", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("ToTime3", System.Type.GetType("System.DateTime"));
            dt.Columns.Add("CD", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CDNum", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ZT", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ZTNum", System.Type.GetType("System.Int32"));
            // KG, JB, WorkTime, QJ and CHC are Single while their count columns are Int32, so
            // fractional amounts are kept.
            dt.Columns.Add("KG", System.Type.GetType("System.Single"));
            dt.Columns.Add("KGNum", System.Type.GetType("System.Int32"));
            dt.Columns.Add("JB", System.Type.GetType("System.Single"));
            dt.Columns.Add("JBNum", System.Type.GetType("System.Int32"));
            dt.Columns.Add("WorkTime", System.Type.GetType("System.Single"));
            dt.Columns.Add("RecessGID", System.Type.GetType("System.String"));
            dt.Columns.Add("QJ", System.Type.GetType("System.Single"));
            dt.Columns.Add("EvectGID", System.Type.GetType("System.String"));
            dt.Columns.Add("CHC", System.Type.GetType("System.Single"));
            dt.Columns.Add("TimeFieldID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("TimeisAuto", System.Type.GetType("System.Int32"));
            dt.Columns.Add("KQSystemID", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ResultType1", System.Type.GetType("System.String"));
            dt.Columns.Add("ResultType2", System.Type.GetType("System.String"));
            dt.Columns.Add("ResultType3", System.Type.GetType("System.String"));
            dt.Columns.Add("WorkTime1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("WorkTime2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("WorkTime3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("JB1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("JB2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("JB3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CD1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CD2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CD3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ZT1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ZT2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("ZT3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("KG1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("KG2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("KG3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CC1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CC2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("CC3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("QJ1", System.Type.GetType("System.Int32"));
            dt.Columns.Add("QJ2", System.Type.GetType("System.Int32"));
            dt.Columns.Add("QJ3", System.Type.GetType("System.Int32"));
            dt.Columns.Add("PoID", System.Type.GetType("System.Int32"));
            return dt;
        }

        /// <summary>
        /// 根据计算条件进行考勤规则查询
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="JobID"></param>
        /// <param name="DeptID"></param>
        /// <param name="KQObject"></param>
        /// <param name="STime"></param>
        /// <param name="ETime"></param>
        /// <returns></returns>
        private DataSet QueryObjectKQ(string ID, string JobID, string DeptID, string KQObject, string STime, string ETime)
        {
            // Calls the QueryObjectKQ stored procedure, which returns the rule data set that
            // mediator.KQHandleShow consumes.
            SqlParameter[] param = { new SqlParameter("@ID",SqlDbType.Int),
                                   new SqlParameter("@JobID",SqlDbType.Int),
                                   new SqlParameter("@DeptID",SqlDbType.Int),
                                   new SqlParameter("@KQObject", SqlDbType.Int),
                                       new SqlParameter("@STime", SqlDbType.DateTime),
                                       new SqlParameter("@ETime", SqlDbType.DateTime)};
            // Empty or null IDs become 0; any other text that is not an integer makes int.Parse
            // throw.
            param[0].Value = int.Parse(string.IsNullOrEmpty(ID) ? "0" : ID); ;
            param[1].Value = int.Parse(string.IsNullOrEmpty(JobID) ? "0" : JobID); ;
            param[2].Value = int.Parse(string.IsNullOrEmpty(DeptID) ? "0" : DeptID); ;
            param[3].Value = int.Parse(string.IsNullOrEmpty(KQObject) ? "0" : KQObject); ;
            // The times are passed as strings into DateTime parameters, so they must be in a form
            // SQL Server can convert.
            param[4].Value = STime;
            param[5].Value = ETime;
            return DBSys.RunProcedure("QueryObjectKQ", param, "ds1");
        }

        /// <summary>
        /// 查询员工时间范围内已存在的考勤记录
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="STime"></param>
        /// <param name="ETime"></param>
        /// <returns></returns>
        private DataTable QueryDistinctTKQInfo(string ID, string STime, string ETime)
        {
            // Calls DistinctTKQInfo to get the KQDate values already stored for the employee in
            // the range; the batch uses the first table it returns.
            SqlParameter[] param = { new SqlParameter("@ID",SqlDbType.Int),
                                       new SqlParameter("@STime", SqlDbType.DateTime),
                                       new SqlParameter("@ETime", SqlDbType.DateTime)};
            param[0].Value = int.Parse(string.IsNullOrEmpty(ID) ? "0" : ID); ;
            param[1].Value = STime;
            param[2].Value = ETime;
            return DBSys.RunProcedure("DistinctTKQInfo", param, "ds1").Tables[0];
        }

        /// <summary>
        /// Returns a Hashtable whose "data" entry holds the filtered, decorated KQ rows; with
        /// isEmpCount it pages by employee instead of by row.
        /// </summary>
        public Hashtable QueryKQInfo(string json, string key, APPage apPage = null, 
            bool isEmpCount = false)
        {
            Hashtable hs = new Hashtable();
            DataTable dt = new DataTable();
            DataTable queryEmployee = null;
            try
            {
                // With no JSON the range is today 00:00:00 to 23:59:59 and no employee conditions
                // apply.
                string FrmTime = "";
                string ToTime = "";
                Hashtable ht = null;
                bool IsExistConditions = false;

                if (!string.IsNullOrEmpty(json))
                {
                    ArrayList arr = APExternal.ToArrayList(json);

                    ht = (Hashtable)arr[0];

                    // Both bounds are reformatted with AcsTime.TimeLongFormat before being placed
                    // into the SQL text.
                    FrmTime = DateTime.Parse(ht["FrmTime"].ToString()).ToString(AcsTime.TimeLongFormat);
                    ToTime = DateTime.Parse(ht["ToTime"].ToString()).ToString(AcsTime.TimeLongFormat);

                    // IsArr false: with no filters an empty table comes back, and the employee
                    // filter below then does not run.
                    queryEmployee = GetKQInfoUserList(ht, ref IsExistConditions, false);
                }
                else
                {
                    FrmTime = DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                    ToTime = DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                }

                // The date range is the only condition in the base query; every later filter
                // except the keyword and sort works on the rows in memory.
                string sql = @"SELECT * FROM VQueryKQInfo vk WHERE vk.KQDate BETWEEN '" + FrmTime + "' AND '" + ToTime + "'";

                //关键字查询，查询职员编号员工姓名地址
                if (!string.IsNullOrEmpty(key))
                {
                    // The keyword is matched as a contains search on EmployeeCode, EmployeeName
                    // and Home after quotes are doubled.
                    string safeKey = key.Replace("'", "''");
                    sql += @" and (EmployeeCode like '%" + safeKey + "%' or EmployeeName like '%" + safeKey + "%' or Home like '%" + safeKey + "%')";
                }

                if (apPage != null && !string.IsNullOrEmpty(apPage.Sortfield))
                {
                    // Only EmployeeName is honoured as a sort field; any other Sortfield adds no
                    // ORDER BY, and the direction is desc only when Sortorder is "desc" in any
                    // case.
                    if (apPage.Sortfield == "EmployeeName")
                    {
                        //考勤的分页排序
                        sql += " order by EmployeeName " + (string.Equals(apPage.Sortorder, "desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc");
                    }
                }

                dt = DBSys.Query(sql, null).Tables[0];
                //根据计算器是否为系统预设的管理员账户，过滤限制计算账号能查看的考勤模块
                if (apPage != null)
                {
                    string a_UserID = apPage.Userid;

                    // Any user other than "1" sees only rows whose DeptID is in their department
                    // list.
                    if (a_UserID != "1")
                    {
                        Dictionary<string, int> DeptIDList = new Dictionary<string, int>();
                        ArrayList arrtDeptid = DALUser.GetDeptIdByUserid(a_UserID);
                        foreach (System.Collections.Hashtable htDept in arrtDeptid)
                        {
                            DeptIDList[APExternal.ToString(htDept["id"], "")] = 0;
                        }

                        IEnumerable<DataRow> sd = dt.AsEnumerable().Where(t => DeptIDList.ContainsKey(APExternal.ToString(t["DeptID"], "")));
                        // Checked first because CopyToDataTable throws on an empty sequence; with
                        // no match the rows are cleared.
                        if (sd.Count() > 0)
                        {
                            dt = sd.CopyToDataTable();
                        }
                        else
                        {
                            dt.Rows.Clear();
                        }
                    }
                }

                // Keeps only rows whose EmployeeID is among the employees the conditions selected;
                // filters that match nobody leave no rows.
                if (IsExistConditions || (queryEmployee != null && queryEmployee.Rows.Count > 0))
                {
                    IEnumerable<DataRow> t = dt.AsEnumerable().Where(r => (from rr in queryEmployee.AsEnumerable() select rr.Field<int>("EmployeeID")).Contains(r.Field<int>("EmployeeID")));
                    dt = t.LinqDataToDataTable(dt);
                }
                //过滤不属于查询条件的员工 异常
                if (ht != null && ht.ContainsKey("cancel"))
                {
                    // The presence of "cancel" turns on the minimum-count, sex and enabled
                    // filters; all these keys must then be convertible to Int32.
                    int cancel = Convert.ToInt32(ht["cancel"]);
                    int sex = Convert.ToInt32(ht["Sex"]);
                    int CD = Convert.ToInt32(ht["CD"]);
                    int CDNum = Convert.ToInt32(ht["CDNum"]);
                    int ZT = Convert.ToInt32(ht["ZT"]);
                    int ZTNum = Convert.ToInt32(ht["ZTNum"]);
                    int KG = Convert.ToInt32(ht["KG"]);
                    int KGNum = Convert.ToInt32(ht["KGNum"]);
                    int JB = Convert.ToInt32(ht["JB"]);
                    int JBNum = Convert.ToInt32(ht["JBNum"]);
                    IEnumerable<DataRow> dw = dt.AsEnumerable().Where(t => IsKQWhere(t, cancel, sex, CD, CDNum, ZT, ZTNum, KG, KGNum, JB, JBNum));
                    dt = dw.LinqDataToDataTable(dt);
                }

                // Display columns are added once the row set is fixed and filled per row below.
                dt.Columns.Add("week", Type.GetType("System.String"));
                dt.Columns.Add("strTimeisAuto", System.Type.GetType("System.String"));
                dt.Columns.Add("KQPoName", Type.GetType("System.String"));
                dt.Columns.Add("isKQRecess", Type.GetType("System.String"));
                dt.Columns.Add("isKQEvect", Type.GetType("System.String"));
                dt.Columns.Add("strEmpEnable", Type.GetType("System.String"));
                dt.Columns.Add("KQPoID", Type.GetType("System.String"));
                dt.Columns.Add("KQPoSource", Type.GetType("System.String"));


                // The ID list starts with "0", so the IN clause below is never empty even when no
                // rows remain.
                string idlist = GetIDlist(dt);

                // Selects rule bindings whose date span overlaps the query range in any way, for
                // the listed employee IDs.
                sql = @"SELECT * FROM (SELECT t.KQPoID,t.PoName, t.KQObject,t.ID,t.BeginDate,t.EndDate FROM VTKQRuleBindObject t WHERE ((t.BeginDate BETWEEN '" + FrmTime + "' AND '" + ToTime
                    + @"') OR (t.EndDate BETWEEN '" + FrmTime + "' AND '" + ToTime + "') OR ('" + FrmTime + "' BETWEEN t.BeginDate AND t.EndDate) OR ('" + ToTime + "' BETWEEN t.BeginDate AND t.EndDate)))a WHERE a.ID IN(" + idlist + ")";
                DataTable dtTKQPo = DBSys.Query(sql, null).Tables[0];

                int totalcount = dt.Rows.Count;
                if (isEmpCount && apPage != null)
                {
                    //统计不同员工的个数
                    int[] arrayID = dt.AsEnumerable().Select(t => t.Field<int>("EmployeeID")).Distinct().ToArray();

                    // In employee mode the total is the number of distinct employees, not rows.
                    totalcount = arrayID.Count();

                    // Distinct employee IDs are cut into pages of apPage.Size; for example 25 IDs
                    // with Size 10 give pages of 10, 10 and 5.
                    List<List<int>> listData = new List<List<int>>();

                    List<int> eidlist = new List<int>();
                    foreach (int eid in arrayID)
                    {
                        eidlist.Add(eid);
                        if (eidlist.Count == apPage.Size)
                        {
                            listData.Add(eidlist);
                            eidlist = new List<int>();
                        }
                    }
                    if (eidlist.Count > 0)
                    {
                        listData.Add(eidlist);
                        eidlist = new List<int>();
                    }

                    // apPage.Index is used as a zero-based page number; in the example, Index 2
                    // picks the page of 5 employees.
                    if (listData.Count > apPage.Index)
                    {
                        eidlist = listData[apPage.Index];
                    }
                    if (eidlist.Count > 0)
                    {
                        // All of the chosen employees' rows are kept, so one employee's days are
                        // never split across pages.
                        dt = dt.AsEnumerable().Where(t => eidlist.Contains(APExternal.ToInt(t["EmployeeID"], 0))).CopyToDataTable();
                    }
                }
                else
                {
                    if (apPage != null)
                    {
                        // Row mode: DBUtil.GetSelectRs builds the result and its "data" table is
                        // what gets decorated below.
                        hs = DBUtil.GetSelectRs(dt, apPage);

                        dt = hs["data"] as DataTable;
                    }
                    else
                    {
                        hs = DBUtil.GetSelectRs(dt, 0);

                        dt = hs["data"] as DataTable;
                    }
                }

                dt.AsEnumerable().ToList().ForEach(t =>
                {
                    // Runs only on the rows left after paging, so the per-row lookups cost nothing
                    // for rows not shown.
                    t["week"] = DBUtil.GetWeek(DateTime.Parse(t["KQDate"].ToString()));

                    // FieldName is prefixed with the label of the object type it came from, e.g.
                    // "personal" for KQObject 4 outside zh-CN.
                    t["FieldName"] = GetKQObjectName(t["KQObject"]) + " " + t["FieldName"];

                    t["strTimeisAuto"] = t["TimeisAuto"].ToString() == "1" ? Language.Current.Yes : Language.Current.No;

                    // Fills KQPoName, KQPoID and KQPoSource from the matching bound rule; with no
                    // match they stay null.
                    GetKQPoName(t, dtTKQPo, DateTime.Parse(t["KQDate"].ToString()), t["PoID"].ToString());
                    t["isKQRecess"] = t["KQRecessUserID"].ToString() == "1" ? Language.Current.Yes : Language.Current.No;
                    t["isKQEvect"] = t["KQEvectUserID"].ToString() == "1" ? Language.Current.Yes : Language.Current.No;
                    t["strEmpEnable"] = Convert.ToBoolean(t["EmpEnable"]) ? Language.Current.Normal : Language.Current.Cancellation;

                    // A "-" in a clock column is shown as empty.
                    t["clock1"] = t["clock1"].ToString() == "-" ? "" : t["clock1"];
                    t["clock2"] = t["clock2"].ToString() == "-" ? "" : t["clock2"];
                    t["clock3"] = t["clock3"].ToString() == "-" ? "" : t["clock3"];

                });

                if (apPage != null & isEmpCount)
                {
                    // In employee mode the page was cut above, so GetSelectRs is given the row
                    // count of that page.
                    hs = DBUtil.GetSelectRs(dt, dt.Rows.Count);

                    dt = hs["data"] as DataTable;
                }

                hs["data"] = dt;
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and the Hashtable built so far is returned,
                // which may not contain "data".
                BaseLog.SetLog(ex.Message);
            }
            return hs;
        }

        /// <summary>
        /// Returns a label for a KQObject code: 0, 2, 3 and 4 map to company, department, position
        /// and personal; null gives "".
        /// </summary>
        private string GetKQObjectName(object o)
        {
            string kqobject = "";
            if (o != null)
            {
                string kqtype = o.ToString();
                // Outside zh-CN English words are returned and any other code becomes "Unknown".
                if (GlobalAPConfig.Lan.DataModel.Lan != "zh-CN")
                {
                    switch (kqtype)
                    {
                        case "0":
                            kqtype = "company";
                            break;
                        case "2":
                            kqtype = "department";
                            break;
                        case "3":
                            kqtype = "position";
                            break;
                        case "4":
                            kqtype = "personal";
                            break;
                        default:
                            kqtype = "Unknown";
                            break;
                    }
                    return kqtype;
                }
                // In zh-CN the four codes map to Chinese labels and any other code is returned
                // unchanged.
                switch (kqtype)
                {
                    case "0":
                        kqtype = "公司";
                        break;
                    case "2":
                        kqtype = "部门";
                        break;
                    case "3":
                        kqtype = "职位";
                        break;
                    case "4":
                        kqtype = "个人";
                        break;
                    default:
                        break;
                }
                kqobject = kqtype;
            }
            return kqobject;
        }
        /// <summary>
        /// 记录所有EmployeeID 查询KQRule连接是否有有效的班次
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string GetIDlist(DataTable dt)
        {
            // Builds "0,id1,id2,…" from the distinct EmployeeIDs; the foreach casts each value to
            // int, so the column must hold integers.
            StringBuilder sbd = new StringBuilder();
            sbd.Append("0");
            IEnumerable<object> ex = dt.AsEnumerable().Select(t => t["EmployeeID"]).Distinct();
            foreach (int item in ex)
            {
                sbd.Append("," + item);
            }
            string tIDlist = sbd.ToString();
            return tIDlist;
        }

        /// <summary>
        /// Chooses the bound rule for one KQ row: the binding must cover the row's date and match
        /// its PoID.
        /// </summary>
        private void GetKQPoName(DataRow drr, DataTable data, DateTime time, string PoID)
        {
            //过滤符合时间段筛选出已绑定的班次
            OrderedEnumerableRowCollection<DataRow> ord = data.AsEnumerable().Where(t =>
                DateTime.Parse(t["BeginDate"].ToString()) <= time && DateTime.Parse(t["EndDate"].ToString()) >= time && t["KQPoID"].ToString() == PoID).
                OrderByDescending(t => int.Parse(t["KQObject"].ToString())).ThenByDescending(t => int.Parse(t["KQPoID"].ToString()));
            //已存在符合规则的班次信息
            if (ord.Count() > 0)
            {
                //获取优先级最高的一条班次数据
                DataRow tcsrr = ord.First();
                // Of several matches, the highest KQObject wins, then the highest KQPoID; for
                // example a personal binding (4) outranks a department one (2).
                drr["KQPoName"] = tcsrr["PoName"].ToString();
                drr["KQPoID"] = tcsrr["KQPoID"].ToString();

                drr["KQPoSource"] = GetKQObjectName(tcsrr["KQObject"]);
            }
        }

        /// <summary>
        /// Returns true only when the row reaches every minimum and passes the sex and enabled
        /// selectors.
        /// </summary>
        private bool IsKQWhere(DataRow dr, int cancel, int sex, int CD, int CDNum, int ZT, int ZTNum, int KG, int KGNum, int JB, int JBNum)
        {
            // Each count is a lower bound; for example CD 2 drops any row whose CD is 0 or 1.
            if ((Convert.ToInt32(dr["CD"]) < CD || Convert.ToInt32(dr["CDNum"]) < CDNum || Convert.ToInt32(dr["ZT"]) < ZT || Convert.ToInt32(dr["ZTNum"]) < ZTNum || Convert.ToInt32(dr["KG"]) < KG || Convert.ToInt32(dr["KGNum"]) < KGNum || Convert.ToInt32(dr["JB"]) < JB || Convert.ToInt32(dr["JBNum"]) < JBNum))
            {
                return false;
            }

            // Sex 1 means any; 2 keeps rows whose Sex is false; any other value keeps rows whose
            // Sex is true.
            if (sex != 1)
            {
                bool b = (sex == 2 ? false : true);
                if (Convert.ToBoolean(dr["Sex"]) != b)
                {
                    return false;
                }
            }
            // Cancel 1 means any; 2 keeps enabled employees (EmpEnable true); any other value
            // keeps only disabled ones.
            if (cancel != 1)
            {
                bool b = (cancel == 2 ? true : false);
                if (Convert.ToBoolean(dr["EmpEnable"]) != b)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 考勤统计，报表分页
        /// </summary>
        /// <param name="json"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public Hashtable QueryKQInfoCount(string json, string key, APPage apPage = null)
        {
            // With no JSON, a one-element array covering today is built so QueryKQInfo receives
            // explicit bounds.
            if (string.IsNullOrEmpty(json))
            {
                ArrayList arr2 = new ArrayList();
                Hashtable ht = new Hashtable();
                ht["FrmTime"] = DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                ht["ToTime"] = DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                arr2.Add(ht);
                json = APExternal.Encode(arr2);
            }
            // isEmpCount true makes QueryKQInfo page by employee, so each employee's full set of
            // days is present to sum.
            Hashtable hs = QueryKQInfo(json, key, apPage, true);

            DataTable dt = hs["data"] as DataTable;
            DataTable dtnew = new DataTable();
            int[] arrayID = dt.AsEnumerable().Select(t => t.Field<int>("EmployeeID")).Distinct().ToArray();
            DataRow rownew;
            // Clone copies only the schema, so the summary rows carry the same columns as the
            // detail rows.
            dtnew = dt.Clone();
            foreach (int eid in arrayID)
            {
                rownew = dtnew.NewRow();
                // The sums below cover all of this employee's rows on the page; for example CD of
                // 10, 0 and 5 over three days gives 15.
                EnumerableRowCollection<DataRow> erc = dt.AsEnumerable().Where(t => Convert.ToInt32(t["EmployeeID"]) == eid);
                decimal CD = erc.Sum(t => Convert.ToDecimal(t["CD"]));
                decimal ZT = erc.Sum(t => Convert.ToDecimal(t["ZT"]));
                decimal KG = erc.Sum(t => Convert.ToDecimal(t["KG"]));
                decimal JB = erc.Sum(t => Convert.ToDecimal(t["JB"]));
                decimal QJ = erc.Sum(t => Convert.ToDecimal(t["QJ"]));
                decimal CHC = erc.Sum(t => Convert.ToDecimal(t["CHC"]));
                decimal WorkTime = erc.Sum(t => Convert.ToDecimal(t["WorkTime"]));

                int CDNum = erc.Sum(t => Convert.ToInt32(t["CDNum"]));
                int ZTNum = erc.Sum(t => Convert.ToInt32(t["ZTNum"]));
                int KGNum = erc.Sum(t => Convert.ToInt32(t["KGNum"]));
                int JBNum = erc.Sum(t => Convert.ToInt32(t["JBNum"]));

                // Identity columns come from the employee's first row; other detail columns stay
                // empty.
                DataRow eidt = erc.First();
                rownew["EmployeeID"] = eidt["EmployeeID"];
                rownew["EmployeeCode"] = eidt["EmployeeCode"];
                rownew["EmployeeName"] = eidt["EmployeeName"];
                rownew["DeptName"] = eidt["DeptName"];
                rownew["JobName"] = eidt["JobName"];
                rownew["CD"] = CD;
                rownew["ZT"] = ZT;
                rownew["KG"] = KG;
                rownew["JB"] = JB;
                rownew["QJ"] = QJ;
                rownew["CHC"] = CHC;
                rownew["WorkTime"] = WorkTime;

                rownew["CDNum"] = CDNum;
                rownew["ZTNum"] = ZTNum;
                rownew["KGNum"] = KGNum;
                rownew["JBNum"] = JBNum;

                dtnew.Rows.Add(rownew);
            }

            hs["data"] = dtnew;



            return hs;
        }

        /// <summary>
        /// Sums the attendance columns over every row QueryKQInfo returns, as one grand total.
        /// </summary>
        public Hashtable GetKQInfoCount(string json, string key)
        {
            Hashtable hs = new Hashtable();
            // No APPage is passed, so QueryKQInfo takes its DBUtil.GetSelectRs(dt, 0) branch and
            // no department permission filter.
            Hashtable hs2 = QueryKQInfo(json, key);
            DataTable dt = hs2["data"] as DataTable;

            EnumerableRowCollection<DataRow> erc = dt.AsEnumerable();

            #region 统计考勤情况
            hs["CD"] = erc.Sum(t => Convert.ToDecimal(t["CD"]));
            hs["ZT"] = erc.Sum(t => Convert.ToDecimal(t["ZT"]));
            hs["KG"] = erc.Sum(t => Convert.ToDecimal(t["KG"]));
            hs["JB"] = erc.Sum(t => Convert.ToDecimal(t["JB"]));
            hs["QJ"] = erc.Sum(t => Convert.ToDecimal(t["QJ"]));
            hs["CHC"] = erc.Sum(t => Convert.ToDecimal(t["CHC"]));
            hs["WorkTime"] = erc.Sum(t => Convert.ToDecimal(t["WorkTime"]));

            hs["CDNum"] = erc.Sum(t => Convert.ToInt32(t["CDNum"]));
            hs["ZTNum"] = erc.Sum(t => Convert.ToInt32(t["ZTNum"]));
            hs["KGNum"] = erc.Sum(t => Convert.ToInt32(t["KGNum"]));
            hs["JBNum"] = erc.Sum(t => Convert.ToInt32(t["JBNum"]));
            #endregion

            return hs;
        }


        #region 考勤统计汇总报表
        /// <summary>
        /// 查询考勤统计汇总报表
        /// </summary>
        public ArrayList QueryKQInfoSummary(string json, string key, string tableType, string ShowValueType)
        {
            Hashtable ht = new Hashtable();
            string FrmTime = "";
            string ToTime = "";
            if (!string.IsNullOrEmpty(json))
            {
                ArrayList arr = APExternal.ToArrayList(json);

                ht = (Hashtable)arr[0];
                // The month of FrmTime sets both bounds; a given ToTime is replaced by the last
                // day of that month.
                FrmTime = DateTimeHelper.FirstDayOfMonth(DateTime.Parse(ht["FrmTime"].ToString())).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                ToTime = DateTimeHelper.LastDayOfMonth(DateTime.Parse(ht["FrmTime"].ToString())).ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                ht["FrmTime"] = FrmTime;
                ht["ToTime"] = ToTime;
                // The array is encoded again so QueryKQInfo reads the adjusted bounds.
                json = APExternal.Encode(arr);
            }
            else
            {
                FrmTime = DateTimeHelper.FirstDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 00:00:00";
                ToTime = DateTimeHelper.LastDayOfMonth(DateTime.Now).ToString(AcsTime.TimeShortFormat) + " 23:59:59";
                ArrayList arr2 = new ArrayList();
                ht["FrmTime"] = FrmTime;
                ht["ToTime"] = ToTime;
                arr2.Add(ht);
                json = APExternal.Encode(arr2);
            }

            Hashtable ht1 = QueryKQInfo(json, key);
            DataTable dt = ht1["data"] as DataTable;
            ArrayList ListData = new ArrayList();

            ArrayList date = new ArrayList();
            ArrayList row1 = new ArrayList();
            ArrayList row2 = new ArrayList();
            ArrayList row3 = new ArrayList();
            ArrayList rowCount1 = new ArrayList();
            ArrayList rowCount2 = new ArrayList();
            ArrayList rowCount3 = new ArrayList();

            DateTime Stime = DateTime.Parse(FrmTime);
            DateTime Etime = DateTime.Parse(ToTime);
            QueryKQInfoSummaryDate(Stime, Etime, ListData);//查询日期
            EnumerableRowCollection<DataRow> erc = dt.AsEnumerable();
            int[] arrayID = dt.AsEnumerable().Select(t => t.Field<int>("EmployeeID")).Distinct().ToArray();

            // At most the first 500 distinct employees are placed in the grid.
            if (arrayID.Length > 500)
            {
                int[] arrayID2 = arrayID.Take(500).ToArray();
                arrayID = arrayID2;
            }

            // From the 1st 00:00:00 to the 30th 23:59:59 Days is 29, so the loop below runs for 30
            // days.
            int days = (Etime - Stime).Days;
            int tableType_i = -1;

            int ShowValueType_i = APExternal.ToInt(ShowValueType, 0);
            if (!string.IsNullOrEmpty(tableType))
            {
                tableType_i = APExternal.ToInt(tableType, 0);
            }
            // The value view needs one column type, so for an empty tableType (-1), 9 or 8 the
            // symbol view (0) is used.
            if (!(tableType_i != -1 && tableType_i != 9) || tableType_i == 8)
            {
                ShowValueType_i = 0;
            }

            foreach (int eid in arrayID)
            {
                row1 = new ArrayList();
                row2 = new ArrayList();
                row3 = new ArrayList();
                rowCount1 = new ArrayList();
                rowCount2 = new ArrayList();
                rowCount3 = new ArrayList();
                EnumerableRowCollection<DataRow> erc2 = erc.Where(t => Convert.ToInt32(t["EmployeeID"]) == eid);
                DataRow drFirst = erc2.First();
                // Ten slots per segment hold counts for result codes 1–10, at index code − 1.
                int[] arrCount1 = new int[10];
                int[] arrCount2 = new int[10];
                int[] arrCount3 = new int[10];
                for (int i = 0; i <= days; i++)//查询日期范围内的考勤记录
                {
                    // Each day keeps the employee's rows dated from that day's 00:00:00 through
                    // its 23:59:59.
                    EnumerableRowCollection<DataRow> erc3 = erc2.Where(t => DateTime.Parse(t["KQDate"].ToString()) >= Stime.AddDays(i)
                    && DateTime.Parse(t["KQDate"].ToString()) <= DateTimeHelper.DateTimeTo235959(Stime.AddDays(i)));
                    //存在当天记录
                    if (erc3.Count() > 0)
                    {
                        // Only the first row of the day is shown when several exist.
                        DataRow dr = erc3.First();
                        if (ShowValueType_i == 0)
                        {
                            // ResultType1–3 are comma lists of result codes, one list per time
                            // segment.
                            string tv1 = APExternal.ToString(dr["ResultType1"], "");
                            string tv2 = APExternal.ToString(dr["ResultType2"], "");
                            string tv3 = APExternal.ToString(dr["ResultType3"], "");
                            //三个字段的值
                            string[] tvv1 = tv1.Split(new char[] { ',' });
                            string[] tvv2 = tv2.Split(new char[] { ',' });
                            string[] tvv3 = tv3.Split(new char[] { ',' });
                            foreach (string item in tvv1)
                            {
                                int it = APExternal.ToInt(item, 0);
                                // A code is counted when no type is chosen, when it equals the
                                // chosen type, or when type 9 is chosen; 0 and unparseable parts
                                // are skipped.
                                if (it != 0 && (tableType_i == -1 || tableType_i == it || tableType_i == 9))
                                {
                                    arrCount1[it - 1]++;
                                }
                            }
                            foreach (string item in tvv2)
                            {
                                int it = APExternal.ToInt(item, 0);
                                if (it != 0 && (tableType_i == -1 || tableType_i == it || tableType_i == 9))
                                {
                                    arrCount2[it - 1]++;
                                }
                            }
                            foreach (string item in tvv3)
                            {
                                int it = APExternal.ToInt(item, 0);
                                if (it != 0 && (tableType_i == -1 || tableType_i == it || tableType_i == 9))
                                {
                                    arrCount3[it - 1]++;
                                }
                            }
                            // A null tableType is passed to GetTableFilter as "-1", the
                            // show-everything case.
                            string tableType2 = APExternal.ToString(tableType, "-1");
                            row1.Add(GetTableFilter(tvv1, tableType2));
                            row2.Add(GetTableFilter(tvv2, tableType2));
                            row3.Add(GetTableFilter(tvv3, tableType2));
                        }
                        else
                        {
                            // In value mode each segment's cell is the figure from GetKQValue and
                            // is added into the chosen type's slot.
                            string Conent1 = GetKQValue(dr, tableType_i, 1);
                            string Conent2 = GetKQValue(dr, tableType_i, 2);
                            string Conent3 = GetKQValue(dr, tableType_i, 3);
                            arrCount1[tableType_i - 1] += APExternal.ToInt(Conent1, 0);
                            arrCount2[tableType_i - 1] += APExternal.ToInt(Conent2, 0);
                            arrCount3[tableType_i - 1] += APExternal.ToInt(Conent3, 0);
                            row1.Add(Conent1);
                            row2.Add(Conent2);
                            row3.Add(Conent3);
                        }
                    }
                    else
                    {
                        // Days with no KQ row stay as empty cells, so every row has one cell per
                        // day.
                        row1.Add("");
                        row2.Add("");
                        row3.Add("");
                    }
                }
                // An employee whose cells are all empty or "0" is left out of the grid.
                if (IsArrayList(row1,row2,row3))
                {
                    // Rows are padded to 31 cells so every month lines up with the header from
                    // QueryKQInfoSummaryDate.
                    int tempcount = 31 - row1.Count;
                    for (int i = 0; i < tempcount; i++)//日期前不足31天的天数补空
                    {
                        row1.Add("");
                        row2.Add("");
                        row3.Add("");
                    }
                    for (int i = 0; i < arrCount1.Length; i++)
                    {
                        rowCount1.Add(arrCount1[i]);
                        rowCount2.Add(arrCount2[i]);
                        rowCount3.Add(arrCount3[i]);
                    }
                    ht = new Hashtable();
                    ht["EmployeeCode"] = drFirst["EmployeeCode"].ToString();
                    ht["EmployeeName"] = drFirst["EmployeeName"].ToString();
                    // Count adds the slots for codes 1 and 2, which GetKQSymbol shows as √ and ∞,
                    // over all three segments.
                    ht["Count"] = (arrCount1[0] + arrCount1[1]) + (arrCount2[0] + arrCount2[1]) + (arrCount3[0] + arrCount3[1]);
                    ht["row1"] = row1;
                    ht["row2"] = row2;
                    ht["row3"] = row3;
                    ht["rowCount1"] = rowCount1;
                    ht["rowCount2"] = rowCount2;
                    ht["rowCount3"] = rowCount3;
                    ListData.Add(ht);
                }
            }
            return ListData;
        }

        /// <summary>
        /// True when any cell in the three rows is neither empty nor "0"; the foreach casts each
        /// item to string.
        /// </summary>
        private bool IsArrayList(ArrayList arrayList1, ArrayList arrayList2, ArrayList arrayList3) 
        {
            foreach (string item in arrayList1)
            {
                if (item != "" && item!="0") 
                {
                    return true;
                }
            }
            foreach (string item in arrayList2)
            {
                if (item != "" && item != "0")
                {
                    return true;
                }
            }
            foreach (string item in arrayList3)
            {
                if (item != "" && item != "0")
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// 获取从起始时间至截止时间范围内的，日期，星期
        /// </summary>
        /// <param name="Stime"></param>
        /// <param name="Etime"></param>
        /// <param name="data"></param>
        private void QueryKQInfoSummaryDate(DateTime Stime, DateTime Etime, ArrayList data)
        {
            // The first list holds day-of-month numbers, the second the weekday labels from
            // GetWeek2.
            ArrayList ListData1 = new ArrayList();
            ArrayList ListData2 = new ArrayList();
            // TotalDays is fractional, e.g. 29.99998 for a 30-day month, so i runs 0 to 29.
            double c = (Etime - Stime).TotalDays;
            for (int i = 0; i <= c; i++)
            {
                ListData1.Add(int.Parse(Stime.AddDays(i).ToString("dd")));
                ListData2.Add(GetWeek2(Stime.AddDays(i)));

            }

            // Both lists are padded with empty strings to 31 entries to match the padded employee
            // rows.
            int temp = 31 - ListData1.Count;
            for (int i = 0; i < temp; i++)
            {
                ListData1.Add("");
                ListData2.Add("");
            }
            data.Add(ListData1);
            data.Add(ListData2);
        }

        private string GetWeek2(DateTime time)
        {
            // DayOfWeek.ToString gives English names, which the switches below map.
            string re = time.DayOfWeek.ToString();
            // Outside zh-CN the three-letter English abbreviation is returned.
            if (GlobalAPConfig.Lan.DataModel.Lan != "zh-CN")
            {
                switch (re)
                {
                    case "Monday":
                        re = "Mon";
                        break;
                    case "Tuesday":
                        re = "Tue";
                        break;
                    case "Wednesday":
                        re = "Wed";
                        break;
                    case "Thursday":
                        re = "Thu";
                        break;
                    case "Friday":
                        re = "Fri";
                        break;
                    case "Saturday":
                        re = "Sat";
                        break;
                    case "Sunday":
                        re = "Sun";

                        break;
                    default:
                        break;
                }
                return re;
            }
            // In zh-CN the single Chinese weekday character is returned.
            switch (re)
            {
                case "Monday":
                    re = "一";
                    break;
                case "Tuesday":
                    re = "二";
                    break;
                case "Wednesday":
                    re = "三";
                    break;
                case "Thursday":
                    re = "四";
                    break;
                case "Friday":
                    re = "五";
                    break;
                case "Saturday":
                    re = "六";
                    break;
                case "Sunday":
                    re = "日";
                    break;
                default:
                    break;
            }
            return re;
        }

        /// <summary>
        /// Maps a result code to the symbol shown in the grid; code 8 and unknown codes give an
        /// empty string, and -1 gives "-1".
        /// </summary>
        private string GetKQSymbol(int type)
        {
            string strKQSymbol = "";
            switch (type)
            {
                case 1:
                    strKQSymbol = "√";//正常
                    break;
                case 2:
                    strKQSymbol = "∞";//加班
                    break;
                case 3:
                    strKQSymbol = "○";//迟到
                    break;
                case 4:
                    strKQSymbol = "●";//早退
                    break;
                case 5:
                    strKQSymbol = "×";//矿工
                    break;
                case 6:
                    strKQSymbol = "T";//出差
                    break;
                case 7:
                    strKQSymbol = "*";//请假
                    break;
                case 8:
                    strKQSymbol = "";//假日
                    break;
                case 9:
                    strKQSymbol = "⊙";//异常
                    break;
                case 10:
                    strKQSymbol = "□";//漏刷
                    break;
                case -1:
                    strKQSymbol = "-1";
                    break;
                default:
                    break;
            }
            return strKQSymbol;
        }

        /// <summary>
        /// Picks the one symbol shown for a segment's code list, depending on the chosen table
        /// type.
        /// </summary>
        private string GetTableFilter(string[] arrtype, string strType)
        {
            int len = arrtype.Length;
            string strKQSymbol = "";
            // Type 9: any code 3, 4, 5, 9 or 10 in a list of more than one code shows ⊙, e.g.
            // "1,3"; a single such code shows its own symbol.
            if (strType == "9")
            {
                foreach (var item in arrtype)
                {
                    if (item == "3" || item == "4" || item == "5" || item == "9" || item == "10")
                    {
                        if (len > 1)
                        {
                            strKQSymbol = GetKQSymbol(9);
                            break;
                        }
                        strKQSymbol = GetKQSymbol(int.Parse(item));
                    }
                }
            }
            else if (strType != "-1")
            {
                // A specific type shows its symbol only when the list contains that code, e.g.
                // type "4" with "1,4" shows ●.
                foreach (var item in arrtype)
                {
                    if (item == strType)
                    {
                        strKQSymbol = GetKQSymbol(int.Parse(item));
                        break;
                    }
                }
            }
            else
            {
                // "1,2" together show √; a single code shows its own symbol, and an empty list
                // gives code 0 and so an empty cell.
                if (len == 2 && arrtype[0] == "1" && arrtype[1] == "2")
                {
                    strKQSymbol = GetKQSymbol(1);
                }
                else if (len == 1)
                {
                    strKQSymbol = GetKQSymbol(APExternal.ToInt(arrtype[0], 0));
                }
                else
                {
                    // Otherwise codes other than 1 and 2 are counted; exactly one shows its
                    // symbol, e.g. "1,2,4" gives ●, and more than one show ⊙.
                    int c = 0;
                    int l_type = 0;
                    foreach (var item in arrtype)
                    {
                        if (item != "1" && item != "2")
                        {
                            c++;
                            l_type = APExternal.ToInt(item, 0);
                        }
                    }
                    if (c == 1)
                    {
                        strKQSymbol = GetKQSymbol(l_type);
                    }
                    else
                    {
                        strKQSymbol = GetKQSymbol(9);
                    }
                }

                string tk = GetKQSymbol(APExternal.ToInt(strType, 0));
                if (strType != "-1")
                {
                    if (strKQSymbol != tk)
                    {
                        return "";
                    }
                }
            }
            return strKQSymbol;
        }

        /// <summary>
        /// Returns the figure for one segment (index 1–3) by building the column name, e.g. type 2
        /// with index 3 reads "JB3".
        /// </summary>
        private string GetKQValue(DataRow dr, int type, int index)
        {
            string Content = "";
            switch (type)
            {
                case 1://考勤用时
                    Content = APExternal.ToString(dr["WorkTime" + index.ToString()], "");
                    break;
                case 2://加班时间
                    Content = APExternal.ToString(dr["JB" + index.ToString()], "");
                    break;
                case 3://迟到分钟
                    Content = APExternal.ToString(dr["CD" + index.ToString()], "");
                    break;
                case 4://早退分钟
                    Content = APExternal.ToString(dr["ZT" + index.ToString()], "");
                    break;
                case 5://旷工分钟
                    Content = APExternal.ToString(dr["KG" + index.ToString()], "");
                    break;
                case 6://请假时间
                    Content = APExternal.ToString(dr["QJ" + index.ToString()], "");
                    break;
                case 7://找差用时
                    Content = APExternal.ToString(dr["CC" + index.ToString()], "");
                    break;
                case 8://上班时间
                    // Types 8, 9 and -1 have no per-segment column and give an empty string.
                    Content = "";
                    break;
                case 9://漏刷次数
                    Content = "";
                    break;
                case -1://
                    Content = "";
                    break;
                default:
                    break;
            }
            return Content;
        }
        #endregion
    }
}
