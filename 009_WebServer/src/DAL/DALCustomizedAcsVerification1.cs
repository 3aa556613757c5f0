/*
 * Keeps per-employee access verification state in SQL tables: a blacklist (ACSBlacklist), pending
 * entry rows (AcsInOut1) and finished in/out records (AcsInOutRecord1). AddAcsInOut1 writes the
 * pending entries. AddAcsInOutRecord1 later writes the completed record and deletes that
 * employee's pending rows in the same batch, then raises the static AcsInOutRecordAction with a
 * summary hashtable. The query methods join these tables with TEmployee, TDoor and TDeptA to show
 * each employee's latest record or a paged, filtered history. All database work goes through
 * DBSys.
 */
using System;
using System.Collections;
using NorleVo;
using AcsSystem;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    public class DALCustomizedAcsVerification1
    {
        /// <summary>
        /// Static delegate shared by all callers. AddAcsInOutRecord1 invokes it synchronously, and
        /// only after its batch succeeds, with the keys EmpID, STime, ETime, JudgeResult and
        /// ResultTime.
        /// </summary>
        public static Action<Hashtable> AcsInOutRecordAction;       //实时进出记录信息委托事件

        /// <summary>
        /// 根据EmpID查询单个员工的门禁黑名单与进出情况
        /// </summary>
        /// <returns></returns>
        public static DataSet QueryEmpAcsVerification1(String EmpID)
        {
            // Two statements in one batch give two result sets: the employee's blacklist rows
            // first, then their pending AcsInOut1 rows. Both parameters carry the same EmpID.
            String sql = "SELECT * FROM ACSBlacklist WHERE EmpID=@EmpID1 "
                + "SELECT * FROM AcsInOut1 WHERE EmpID=@EmpID2";

            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@EmpID1", SqlDbType.NVarChar, 50);
            parameters[1] = new SqlParameter("@EmpID2", SqlDbType.NVarChar, 50);

            parameters[0].Value = EmpID;
            parameters[1].Value = EmpID;

            return DBSys.Query(sql, parameters);
        }

        /// <summary>
        /// 添加门禁黑名单
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public static bool AddACSBlacklist(string EmpID)
        {
            // Returns DBSys's boolean directly rather than mapping it to an int. Nothing here
            // checks whether the same EmpID is already blacklisted.
            string sql = "INSERT INTO ACSBlacklist(EmpID) VALUES(@EmpID)";
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[0].Value = EmpID;

            return DBSys.ExecuteParameter(sql, parameters);
        }
        /// <summary>
        /// 删除门禁黑名单
        /// </summary>
        /// <param name="EmpID"></param>
        /// <returns></returns>
        public static bool DeleteACSBlacklist(string EmpID)
        {
            String sql = "DELETE FROM ACSBlacklist WHERE EmpID=@EmpID";
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[0].Value = EmpID;

            return DBSys.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 添加进记录项
        /// </summary>
        /// <returns></returns>
        public static bool AddAcsInOut1(String EmpID, DateTime dateTime, int doorID, int reader)
        {
            String sql = "INSERT INTO AcsInOut1(EmpID,STime,DoorID,Reader) VALUES(@EmpID,@STime,@DoorID,@Reader)";

            SqlParameter[] parameters = new SqlParameter[4];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            // STime is bound as NVarChar, so the column receives the text formatted with
            // AcsTime.TimeLongFormat rather than a DateTime.
            parameters[1] = new SqlParameter("@STime", SqlDbType.NVarChar, 50);
            parameters[2] = new SqlParameter("@DoorID", SqlDbType.Int);
            parameters[3] = new SqlParameter("@Reader", SqlDbType.Int);

            parameters[0].Value = EmpID;
            parameters[1].Value = dateTime.ToString(AcsTime.TimeLongFormat);
            parameters[2].Value = doorID;
            parameters[3].Value = reader;

            return DBSys.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 添加出记录项
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool AddAcsInOutRecord1(Model.MAcsInOutRecord1 m)
        {
            // nowTime is taken once and used both in the statement text as ResultTime and in the
            // event payload, so listeners see exactly the stored value.
            string nowTime = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            // The insert and the delete run in one batch, so finishing a record also clears every
            // pending AcsInOut1 row for the employee. @EmpID1 repeats EmpID under a second name.
            String sql = "INSERT INTO AcsInOutRecord1(EmpID,STime,ETime,JudgeResult,ResultTime,SDoorID,EDoorID,SReader,EReader) "
                + "VALUES(@EmpID,@STime,@ETime,@JudgeResult,'" + nowTime + "',@SDoorID,@EDoorID,@SReader,@EReader) "
                + " DELETE FROM AcsInOut1 WHERE EmpID=@EmpID1";

            SqlParameter[] parameters = new SqlParameter[9];
            parameters[0] = new SqlParameter("@EmpID", SqlDbType.NVarChar, 50);
            parameters[1] = new SqlParameter("@STime", SqlDbType.NVarChar, 50);
            parameters[2] = new SqlParameter("@ETime", SqlDbType.NVarChar, 50);
            parameters[3] = new SqlParameter("@JudgeResult", SqlDbType.Int, 10);
             parameters[4] = new SqlParameter("@SDoorID", SqlDbType.Int, 10);
            parameters[5] = new SqlParameter("@EDoorID", SqlDbType.Int, 10);
            parameters[6] = new SqlParameter("@SReader", SqlDbType.Int, 10);
            parameters[7] = new SqlParameter("@EReader", SqlDbType.Int, 10);
            parameters[8] = new SqlParameter("@EmpID1", SqlDbType.NVarChar, 50);

            parameters[0].Value = m.EmpID;
            parameters[1].Value = m.STime;
            parameters[2].Value = m.ETime;
            parameters[3].Value = m.JudgeResult;
            parameters[4].Value = m.SDoorID;
            parameters[5].Value = m.EDoorID;
            parameters[6].Value = m.SReader;
            parameters[7].Value = m.EReader;
            parameters[8].Value = m.EmpID;

            Hashtable data = new Hashtable();
            data["EmpID"] = m.EmpID;
            data["STime"] = m.STime;
            data["ETime"] = m.ETime;
            data["JudgeResult"] = m.JudgeResult;
            data["ResultTime"] = nowTime;

            // The event fires only when DBSys reports success. The null check skips it when
            // nothing has subscribed.
            bool result = DBSys.ExecuteParameter(sql, parameters);

            if (result && AcsInOutRecordAction != null)
            {
                AcsInOutRecordAction(data);
            }

            return result;
        }

        public static DataTable QueryACSBlacklist(String key)
        {
            // c holds each employee's latest ResultTime, and joining back on empid and that time
            // picks the matching record, so two records sharing the latest time yield two rows.
            // Only blacklisted employees whose code or name contains the key and who have at least
            // one record appear. Door names are left-joined and come back null for unknown doors.
            String sql = @"select f as ResultTime,AcsInOutRecord1.STime, AcsInOutRecord1.ETime,
       AcsInOutRecord1.JudgeResult, AcsInOutRecord1.ResultTime,a.EmployeeID,
       a.EmployeeCode, a.EmployeeName, a.CardNo, a.Phone, a.EmpID,td1.DoorName AS SDoorName,td2.DoorName AS EDoorName 
  from
( select empid,max(ResultTime) as f from AcsInOutRecord1 group by empid) c
JOIN (SELECT EmployeeID, EmployeeCode, EmployeeName, CardNo, Phone,ab.EmpID FROM 
ACSBlacklist ab JOIN TEmployee t ON t.EmpID = ab.EmpID AND (t.EmployeeCode LIKE '%'+@Key+'%' OR t.EmployeeName LIKE '%'+@Key+'%')) a ON a.empid = c.empid JOIN AcsInOutRecord1 on AcsInOutRecord1.empid=c.empid and AcsInOutRecord1.ResultTime = c.f LEFT JOIN TDoor td1 ON td1.DoorID = AcsInOutRecord1.SDoorID LEFT JOIN TDoor td2 ON td2.DoorID = AcsInOutRecord1.EDoorID";

            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@Key", SqlDbType.NVarChar);
            // A null key becomes empty, and LIKE '%%' then matches every non-null code or name.
            parameters[0].Value = (object)key ?? "";

            return DBSys.QueryDataTable(sql, parameters);
        }

        /// <summary>
        /// 查询员工门禁验证裁剪之进出信息
        /// </summary>
        /// <returns></returns>
        public static DataTable QueryAcsInOutRecord()
        {
            // Starts from every enabled employee (EmpEnable=1) and left-joins each one's latest
            // record. Employees with no record still appear, with null times and a JudgeResult of
            // 0 from ISNULL.
            String sql = @" SELECT EmployeeID,EmployeeCode,EmployeeName,CardNo,Phone,t.EmpID,g.STime, g.ETime,
       ISNULL(g.JudgeResult,0) AS JudgeResult, g.ResultTime FROM 
 (SELECT EmployeeID,EmployeeCode,EmployeeName,CardNo,Phone,EmpID FROM TEmployee WHERE EmpEnable=1) t 
 LEFT JOIN ( SELECT c.empid,AcsInOutRecord1.STime, AcsInOutRecord1.ETime,
  AcsInOutRecord1.JudgeResult, AcsInOutRecord1.ResultTime from
(select empid, max(ResultTime) as f from AcsInOutRecord1 group by empid) c
 JOIN AcsInOutRecord1 on AcsInOutRecord1.empid = c.empid and AcsInOutRecord1.ResultTime = c.f) g ON g.EmpID = t.EmpID";
            return DBSys.QueryDataTable(sql);
        }

        public static DataSet QueryAcsInOutRecordList(Hashtable data)
        {
            // Inputs come from the hashtable through APExternal with defaults of page 1, 10 rows
            // per page and an empty key. When stime or etime is absent, the range is today from
            // 00:00:00 to 23:59:59.
            int pageIndex = APExternal.ToInt(data["pageIndex"], 1);
            int totalPager = APExternal.ToInt(data["totalPager"], 10);
            string key = APExternal.ToString(data["key"], "");
            DateTime dtime = DateTime.Parse(DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 00:00:00");
            DateTime etime = DateTime.Parse(DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 23:59:59");
            string stime = APExternal.ToDate(data["stime"], dtime).ToString(AcsTime.TimeLongFormat);
            string ettime = APExternal.ToDate(data["etime"], etime).ToString(AcsTime.TimeLongFormat);
            string doorIndex = APExternal.ToString(data["door"], "");
            string doorSql = "";
            string doorId = "";
            // door is split on '-': the first part is the door ID, a second part of "0" filters on
            // EDoorID, and any other value filters on SDoorID. For "5-0" the filter is EDoorID=5;
            // for "5-1" it is SDoorID=5.
            if (doorIndex != "")
            {
                string[] ss = doorIndex.Split('-');
                doorId = APExternal.ToString(ss[0], "");
                if (APExternal.ToString(ss[1], "") == "0")
                {
                    doorSql = " AND EDoorID=@DoorID";
                }
                else
                {
                    doorSql = " AND SDoorID=@DoorID";
                }
            }

            int num = totalPager;
            // b counts the rows to skip. For pageIndex 3 and totalPager 10, b is 20, so the page
            // holds the 21st to 30th rows in ResultTime DESC, ID DESC order.
            int b = (pageIndex - 1) * totalPager;

            // Matching records go into #t1, keeping only those whose employee name contains the
            // key. The batch returns two result sets: the total count first, then the page rows
            // joined with employee and department data. Both temp tables are dropped at the end of
            // the batch.
            String sql = @"SELECT * INTO #t1 FROM AcsInOutRecord1 WHERE ResultTime BETWEEN '" + stime + "' AND '" + ettime + @"'" + doorSql + @" 
 AND EmpID IN(SELECT empid FROM TEmployee WHERE EmployeeName LIKE '%'+@Key+'%')  order by ResultTime DESC SELECT COUNT(*) AS num FROM #t1 
SELECT TOP " + num.ToString() + " * INTO #t2 FROM #t1 WHERE ID NOT IN(SELECT TOP " + b.ToString() + @" ID FROM #t1 ORDER BY ResultTime DESC, ID DESC) ORDER BY ResultTime DESC, ID DESC
SELECT t.EmpID, #t2.STime, #t2.ETime,ISNULL(#t2.JudgeResult,0) AS JudgeResult, #t2.ID,t.EmployeeName, t.EmployeeCode, CONVERT(INT,t.Sex) AS Sex, t.Phone, t.Home,ta.DeptName
  FROM #t2 LEFT JOIN TEmployee t ON t.EmpID=#t2.empid LEFT JOIN TDeptA ta ON ta.DeptID = t.DeptID ORDER BY #t2.ResultTime DESC, #t2.ID DESC
DROP TABLE #t1
DROP TABLE #t2";

            SqlParameter[] parameters = new SqlParameter[2];
            parameters[0] = new SqlParameter("@Key", SqlDbType.NVarChar);
            parameters[1] = new SqlParameter("@DoorID", SqlDbType.NVarChar);

            parameters[0].Value = (object)key ?? "";
            // doorId is bound even when doorSql is empty; in that case the statement simply does
            // not reference the parameter.
            parameters[1].Value = (object)doorId ?? "";

            return DBSys.Query(sql, parameters);
        }

        public static DataTable QueryDoorNameList()
        {
            // Lists doors whose controller Type is 16, 36 or 37, joining TDoor to TControl by
            // ControlID.
            String sql = "SELECT t2.DoorID,t2.DoorName FROM TControl t JOIN TDoor t2 ON t2.ControlID = t.ControlID WHERE t.[Type] IN(16,36,37)";

            return DBSys.QueryDataTable(sql);
        }


    }
}
