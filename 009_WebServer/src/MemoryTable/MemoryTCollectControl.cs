/*
 * Caches TCollectControl rows by ControlID and answers whether a controller is one of them. On a
 * cache miss, a single-row database query runs and its result is added to the cache. An unknown
 * controller yields an empty Hashtable rather than null, and IsCollectControl turns that into
 * false.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Data;
using System.Collections;
namespace WebServer.MemoryTable
    {
    public class MemoryTCollectControl : MemoryTask
        {
        public MemoryTCollectControl()
            {
            DictionaryName.Add("ControlID");//主键
            }
        public override void QueryData()
            {
            Task.Factory.StartNew(() =>
            {
                string sql = "SELECT * FROM TCollectControl";
                DataTable data = AcsSystem.APSystem.DataSetToDataTable(DBSys.Query(sql));
                CacheLog.SetLog("MemoryTCollectControl:加载数量-" + data.Rows.Count);
                LoadCache(data);
            });
            }
        /// <summary>
        /// 载入缓存
        /// </summary>
        private void LoadCache(DataTable dt)
            {
            try
                {
                // The cache is emptied and then refilled. Exceptions here are swallowed, so a
                // failed load can leave the cache empty.
                Data.Clear();
                DictionariesCache.Add(ref Data, DictionaryName, dt, 0);
                }
            catch (Exception ex)
                {
                }
            }


        /// <summary>
        /// 判断一个门禁点是否为纯数据回传器采集器
        /// </summary>
        /// <param name="ControlID">控制器ID</param>
        /// <returns>Hashtable(row):为返回整行采集器信息，Hashtable.count为0，就说明数据库没有找到该控制器</returns>
        public Hashtable GetCollectControl(string ControlID)
            {
            try
                {
                Hashtable model = DictionariesCache.GetData(Data, DictionaryName[0], ControlID, true);

                if (model != null)
                    return model;
                //缓存中不存在
                var sql = "SELECT * FROM TCollectControl WHERE ControlID=" + (int.Parse(ControlID));
                ArrayList arr = DBSys.Select(sql);
                if (arr.Count > 0)
                    {
                    model = arr[0] as Hashtable;
                    StringBuilder str = new StringBuilder();
                    string pID = DictionaryName[0];
                    string pIDvalue = APExternal.ToString(model[pID], "");
                    str.Append(pID + "_" + pIDvalue);
                    // Stored in Data under a key made of "ControlID_" followed by the ID, the same
                    // name as DictionaryName[0].
                    Data[str.ToString()] = model;

                    return model;
                    }
                }
            catch (Exception ex)
                {
                TestLog.SetLog(ex.ToString());
                }

            return new Hashtable();
            }


        /// <summary>
        /// 是否时采集器控制器
        /// </summary>
        public bool IsCollectControl(String ControlID)
            {
            // While the cache is empty, including before the first load, every controller counts
            // as a collector.
            if (Data.Count == 0)
                return true;
            var model = GetCollectControl(ControlID);
            // A Count of 0 is the not-found result of GetCollectControl, so the answer is false.
            return model.Count > 0;
            }

        }
    }
