/*
 * Caches per-user map permissions from TMapAcs under the composite key UserID plus MapID.
 * QueryData reloads the table on a background task and replaces the whole dictionary at once.
 * GetAcs reads whichever dictionary is current and never returns null.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 用户地图权限 TMapAcs 缓存：按 用户ID + 地图ID 取 LookAcs/EditAcs/DeleteAcs/ClearAcs
    /// </summary>
    public class MemoryMapAcs : MemoryTask
    {
        public MemoryMapAcs() : base()
        {
            // The key order is user then map, and GetAcs passes its values in that same order.
            DictionaryListName.Add(new string[] { "UserID", "MapID" });
        }

        public override void QueryData()
        {
            Task.Factory.StartNew(() => { Reload(); });
        }

        /// <summary>
        /// 同步重新加载
        /// </summary>
        void Reload()
        {
            try
            {
                // Only these columns are loaded, so a row from GetAcs holds no other fields.
                string sql = "select ID,UserName,UserID,MapID,EditAcs,DeleteAcs,LookAcs,ClearAcs from TMapAcs";
                DataTable data = APSystem.DataSetToDataTable(DBSys.Query(sql, null));
                if (data == null)
                    return;
                CacheLog.SetLog("MemoryMapAcs:加载数量-" + data.Rows.Count.ToString());
                Dictionary<string, Hashtable> newData = new Dictionary<string, Hashtable>();
                DictionariesCache.Add(ref newData, DictionaryListName, data);
                Data = newData;
            }
            catch (Exception ex)
            {
                CacheLog.SetLog("MemoryMapAcs-QueryData:" + ex.ToString());
            }
        }

        /// <summary>
        /// 用户在地图上的权限，没有设置时为空表
        /// </summary>
        public Hashtable GetAcs(string UserID, string MapID)
        {
            Hashtable ht = DictionariesCache.GetData(Data, DictionaryListName[0], new string[] { UserID, MapID });
            // With no matching row, the empty table gives null for LookAcs, EditAcs and the
            // others.
            return ht ?? new Hashtable();
        }
    }
}
