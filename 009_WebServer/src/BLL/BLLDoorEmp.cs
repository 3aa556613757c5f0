/*
 * Returns the employees who can pass a given door, optionally filtered by a search key. First the
 * door's access item IDs are joined into a comma list, falling back to "1" when there are none.
 * That list and the door are used to fetch employee IDs. Both lists then drive the final
 * QueryDoorEmp query.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using WebServer.DAL;

namespace WebServer.BLL
{
    public class BLLDoorEmp
    {
         DADoorEmp dADoorEmp = new DADoorEmp();
        public DataTable QueryDoorEmpList(int DoorID, string key)
        {
            DataTable dataTable = dADoorEmp.QueryDoorAccessItems(DoorID);
            StringBuilder accessids = new StringBuilder();
            // Fallback used when the door has no access items; after the trailing comma is cut it
            // becomes "1".
            string accessidsStr = "1,";
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    accessids.Append(dr[0].ToString() + ",");
                }
                accessidsStr = accessids.ToString();
            }
            // Cuts the trailing comma, e.g. rows 3 and 7 give "3,7," and then "3,7".
            accessidsStr = accessidsStr.Substring(0, accessidsStr.Length - 1);
            StringBuilder Employeeids = new StringBuilder();
            // Stays empty when no employee rows come back, and is passed that way to QueryDoorEmp.
            string EmployeeidsStr = "";
            DataTable dt2 = dADoorEmp.QueryDoorTEmpAccess(DoorID, accessidsStr);
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                foreach (DataRow dr in dt2.Rows)
                {
                    Employeeids.Append(dr[0].ToString() + ",");
                }
                EmployeeidsStr = Employeeids.ToString();
                EmployeeidsStr = EmployeeidsStr.Substring(0, EmployeeidsStr.Length - 1);
            }

            DataTable dt = dADoorEmp.QueryDoorEmp(EmployeeidsStr, accessidsStr);
            if (!string.IsNullOrEmpty(key))
            {

                key = key.Trim();
                // string.Contains is ordinal and case-sensitive, so "ab" does not match "AB" in
                // any of the four columns.
                var temp = dt.AsEnumerable().Where(t => t["EmployeeName"].ToString().Contains(key) || t["EmployeeCode"].ToString().Contains(key) || t["DeptName"].ToString().Contains(key) || t["CardNo"].ToString().Contains(key));
                // CopyToDataTable throws on an empty sequence, which is why the count is checked
                // first.
                if (temp.Count() > 0)
                {
                    return temp.CopyToDataTable();
                }
                else
                {
                    // Clear removes the rows but keeps the columns, so callers still get the
                    // table's schema with no data.
                    dt.Clear();
                    return dt;
                }
            }
            return dt;

        }
    }
    
}
