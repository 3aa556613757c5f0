/*
 * Builds one row per employee counting ESD test events by kind. It fetches every test row through
 * the base class in a single oversized page. It keeps rows with a non-zero ESDMode or EventType
 * "10", groups them by employee, and converts the grouped counts into a DataTable with
 * ConvertToDataTable.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;

namespace WebServer
{
    public class AntistaticListCardTestCount : AntistaticListBase
    {
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            try
            {
                // A page size of 1000000 asks for one page large enough to cover the whole time
                // range.
                param["pageIndex"] = 0;
                param["pageSize"] = 1000000;
                Hashtable hashtable = GetAntistaticListAll(param);
                DataTable dataTable = hashtable["data"] as DataTable;
                // EventType "10" rows are kept even when ESDMode is "0", so that untested events
                // are counted.
                EnumerableRowCollection<DataRow> source = from t in dataTable.AsEnumerable()
                                                          where t["ESDMode"].ToString() != "0" || t["EventType"].ToString() == "10"
                                                          select t;
                dataTable = APSystem.LinqDataToDataTable(source, dataTable);
                if (dataTable.Rows.Count > 0)
                {
                    // EmployeeID is part of the key but not the output, so two employees with
                    // identical names and cards still get separate rows. For example, one
                    // employee's rows of EventType 11 PASS, 77 and 10 give All 3, Pass 1, NoTest 1
                    // and EventTest 2.
                    var query = from a in dataTable.AsEnumerable()
                                group a by new
                                {
                                    EmployeeID = a["EmployeeID"],
                                    DeptName = a["DeptName"],
                                    JobName = a["JobName"],
                                    EmployeeCode = a["EmployeeCode"],
                                    EmployeeName = a["EmployeeName"],
                                    Sex = a["Sex"],
                                    CardNo = a["CardNo"]
                                } into t
                                select new
                                {
                                    DeptName = t.Key.DeptName,
                                    JobName = t.Key.JobName,
                                    EmployeeCode = t.Key.EmployeeCode,
                                    EmployeeName = t.Key.EmployeeName,
                                    Sex = t.Key.Sex,
                                    CardNo = t.Key.CardNo,
                                    AllTestNumber = t.Count(),
                                    PassTestNumber = t.Count((DataRow g) => g["TestResult"].ToString() == "PASS" && g["EventType"].ToString() == "11"),
                                    //未测人数，没有测试的为EventType=10
                                    NoTestNumber = t.Count((DataRow g) => g["EventType"].ToString() == "10"),
                                    //测试人数:EventType(11,77)
                                    EventTestNumber = t.Count((DataRow g) => g["EventType"].ToString() == "11" || g["EventType"].ToString() == "77")
                                };
                    // When no rows survive the filter, the filtered raw table is returned instead
                    // of the grouped one.
                    dataTable = ConvertToDataTable(query.ToArray());
                }
                hashtable["data"] = dataTable;
                return hashtable;
            }
            catch (Exception)
            {
                // Any failure yields an empty Hashtable with no "data" key.
                return new Hashtable();
            }
        }
    }
}
