/*
 * Holds the VPullEmpControl rows flagged IsPullCmd=1 as a list of Hashtables, refreshed on a
 * background task. Each load replaces the list reference wholesale. GetAllList therefore returns
 * an empty list before the first load, and afterwards the current list itself rather than a copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace WebServer.MemoryTable
{
   public class MemoryVPullEmpControl : MemoryTask
    {
        List<Hashtable> AllList = new List<Hashtable>();
        

        public override void QueryData()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                string strSql = "SELECT * FROM VPullEmpControl WHERE IsPullCmd=1";
                DataTable dt = DBSys.QueryDataTable(strSql);
                CacheLog.SetLog("MemoryVPullEmpControl:加载数量-" + dt.Rows.Count.ToString());
                AllList = APExternal.DataTableToListHashtable(dt);
            });
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public List<Hashtable> GetAllList()
        {
            return AllList;
        }
    }
}
