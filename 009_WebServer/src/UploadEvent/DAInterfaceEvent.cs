/*
 * Reads access events from TEvent and attaches controller, employee, department, job, door and
 * event-type names. Both queries build the EventType column the same way. Unless isAllType is "1",
 * only types 10 and 11 are returned, and a comma list of code=value pairs in Case becomes a CASE
 * expression that relabels them. One query covers a time window; the other returns only the newest
 * event at doors whose name contains the given text.
 */
using System;
using System.Data;

namespace UploadEvent
{
    /// <summary>
    /// 进出事件
    /// </summary>
    public class DAInterfaceEvent
    {
        /// <summary>
        /// 查询全部事件
        /// </summary>
        /// <param name="Case"></param>
        /// <param name="sTime"></param>
        /// <param name="eTime"></param>
        /// <returns></returns>
        public DataTable QueryEvent(string Case, string sTime, string eTime, string isAllType)
        {
            // A null Case makes Split throw. An empty Case gives no mapping, so EventType comes
            // back unchanged.
            string[] s = new string[0];
            if (Case != "")
            {
                s = Case.Split(',');
            }
            string EventType = "a.EventType";
            string where = "";
            if (isAllType != "1")
            {
                if (s.Length > 0)
                {
                    string Case1 = "";
                    foreach (string item in s)
                    {
                        // Each pair must contain '='. "10=1" gives " when 10 then 1 ", while a
                        // pair without '=' makes item1[1] throw IndexOutOfRangeException. With
                        // Case "10=1,11=2" the column becomes case a.EventType when 10 then 1 when
                        // 11 then 2 END AS EventType; any code not listed yields NULL, since there
                        // is no ELSE.
                        string[] item1 = item.Split('=');
                        Case1 = Case1 + " when " + item1[0] + " then " + item1[1] + " ";
                    }
                    if (Case1 != "")
                    {
                        EventType = "case a.EventType" + Case1 + " END AS EventType";
                    }
                }
                where = "(t.EventType=10 OR t.EventType=11) and";

            }
            // The inner select filters with an inclusive BETWEEN on the quoted times. The LEFT
            // JOINs keep events whose controller, employee or door has no match, and ISNULL turns
            // most missing text into ''. Only this query returns the ESD columns.
            string sql = @"SELECT a.EventID, CONVERT(varchar(50), a.EventTime, 20) AS EventTime,ISNULL(a.EmployeeID,'') as EmployeeID,ISNULL(a.EmpID,'') as EmpID,PhotoName,ISNULL(a.CardNo,'') as CardNo," + EventType + @",Event as EventName,ISNULL(t2.EmployeeName,'') as EmployeeName,ISNULL(CONVERT(varchar(50), t2.Sex, 20),'') AS Sex,ISNULL(t2.PersonCode,'') as PersonCode,ISNULL(t.[Name],'') AS ControlName,ISNULL(t2.QRCode,'') AS QRCode,ISNULL(ta.DeptName,'') AS DeptName,ISNULL(t3.JobName,'') AS JobName,ISNULL(t2.EmployeeCode,'') AS EmployeeCode,ISNULL(t4.DoorName,'') AS DoorName,Note,a.ESDResistance,a.ESDResult,a.ESDMode FROM (select * FROM TEvent t WHERE " + where + " t.EventTime BETWEEN '" + SqlSafe(sTime) + "' AND '" + SqlSafe(eTime) + @"')a LEFT JOIN TControl t ON t.ControlID=a.ControlID LEFT JOIN TEmployee t2 ON t2.EmployeeID=a.EmployeeID LEFT JOIN TDeptA ta ON ta.DeptID=t2.DeptID LEFT JOIN TJob t3 ON t3.JobID=t2.JobID LEFT JOIN TDoor t4 ON t4.DoorID=a.DoorID left join TEventType on TEventType.EventID=a.EventType";
            DataTable dataTable = SQLHelper.QueryDataTable(sql);
            return dataTable;
        }

