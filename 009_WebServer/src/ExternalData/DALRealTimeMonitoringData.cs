/*
 * Reads real-time monitoring data through DBSys. Departments and jobs are mapped by id into
 * DeptUIModel by ToDict, with Count and InCount left at zero for the caller to fill.
 * OneDayCardCount buckets one day of person events by hour, and UpdateInoutEmp marks every
 * employee as absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WebServer.ExternalData.Model;

namespace WebServer.ExternalData
{
    /// <summary>
    /// 实时监控的数据读取：部门、职务列表，当天每小时刷卡数
    /// </summary>
    public class DALRealTimeMonitoringData
    {
        /// <summary>
        /// 全部部门（人数由调用方统计）
        /// </summary>
        public Dictionary<int, DeptUIModel> GetDeptCount()
        {
            return ToDict(DBSys.Select("select DeptID as id, DeptName as name from TDeptA", null));
        }

        /// <summary>
        /// 全部职务（人数由调用方统计）
        /// </summary>
        public Dictionary<int, DeptUIModel> GetJobCount()
        {
            return ToDict(DBSys.Select("select JobID as id, JobName as name from TJob", null));
        }

        /// <summary>
        /// 从 dayStart 起的人员刷卡事件数：[0..23] 每小时，[24] 合计
        /// </summary>
        public int[] OneDayCardCount(string dayStart)
        {
            int[] count = new int[25];
            // If dayStart cannot be read, today is used. Any time part of dayStart is kept, so the
            // window is the 24 hours from that moment.
            DateTime from = APExternal.ToDate(dayStart, DateTime.Today);
            Hashtable ht = new Hashtable();
            ht["From"] = from;
            ht["To"] = from.AddDays(1);
            // EmployeeID>0 limits the count to person events. The range includes From and excludes
            // To.
            ArrayList list = DBSys.Select("select EventTime from TEvent where EmployeeID>0 and EventTime>=@From and EventTime<@To", ht);
            foreach (Hashtable r in list)
            {
                DateTime t = APExternal.ToDate(r["EventTime"], DateTime.MinValue);
                if (t == DateTime.MinValue) continue;
                // An event at 14:05 adds one to count[14] and one to the total in count[24]. Rows
                // whose time cannot be read are skipped.
                count[t.Hour]++;
                count[24]++;
            }
            return count;
        }

        /// <summary>
        /// 每日重置：所有人员置为不在场（InAndOut=1）
        /// </summary>
        public bool UpdateInoutEmp()
        {
            // Only rows not already set to 1, including null ones, are updated. The result is
            // whatever DBSys.Execute reports.
            return DBSys.Execute("update TEmployee set InAndOut=1 where InAndOut<>1 or InAndOut is null", null);
        }

        private static Dictionary<int, DeptUIModel> ToDict(ArrayList list)
        {
            Dictionary<int, DeptUIModel> ret = new Dictionary<int, DeptUIModel>();
            foreach (Hashtable r in list)
            {
                int id = APExternal.ToInt(r["id"], 0);
                // Rows whose id is missing, not a number or not positive are dropped. If an id
                // repeats, the later row replaces the earlier one.
                if (id <= 0) continue;
                ret[id] = new DeptUIModel { id = id, name = APExternal.ToString(r["name"], "") };
            }
            return ret;
        }
    }
}
