/*
 * Loads every LED label, joined with the Scale of its LED configuration, into a plain list, and
 * reports through IsLedStart whether any label exists. QueryData normally loads on a separate
 * task. After SetIsTaskQueryDataTrue, the next call loads on the calling thread once and then
 * returns to task mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Threading.Tasks;
using System.Data.SqlClient;
namespace WebServer.MemoryTable
    {
    /// <summary>
    /// LED提示标签
    /// </summary>
    public class MemoryLedConfigLabel : MemoryTask
        {
        /// <summary>
        /// Set by each load to whether any label rows were found.
        /// </summary>
        public bool IsLedStart = false;

        bool IsTaskQueryData = true;
        public MemoryLedConfigLabel()
            {

            }
        private string sql = "SELECT ll.LedID, ll.MapOID, ll.MoveType, ll.[top], ll.[left], lc.Scale,ll.[Key],ll.Width,ll.Height, ll.FontSize, ll.ColWidth, ll.RowHeight,ll.TimeFormat FROM LedConfigLabel ll JOIN LedConfig lc ON ll.LedID=lc.ID";
        public override void QueryData()
            {
            if (IsTaskQueryData)
                {
                Task.Factory.StartNew(() =>
                {
                    LoadData();
                });
                }
            else
                {
                LoadData();
                // The synchronous mode lasts for one call only.
                IsTaskQueryData = true;
                }
            }
        /// <summary>
        /// 标识无需任务调度
        /// </summary>
        public void SetIsTaskQueryDataTrue()
            {
            // Despite its name, this clears the flag, which makes the next QueryData run
            // synchronously.
            IsTaskQueryData = false;
            }
        /// <summary>
        /// 加载数据进内存
        /// </summary>
        private void LoadData()
            {
            DataTable dt = AcsSystem.APSystem.DataSetToDataTable(DBSys.Query(sql));
            CacheLog.SetLog("MemoryLedConfigLabel:加载数量-" + dt.Rows.Count);
            // Clearing before the replacement also empties the list that earlier callers of
            // GetLedConfigLabel still hold.
            ArrData.Clear();
            ArrData = APExternal.DataTableToListHashtable(dt);
            IsLedStart = (ArrData.Count > 0 ? true : false);
            }
        /// <summary>
        /// 查找LED对象
        /// </summary>
        public List<Hashtable> GetLedConfigLabel()
            {
            return ArrData;
            }
        }
    }
