/*
 * Caches employee door group rows from TEmpAccess, grouped by EmpAcsID. QueryData loads them on a
 * background task, so GetCacheAccessItems returns empty lists until the first load finishes.
 * LoadCache clears and refills the dictionary under its lock.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 员工门组权限 TEmpAccess
    /// </summary>
    public class MemoryTEmpAccess : MemoryTask
    {
        /// <summary>
        /// Keyed by EmpAcsID, aliased as id; each value holds all rows with that ID.
        /// </summary>
        Dictionary<string, ArrayList> Key_AccessID = new Dictionary<string, ArrayList>();
        /// <summary>
        /// 缓存加载任务
        /// </summary>
        public override void QueryData()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                string strSql = "select *,EmpAcsID as id from TEmpAccess";
                ArrayList al = DBSys.Select(strSql);
                CacheLog.SetLog("MemoryTEmpAccess:加载数量-" + al.Count.ToString());
                LoadCache(al);
            });
        }

        void LoadCache(ArrayList arr)
        {
            lock (Key_AccessID)
            {
                Key_AccessID.Clear();
                Hashtable ids = new Hashtable();
                foreach (Hashtable item in arr)
                {
                    ids[item["id"].ToString()] = 1;
                }

                // Add cannot meet a duplicate key here because ids holds each key once.
                foreach (string id in ids.Keys)
                {
                    ArrayList temp = new ArrayList();
                    foreach (Hashtable item in arr)
                    {
                        if (item["id"].ToString() == id)
                            temp.Add(item);
                    }
                    Key_AccessID.Add(id, temp);
                }
            }
        }

        /// <summary>
        /// 缓存取指定权限ID
        /// </summary>
        /// <param name="AccessID"></param>
        /// <returns></returns>
        public ArrayList GetCacheAccessItems(string AccessID)
        {
            // A miss returns a fresh empty list, and a hit returns the cached list itself.
            if (Key_AccessID.ContainsKey(AccessID))
            {
                return Key_AccessID[AccessID];
            }
            return new ArrayList();
        }
    }
}
