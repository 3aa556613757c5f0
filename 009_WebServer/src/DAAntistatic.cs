/*
 * Supplies the data for the ESD (electrostatic) reports. Queries start from a fixed WHERE clause,
 * and each ID-list filter is added through AddIn, which keeps only numeric values. The time range
 * is passed as named parameters, and a null query result is always replaced by an empty DataTable.
 * PAntistatic simply hands report requests to the two report-list classes.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// 静电（ESD）报表的数据读取：测试事件（VEventEmpOn）与应测人员（VEmployee）。
    /// 参数 STime/ETime 时间范围；inAccess/inDoor/inControl/inDept/inJob/inMode/inESDEvent 为逗号分隔的ID，"-1" 表示全部
    /// </summary>
    public class DAAntistatic
    {
        /// <summary>
        /// 测试事件 {data: DataTable, total}
        /// </summary>
        public Hashtable GetAntistaticTable(Hashtable param)
        {
            Hashtable ht = new Hashtable();
            // Only events with an EmployeeID above 0 are included. The left join keeps events
            // whose ESDMode has no row, and TestRange is empty for those.
            StringBuilder sql = new StringBuilder(@"select ev.*, ev.[Name] as ControlName, ISNULL(m.ESDName,'') as TestRange
                from VEventEmpOn ev left join ESDMode m on m.Number=ev.ESDMode where ev.EmployeeID>0");
            ht["STime"] = APExternal.ToDate(param["STime"], DateTime.Today);
            // When no times are given, the range covers today, from 00:00:00 to 23:59:59.
            ht["ETime"] = APExternal.ToDate(param["ETime"], DateTime.Today.AddDays(1).AddSeconds(-1));
            sql.Append(" and ev.EventTime>=@STime and ev.EventTime<=@ETime");
            AddIn(sql, "ev.ACCESSID", param["inAccess"]);
            AddIn(sql, "ev.DoorID", param["inDoor"]);
            AddIn(sql, "ev.ControlID", param["inControl"]);
            AddIn(sql, "ev.DeptID", param["inDept"]);
            AddIn(sql, "ev.JobID", param["inJob"]);
            AddIn(sql, "ev.ESDMode", param["inMode"]);
            AddIn(sql, "ev.EventType", param["inESDEvent"]);
            sql.Append(" order by ev.EventTime desc");
            DataTable dt = DBSys.QueryDataTable(sql.ToString(), ht) ?? new DataTable();
            Hashtable ret = new Hashtable();
            ret["data"] = dt;
            // total is the row count of the whole result, because no paging is applied.
            ret["total"] = dt.Rows.Count;
            return ret;
        }

        /// <summary>
        /// 应测人员（未删除，按权限/部门/职务/ESD模式过滤）
        /// </summary>
        public DataTable GetAntistaticEmployeeTable(Hashtable param)
        {
            StringBuilder sql = new StringBuilder("select * from VEmployee where Deleted=0");
            AddIn(sql, "ACCESSID", param["inAccess"]);
            AddIn(sql, "DeptID", param["inDept"]);
            AddIn(sql, "JobID", param["inJob"]);
            AddIn(sql, "ESDMode", param["inMode"]);
            return DBSys.QueryDataTable(sql.ToString(), new Hashtable()) ?? new DataTable();
        }

        /// <summary>
        /// 需要测试静电的人员（ESDMode 不为 0）
        /// </summary>
        public DataTable GetEmployee()
        {
            return DBSys.QueryDataTable("select * from VEmployee where Deleted=0 and ESDMode<>0", new Hashtable()) ?? new DataTable();
        }

        /// <summary>
        /// field in (ids)；只接受数字，"-1"/空为不过滤
        /// </summary>
        private static void AddIn(StringBuilder sql, string field, object ids)
        {
            // Parts that are not numbers are dropped, so "3, x,5" filters on (3,5). If every part
            // is dropped, no filter is added. Only an exact "-1" skips the filter, so "-1,3"
            // becomes in (-1,3).
            string s = APExternal.ToString(ids, "-1");
            if (s == "" || s == "-1") return;
            StringBuilder list = new StringBuilder();
            foreach (string p in s.Split(','))
            {
                if (!int.TryParse(p.Trim(), out int v)) continue;
                if (list.Length > 0) list.Append(',');
                list.Append(v);
            }
            if (list.Length > 0) sql.Append(" and " + field + " in (" + list + ")");
        }
    }

    /// <summary>
    /// ESD 模式（ESDMode 表：Number, TestValue, ESDName）
    /// </summary>
    public static class DALESDMode
    {
        /// <summary>
        /// 模式的测试项（TestValue），无此模式为空串
        /// </summary>
        public static string GetESDModeTestValue(int number)
        {
            Hashtable ht = new Hashtable();
            ht["Number"] = number;
            // The mode number is passed as a parameter, and only the first matching row is read.
            return APExternal.ToString(DBUtil.GetFirstRec(DBSys.Select("select TestValue from ESDMode where Number=@Number", ht))["TestValue"], "");
        }
    }

    /// <summary>
    /// 静电报表：明细（AntistaticListAll）与应测未测（AntistaticListNoTestNumber）
    /// </summary>
    public class PAntistatic
    {
        /// <summary>
        /// These methods only create the report class and return its result.
        /// </summary>
        public Hashtable GetESDDetailed(Hashtable param)
        {
            return new AntistaticListAll().GetAntistaticList(param);
        }

        public Hashtable GetESDNoTestNumber(Hashtable param)
        {
            return new AntistaticListNoTestNumber().GetAntistaticList(param);
        }
    }
}
