/*
 * Caches TJob rows by JobID and keeps the loaded table for GetAllJob. After each reload on a
 * separate task it calls RealTimeMonitoringData.UpdateJob.
 */
using System;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Data.SqlClient;
using WebServer.ExternalData;
namespace WebServer.MemoryTable
    {
    public class MemoryTJob : MemoryTask
        {
        /// <summary>
        /// 职务初始化
        /// </summary>
        public MemoryTJob()
            {
            DictionaryName.Add("JobID");//主键
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                string sql = "select  * from TJob";
                // Stored in the inherited data field, which GetAllJob returns. Before the first
                // load, this is an empty table.
                data = DBSys.QueryDataTable(sql);
                CacheLog.SetLog("MemoryTJob:加载数量-" + data.Rows.Count);
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, data, 0);
                RealTimeMonitoringData.UpdateJob();
            });
            }

        public DataTable GetAllJob()
            {
            return data;
            }

        public string GetNameByJobid(string id)
            {
            try
                {
                // Null for an unknown JobID. A null JobName throws inside the try and also gives
                // null.
                var dh = DictionariesCache.GetData(Data, DictionaryName[0], id, true);
                if (dh != null)
                    return dh["JobName"].ToString();
                }
            catch { }
            return null;
            }

        }
    }
