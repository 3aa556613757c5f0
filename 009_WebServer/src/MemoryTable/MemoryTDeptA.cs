/*
 * Caches TDeptA department rows by DeptID. It offers name, parent and whole-row lookups, plus a
 * list of all departments. After each reload on a separate task it calls
 * RealTimeMonitoringData.UpdateDept, so that code sees the refreshed cache. GetDeptSubset does not
 * use the cache; it gets the child departments from the stored procedure GetChildDepartments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using System.Data.SqlClient;
using WebServer.ExternalData;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 人员部门数据
    /// </summary>
    public class MemoryTDeptA : MemoryTask
        {
        public MemoryTDeptA()
            {
            DictionaryName.Add("DeptID");//主键
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                string sql = "select  * from TDeptA";
                DataTable data = AcsSystem.APSystem.DataSetToDataTable(DBSys.Query(sql));
                CacheLog.SetLog("MemoryTDeptA:加载数量-" + data.Rows.Count);
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data, 0);
                // Runs after the cache is refilled, so the update reads the new departments.
                RealTimeMonitoringData.UpdateDept();
            });
            }

        public string GetupDeptByDeptid(string id)
            {
            try
                {
                // Null means the department is not cached or the lookup threw. Otherwise the
                // result is the UpDeptID value as text.
                var dh = DictionariesCache.GetData(Data, DictionaryName[0], id, true);
                if (dh != null)
                    return APExternal.ToString(dh["UpDeptID"], "");
                }
            catch { }
            return null;
            }

        public string GetNameByDeptid(string id)
            {
            try
                {
                // Null for an unknown department or a failed lookup. Otherwise the result is
                // DeptName as text.
                var dh = DictionariesCache.GetData(Data, DictionaryName[0], id, true);
                if (dh != null)
                    return APExternal.ToString(dh["DeptName"], "");
                }
            catch { }
            return null;
            }

        public Hashtable GetDept(string id)
            {
            try
                {
                // Returns the cached row as GetData gives it, with the clone flag set. A miss or
                // an error gives null.
                var dh = DictionariesCache.GetData(Data, DictionaryName[0], id, true);
                if (dh != null)
                    {
                    return dh;
                    }
                }
            catch { }
            return null;
            }
        public List<Hashtable> GetAllDept()
            {
            // Builds a new list on each call, holding the cached row objects.
            return Data.Values.ToList();
            }
        /// <summary>
        /// 获取部门的所有下级部门
        /// </summary>
        public string GetDeptSubset(string DeptID)
            {
            // The result always starts with the given ID, followed by each child from the
            // procedure, separated by commas. For example, ID 5 with children 8 and 9 gives
            // "5,8,9".
            StringBuilder str = new StringBuilder();
            str.Append(DeptID);
            SqlParameter[] getdeptid = {
                                   new SqlParameter("@DeptID", SqlDbType.Int)
                           };
            // The string is assigned to an Int parameter, so its conversion to a number happens
            // when the procedure runs.
            getdeptid[0].Value = DeptID;
            DataSet ds = DBSys.RunProcedure("GetChildDepartments", getdeptid, "ds1");
            // A null result or a result with no tables leaves only the given ID.
            if (ds != null && ds.Tables.Count > 0)
                {
                foreach (DataRow row in ds.Tables[0].Rows)
                    {
                    str.Append("," + row["DeptID"].ToString());
                    }
                }


            return str.ToString();
            }
        }
    }
