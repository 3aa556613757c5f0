/*
 * Holds the record filters that CardEventRecordSaveBase consults before storing an event, and
 * rebuilds them at start-up and on each global configuration reload. An event is dropped as soon
 * as any filter matches. The time-interval filter is the only one built here, and only when
 * HistoryIgnoreTime is above zero.
 */
using System.Collections.Generic;
using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.RecordFilter
{
    /// <summary>
    /// 过滤处理
    /// </summary>
    public class RecordFilterHandle
    {
        static List<RecordFilterAbstract> filterList = new List<RecordFilterAbstract>();

        static RecordFilterHandle()
        {
            LoadFilterList();
            AcsSystem.GlobalConfigDataLoad.AddAction(LoadFilterList);
        }

        public static void LoadFilterList()
        {
            // A rebuild creates a fresh RecordFilterTimeInterval, so its per-serial history starts
            // empty after each configuration reload.
            filterList.Clear();
            lock (filterList)
            {
                //如果历史忽略时间大于0
                if (AcsSystem.GlobalAPConfig.ACSBaseConfig.DataModel.HistoryIgnoreTime > 0)
                {
                    filterList.Add(new RecordFilterTimeInterval());
                }
            }
        }

        public static bool RecordFilter(MTEvent mte)
        {
            if (filterList.Count == 0)
            {
                return false;
            }
            foreach (var item in filterList)
            {
                if (item.IsFilter(mte))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
