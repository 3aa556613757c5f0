/*
 * Keeps the TControl table in memory, indexed by ControlID, and returns a control's Name. The
 * constructor only sets the index column, so GetNameByid finds nothing until QueryData has been
 * called and its background load has finished.
 */
using AcsSystem;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    public class MemoryAllControl: MemoryTask
    {
        public MemoryAllControl()
        {
            DictionaryName.Add("ControlID");
        }
        public override void QueryData()
        {
            Task.Factory.StartNew(() =>
            {
                string sql = @"select  * from TControl";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                CacheLog.SetLog("MemoryAllControl:加载数量-" + data.Rows.Count.ToString());
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data);
            });
        }

        public string GetNameByid(string id)
        {
            try
            {
                var hs = DictionariesCache.GetData(Data, "ControlID", id, true);
                if (hs != null)
                {
                    // A missing Name value makes ToString throw; the catch then returns null, as
                    // it does for an unknown ID.
                    return hs["Name"].ToString();
                }
            }
            catch { }

            return null;
        }
    }
}
