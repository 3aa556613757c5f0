/*
 * Reads door-permission data for attendance: the access-group IDs tied to a door, the employees
 * granted a door directly or through those groups, and the enabled employees matching ID and group
 * lists. Comma-separated ID strings from callers pass through ToIdList before they are placed into
 * SQL, so only integer tokens reach the query text. Each query goes to DBSys.QueryDataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace WebServer.DAL
{
    /// <summary>
    /// 考勤模块：门禁接口
    /// </summary>
    public class DADoorEmp
    {
        /// <summary>
        /// 返回门权限门ID列数据
        /// </summary>
        /// <param name="DoorID">门ID</param>
        public DataTable QueryDoorAccessItems(int DoorID)
        {
            string sql = @"SELECT AccessID FROM TAccessItems ti WHERE ti.DoorID=" + DoorID.ToString();
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 返回门权限人员
        /// </summary>
        /// <param name="DoorID">门ID</param>
        /// <param name="acsidArr">门组ID</param>
        public DataTable QueryDoorTEmpAccess(int DoorID, string acsidArr)
        {
            string sql = @"SELECT distinct ta.EmployeeID FROM TEmpAccess ta WHERE ta.DoorID=" + DoorID.ToString();
            // The list is filtered first. If nothing valid remains, the OR clause is left off and
            // only direct DoorID grants are returned. DISTINCT collapses an employee matched by
            // both the door and a group into one row.
            acsidArr = ToIdList(acsidArr);
            if (acsidArr != "")
            {
                sql += @" OR ta.AccessNID IN("+ acsidArr + ")";
            }
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 返回门权限人员
        /// </summary>
        /// <param name="strEmployeeIDArr">员工ID串</param>
        /// <param name="acsidArr">权限组列串</param>
        public DataTable QueryDoorEmp(string strEmployeeIDArr, string acsidArr)
        {
            strEmployeeIDArr = ToIdList(strEmployeeIDArr);
            acsidArr = ToIdList(acsidArr);
            // If either list is empty after filtering, a fixed ID keeps its IN(...) non-empty so
            // the SQL still parses. With both lists empty, only employees whose ID or ACCESSID
            // equals -1 or -2 match.
            if (string.IsNullOrEmpty(strEmployeeIDArr))
            {
                strEmployeeIDArr = "-1";
            }
            if (string.IsNullOrEmpty(acsidArr))
            {
                acsidArr = "-2";
            }
            // Only enabled employees (EmpEnable=1) are returned. The LEFT JOIN keeps employees
            // without a matching department, with DeptName null.
            string sql = @"SELECT t.EmployeeID, t.EmployeeCode, t.EmployeeName, t.CardNo, t.PersonCode,t.Phone,ta.DeptName FROM
(SELECT * FROM TEmployee t WHERE t.EmpEnable=1 AND (t.EmployeeID IN("+ strEmployeeIDArr + ") OR t.ACCESSID IN("+ acsidArr + ")))t  LEFT JOIN TDeptA ta ON ta.DeptID = t.DeptID";
            return DBSys.QueryDataTable(sql);
        }

        /// <summary>
        /// 只保留ID串中的整数
        /// </summary>
        private static string ToIdList(string idArr)
        {
            // Null or empty input yields an empty string.
            if (string.IsNullOrEmpty(idArr))
            {
                return "";
            }
            List<string> ids = new List<string>();
            foreach (string s in idArr.Split(','))
            {
                int id;
                // Tokens that don't parse are dropped and the rest are reprinted, so " 3, x,12"
                // becomes "3,12". An input with no valid token also yields "".
                if (int.TryParse(s.Trim(), out id))
                {
                    ids.Add(id.ToString());
                }
            }
            return string.Join(",", ids);
        }
    }
}
