/*
 * Lists employees with no test rows in the range. It gathers the distinct EmployeeIDs that appear
 * in the base test list. It then returns rows from GetAntistaticEmployeeTable whose IDs are absent
 * and whose ESDMode is not "0", with "total" set to that count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WebServer
{
    public class AntistaticListNoTestNumber : AntistaticListBase
    {
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            try {
                param["pageIndex"] = 0;
                param["pageSize"] = 1000000;
                Hashtable hashData = GetAntistaticListAll(param);
                DataTable data = hashData["data"] as DataTable;
                DataTable data2 = GetCountTable();
                if (!(data.Rows.Count < 0))
                {
                    DataTable employee = dAAntistatic.GetAntistaticEmployeeTable(param);
                    // Field<Int32> throws on a DBNull EmployeeID, which sends the call to the
                    // catch block and an empty Hashtable.
                    int[] Eid = data.AsEnumerable().Select(t => t.Field<Int32>("EmployeeID")).Distinct().ToArray();
                    var EidTable = from x in employee.AsEnumerable()
                                   where !Eid.Select(y => y).Contains((int)x["EmployeeID"]) && x["ESDMode"].ToString() != "0"
                                   select x;
                    List<DataRow> rows = EidTable.ToList();
                    // An empty result keeps the employee table's schema through Clone.
                    data = rows.Count > 0 ? rows.CopyToDataTable() : employee.Clone();
                }
                hashData["data"] = data;
                hashData["total"] = data.Rows.Count;
                return hashData;
            }
            catch
            {
                return new Hashtable();
            }
        }
    }
}
