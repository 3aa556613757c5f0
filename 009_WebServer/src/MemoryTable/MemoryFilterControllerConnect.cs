/*
 * Caches FilterControllerConnect rows by TypeID. Callers can test whether a controller type is
 * listed, or get all listed type IDs as comma-separated text.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using System.Data.SqlClient;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// 部分控制器是否接收命令
    /// </summary>
    public class MemoryFilterControllerConnect : MemoryTask
        {
        public MemoryFilterControllerConnect()
            {
            DictionaryName.Add("TypeID");//主键
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                string sql = "SELECT * FROM FilterControllerConnect";
                DataTable data = DBSys.QueryDataTable(sql);
                CacheLog.SetLog("MemoryFilterControllerConnect:加载数量-" + data.Rows.Count);
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data, 0);
            });
            }
        /// <summary>
        /// 是否未可连接的控制器类型(过滤)
        /// </summary>
        public bool IsTypeFilter(string TypeID)
            {
            // An empty cache counts as a match for every type, including before the first load
            // finishes.
            if (Data.Count == 0)
                return true;
            var model = DictionariesCache.GetData(Data, DictionaryName[0], TypeID, true);
            return model != null;
            }
        /// <summary>
        /// 获得过滤的类型ID
        /// </summary>
        public string GetFilterIDStr()
            {
            if (Data.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (var item in Data.Values)
                {
                sb.Append(APExternal.ToString(item["TypeID"], "") + ",");
                }
            // Removes the trailing comma, so type IDs 3 and 7 give "3,7". The empty check above
            // keeps Substring from receiving a length of -1.
            return sb.ToString().Substring(0, sb.ToString().Length - 1);
            }
        }
    }
