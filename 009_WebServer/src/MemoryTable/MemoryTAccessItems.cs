/*
 * Caches door group access items from TAccessItems, joined with their door and controller rows, as
 * one list per AccessID. QueryData loads on the calling thread, not on a task. GetCacheAccessItems
 * reloads on demand whenever the cache is empty, and both paths hold a lock on the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WebServer.MemoryTable
{
    /// <summary>
    /// 门组权限
    /// </summary>
    public class MemoryTAccessItems : MemoryTask
    {
        /// <summary>
        /// Maps an AccessID to all joined rows that share it; LoadCache rebuilds it wholesale.
        /// </summary>
        Dictionary<string, ArrayList> Key_AccessID = new Dictionary<string, ArrayList>();
        

        public override void QueryData()
        {
          TaskQueryData();
        }

        void TaskQueryData()
        {
          
                // The LEFT JOINs keep an access item even when its door or controller row is
                // missing, and AccessID is aliased to id for grouping.
                string strSql = "SELECT *,AccessID as id FROM TAccessItems ti LEFT JOIN TDoor t ON t.DoorID = ti.DoorID LEFT JOIN TControl t2 ON t2.ControlID = t.ControlID";
                ArrayList al = DBSys.Select(strSql);
                CacheLog.SetLog("MemoryTAccessItems:加载数量-" + al.Count.ToString());
                LoadCache(al);
           
        }

        void LoadCache(ArrayList arr)
        {
            // Works in two passes: the first collects distinct ids, the second scans all rows once
            // per id, so the cost grows with ids times rows. An exception partway through leaves
            // only the groups built so far.
            Hashtable ids = new Hashtable();
            lock (Key_AccessID)
            {
                Key_AccessID.Clear();
                try
                {
                    foreach (Hashtable item in arr)
                    {
                        ids[item["id"].ToString()] = 1;
                    }

                    foreach (string id in ids.Keys)
                    {
                        ArrayList temp = new ArrayList();
                        foreach (Hashtable item in arr)
                        {
                            if (id == item["id"].ToString())
                            {
                                temp.Add(item);
                            }
                        }
                        Key_AccessID[id] = temp;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        

        /// <summary>
        /// 获取指定权限ID的集合
        /// </summary>
        /// <param name="AccessID"></param>
        /// <returns></returns>
        public ArrayList GetCacheAccessItems(string AccessID)
        {
            lock (Key_AccessID)
            {
                // An empty cache triggers a reload inside the lock; this works because the lock in
                // LoadCache is on the same object and is reentrant for the same thread. If the
                // source table is empty, every call reloads.
                if (Key_AccessID.Count == 0)
                {
                    TaskQueryData();
                }
                if (Key_AccessID.ContainsKey(AccessID))
                {
                    // Returns the cached list itself, so a caller that changes it changes the
                    // cache.
                    var arr = Key_AccessID[AccessID];
                    return arr;
                }

                return new ArrayList();
            }
        }
    }
}
