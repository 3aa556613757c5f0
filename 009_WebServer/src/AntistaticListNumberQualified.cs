/*
 * Produces a single summary row of per-employee pass rates. Each tested employee counts once,
 * using one representative test row. Employees from GetEmployee with no test row count as
 * untested. The row gives the pass percentage among tested employees and among all employees, and
 * the Hashtable also carries that first percentage as an integer.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;

namespace WebServer
{
    public class AntistaticListNumberQualified : AntistaticListBase
    {
        public override Hashtable GetAntistaticList(Hashtable param)
        {
            try
            {
                param["pageIndex"] = 0;
                param["pageSize"] = 1000000;
                Hashtable hashtable = GetAntistaticListAll(param);
                DataTable dataTable = hashtable["data"] as DataTable;
                // "total" reflects rows before the ESDMode filter, so it can be 1 even when the
                // summary table ends up empty.
                if (dataTable.Rows.Count > 0)
                {
                    hashtable["total"] = 1;
                }
                // Rows whose ESDMode is "0" are excluded from every count below.
                EnumerableRowCollection<DataRow> source = from t in dataTable.AsEnumerable()
                                                          where t["ESDMode"].ToString() != "0"
                                                          select t;
                dataTable = APSystem.LinqDataToDataTable(source, dataTable);
                DataTable dataTable2 = GetCountTable();
                dataTable2.Columns.Add("CountTestNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("TestNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("NoTestNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("PASSNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("NGNumber", Type.GetType("System.String"));
                dataTable2.Columns.Add("TestResult", Type.GetType("System.String"));
                dataTable2.Columns.Add("CountTestResult", Type.GetType("System.String"));
                int num = -1;
                DataTable dataTable3 = new DataTable();
                dataTable3 = dataTable.Clone();
                if (dataTable.Rows.Count > 0)
                {
                    DataTable employee = dAAntistatic.GetEmployee();
                    int[] Eid = dataTable.AsEnumerable().Select(t => t.Field<Int32>("EmployeeID")).Distinct().ToArray();
                    int[] array2 = employee.AsEnumerable().Select(t => t.Field<Int32>("EmployeeID")).Distinct().ToArray();
                    int[] array3 = Eid;
                    // Picks one row per employee: the first PASS row, otherwise the first NG row,
                    // otherwise the employee's first row whatever its result.
                    foreach (int id in array3)
                    {
                        DataTable dataTable4 = APSystem.LinqDataToDataTable(from t in dataTable.AsEnumerable()
                                                                            where t.Field<Int32>("EmployeeID") == id && t["TestResult"].ToString() == "PASS"
                                                                            select t, dataTable.Clone());
                        if (dataTable4.Rows.Count == 0)
                        {
                            dataTable4 = APSystem.LinqDataToDataTable(from t in dataTable.AsEnumerable()
                                                                      where t.Field<Int32>("EmployeeID") == id && t["TestResult"].ToString() == "NG"
                                                                      select t, dataTable.Clone());
                        }
                        dataTable3.ImportRow(dataTable4.Rows.Count > 0 ? dataTable4.Rows[0] : dataTable.AsEnumerable().First(t => t.Field<Int32>("EmployeeID") == id));
                    }
                    // Untested employees are IDs from GetEmployee that never appear in the
                    // filtered test rows.
                    List<int> list = (from x in array2
                                      where !Eid.Select(y => y).Contains(x)
                                      select x).ToList<int>();
                    DataRow dataRow = dataTable3.Rows[0];
                    DataRow dr = dataTable2.NewRow();
                    SetCountWhere(dr, dataRow, param);
                    dr["CountTestNumber"] = array2.Count<int>();
                    dr["TestNumber"] = dataTable3.AsEnumerable().Count<DataRow>();
                    dr["NoTestNumber"] = list.Count;
                    dr["PASSNumber"] = dataTable3.AsEnumerable().Count((DataRow t) => t["TestResult"].ToString() == "PASS");
                    dr["NGNumber"] = dataTable3.AsEnumerable().Count((DataRow t) => t["TestResult"].ToString() == "NG");
                    // Integer division truncates the result, so 2 passing of 3 tested gives 66%.
                    // TestNumber is at least 1 here, because every ID in Eid adds one row.
                    int num2 = GetInt(dr["PASSNumber"]) * 100 / GetInt(dr["TestNumber"]);
                    dr["TestResult"] = num2.ToString() + "%";
                    num = num2;
                    // The rate is taken over tested plus untested employees. For example, 2
                    // passing, 3 tested and 1 untested give 200 / 4 = 50%.
                    num2 = GetInt(dr["PASSNumber"]) * 100 / (GetInt(dr["TestNumber"]) + list.Count);
                    dr["CountTestResult"] = num2.ToString() + "%";
                    dataTable2.Rows.Add(dr);
                }
                hashtable["data"] = dataTable2;
                // The value stays -1 when no tested rows existed.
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
