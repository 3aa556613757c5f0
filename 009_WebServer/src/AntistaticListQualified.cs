/*
 * Produces a single summary row of pass rates counted per test row rather than per employee. The
 * rows come from the base list with ESDMode "0" removed. The Hashtable's "data" entry ends up as
 * the summary table, and "TestResult" holds the percentage, or -1 when there is no data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WebServer
{
    public class AntistaticListQualified : AntistaticListBase
    {
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            try
            {
                param["pageIndex"] = 0;
                param["pageSize"] = 1000000;
                Hashtable hashtable = GetAntistaticListAll(param);
                DataTable dataTable = hashtable["data"] as DataTable;
                int num = -1;
                if (dataTable.Rows.Count > 0)
                {
                    hashtable["total"] = 1;
                }
                List<DataRow> list = (from t in dataTable.AsEnumerable()
                                      where t["ESDMode"].ToString() != "0"
                                      select t).ToList<DataRow>();
                // When nothing survives the filter, the rows are cleared in place so the schema
                // stays intact, because CopyToDataTable would throw.
                if (list.AsEnumerable().Count<DataRow>() > 0)
                {
                    dataTable = list.CopyToDataTable();
                }
                else
                {
                    dataTable.Rows.Clear();
                }
                hashtable["data"] = dataTable;
                DataTable dataTable2 = GetCountTable();
                dataTable2.Columns.Add("TestNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("PASSNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("NGNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("TestResult", Type.GetType("System.String"));
                if (dataTable.Rows.Count > 0)
                {
                    DataRow datadr = dataTable.Rows[0];
                    DataRow dr = dataTable2.NewRow();
                    SetCountWhere(dr, datadr, param);
                    // Only rows with a positive EventID count as tests. The cast throws if EventID
                    // is not a boxed int, ending in the catch block.
                    dr["TestNumber"] = dataTable.AsEnumerable().Count((DataRow t) => (int)t["EventID"] > 0);
                    dr["PASSNumber"] = dataTable.AsEnumerable().Count((DataRow t) => t["TestResult"].ToString() == "PASS");
                    dr["NGNumber"] = dataTable.AsEnumerable().Count((DataRow t) => t["TestResult"].ToString() == "NG");
                    // Integer percentage guarded against a zero divisor. For example, 7 PASS rows
                    // of 10 counted tests give 70%.
                    int num2 = GetInt(dr["TestNumber"]) > 0 ? GetInt(dr["PASSNumber"]) * 100 / GetInt(dr["TestNumber"]) : 0;
                    dr["TestResult"] = num2.ToString() + "%";
                    num = num2;
                    dataTable2.Rows.Add(dr);
                }
                // This replaces the filtered row table stored above, so callers receive only the
                // summary.
                hashtable["data"] = dataTable2;
                hashtable["TestResult"] = num;
                return hashtable;
            }
            catch (Exception)
            {
                return new Hashtable();
            }
        }
    }
}