        /// <summary>
        /// 查询门最新的事件
        /// </summary>
        /// <param name="Case"></param>
        /// <param name="DoorName"></param>
        /// <param name="isAllType"></param>
        /// <returns></returns>
        public DataTable QueryDoorEventLast(string Case, string DoorName, string isAllType)
        {
            // A DoorName containing =, ', ;, --, /, * or % returns an empty table before any query
            // runs, and a null DoorName throws here. Other characters, such as _ and [, keep their
            // LIKE meaning.
            if (DoorName.Contains("="))
            {
                return new DataTable();
            }
            if (DoorName.Contains("'"))
            {
                return new DataTable();
            }
            if (DoorName.Contains(";"))
            {
                return new DataTable();
            }
            if (DoorName.Contains("--"))
            {
                return new DataTable();
            }
            if (DoorName.Contains("/"))
            {
                return new DataTable();
            }
            if (DoorName.Contains("*"))
            {
                return new DataTable();
            }
            if (DoorName.Contains("%"))
            {
                return new DataTable();
            }
            string[] s = new string[0];
            if (Case != "")
            {
                s = Case.Split(',');
            }
            string EventType = "a.EventType";
            string where = "";
            if (isAllType != "1")
            {
                if (s.Length > 0)
                {
                    string Case1 = "";
                    foreach (string item in s)
                    {
                        string[] item1 = item.Split('=');
                        Case1 = Case1 + " when " + item1[0] + " then " + item1[1] + " ";
                    }
                    if (Case1 != "")
                    {
                        EventType = "case a.EventType" + Case1 + " END AS EventType";
                    }
                }
                where = " AND (t.EventType=10 OR t.EventType=11)";

            }
            // Picks the single newest event, by EventTime, at any door whose name contains
            // DoorName; an empty DoorName matches every door. When two events share the same
            // EventTime, the server decides which one is returned.
            string sql = @"SELECT a.EventID, CONVERT(varchar(50), a.EventTime, 20) AS EventTime,ISNULL(a.EmployeeID,'') as EmployeeID,ISNULL(a.EmpID,'') as EmpID,PhotoName,ISNULL(a.CardNo,'') as CardNo," + EventType + @",Event as EventName,ISNULL(t2.EmployeeName,'') as EmployeeName,ISNULL(CONVERT(varchar(50), t2.Sex, 20),'') AS Sex,ISNULL(t2.PersonCode,'') as PersonCode,ISNULL(t.[Name],'') AS ControlName,ISNULL(t2.QRCode,'') AS QRCode,ISNULL(ta.DeptName,'') AS DeptName,ISNULL(t3.JobName,'') AS JobName,ISNULL(t2.EmployeeCode,'') AS EmployeeCode,ISNULL(t4.DoorName,'') AS DoorName,Note FROM (select TOP 1 * FROM TEvent t WHERE t.DoorID IN(SELECT DoorID FROM TDoor WHERE DoorName LIKE '%" + DoorName + @"%')" + where + @"  ORDER BY t.EventTime desc)a LEFT JOIN TControl t ON t.ControlID=a.ControlID LEFT JOIN TEmployee t2 ON t2.EmployeeID=a.EmployeeID LEFT JOIN TDeptA ta ON ta.DeptID=t2.DeptID LEFT JOIN TJob t3 ON t3.JobID=t2.JobID LEFT JOIN TDoor t4 ON t4.DoorID=a.DoorID left join TEventType on TEventType.EventID=a.EventType";
            DataTable dataTable = SQLHelper.QueryDataTable(sql);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                // The returned row's DoorName is overwritten with the search text, so searching
                // "Gate" against a door stored as "North Gate" returns "Gate".
                dataTable.Rows[0]["DoorName"] = DoorName;
            }
            return dataTable;
        }

        /// <summary>
        /// Doubles quotes the same way as the other interface classes; here it is used only for
        /// QueryEvent's time bounds.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
