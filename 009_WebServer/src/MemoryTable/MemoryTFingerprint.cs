/*
 * Caches all TFingerprint rows in the base class's Data dictionary under a composite EmployeeID
 * and FPIndex key, loaded on a background task. GetOneEmpFP reads one employee's prints from that
 * cache by key prefix, while QueryOneEmpFP bypasses the cache and queries the database.
 */
using AcsSystem;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    public class MemoryTFingerprint : MemoryTask
    {
        public MemoryTFingerprint() : base()
        {
            // One key per row, built from EmployeeID followed by FPIndex.
            DictionaryListName.Add(new string[] { "EmployeeID", "FPIndex" });
        }
        public override void QueryData()
        {
            Task.Factory.StartNew(() =>
            {
                string strSql = "SELECT * FROM TFingerprint";
                DataTable dt = APSystem.DataSetToDataTable(DBSys.Query(strSql));
                // Data is cleared before the refill, so reads between the clear and the refill see
                // an empty cache.
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryListName, dt);
            });
        }

        /// <summary>
        /// 获取所有员工指纹指模
        /// </summary>
        /// <returns></returns>
        public List<Hashtable> GetAllFingerprint()
        {
            List<Hashtable> all = Data.Values.ToList();
            return all;
        }

        /// <summary>
        /// 使用缓存获取	某一个员工的指纹指模集合
        /// </summary>
        /// <param name="employeeID"></param>
        /// <returns>员工的所有指纹</returns>
        public List<Hashtable> GetOneEmpFP(string employeeID)
        {
            try
            {
                // With keys laid out as field name, underscore and value run together (as
                // GetCacheVDoor in MemoryVDoor builds them), the appended F is the first letter of
                // FPIndex and marks where the ID ends, so employee 15 is searched as
                // EmployeeID_15F and not confused with 150.
                List<Hashtable> list = DictionariesCache.GetDataLike(Data, "EmployeeID", employeeID + "F");
                if (list.Count > 0)
                {
                    return list;
                }
                // Null, not an empty list, signals that there are no prints; any exception also
                // yields null.
                return null;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// 查数据库是否有有指纹指模
        /// </summary>
        /// <param name="employeeID"></param>
        /// <returns></returns>
        public List<Hashtable> QueryOneEmpFP(int employeeID)
        {
            try
            {
                // Reads straight from the database, and the int parameter keeps the concatenated
                // value numeric; any failure returns null.
                string strSql = "SELECT * FROM TFingerprint where EmployeeID=" + employeeID;
                DataTable dt = APSystem.DataSetToDataTable(DBSys.Query(strSql));
                List<Hashtable> has = APExternal.DataTableToListHashtable(dt);
                return has;
            }
            catch
            {
                return null;
            }
        }
    }
}
