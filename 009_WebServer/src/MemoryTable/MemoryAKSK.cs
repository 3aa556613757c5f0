/*
 * Keeps the TokenAKSK table in memory, indexed by ID, and returns a row's AK and SK joined by a
 * comma. The constructor starts the first load on a background task, so lookups made right after
 * construction may find nothing.
 */
using AcsSystem;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    public class MemoryAKSK : MemoryTask
    {
        public MemoryAKSK()
        {
            DictionaryName.Add("ID");
            QueryData();
        }
        public override void QueryData()
        {
            Task.Factory.StartNew(() =>
            {
                string sql = @"select  * from TokenAKSK";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                CacheLog.SetLog("MemoryAKSK:加载数量-" + data.Rows.Count.ToString());
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data);
            });
        }

        public string GetAKSKBytid(string id)
        {
            try
            {
                var hs = DictionariesCache.GetData(Data, "ID", id, true);
                if (hs != null)
                {
                    // If a row lacks AK or SK, ToString throws and the catch returns null.
                    return hs["AK"].ToString() + "," + hs["SK"].ToString();
                }
            }
            catch { }

            return null;
        }
    }
}
