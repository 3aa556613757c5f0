/*
 * Keeps an in-memory list of today's allowed time windows for attendance objects and answers
 * whether the current moment falls inside one. Load builds the list once and starts a single
 * background loop, which rebuilds it every 10 seconds whenever the feature flag is on and the
 * stored date string no longer matches today. Reload reads schedules and their per-day items,
 * picks today's item from a repeating cycle (GetIndexFirst), and expands its enabled periods into
 * start/end times (SetDataList). IsAdopt then checks the current time against that list, trying
 * employee, department, position and system-wide entries in that order.
 */
using AcsSystem;
using APBase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WebServer.HttpCard.Acs.AcsTimeSystem;

namespace WebServer.HttpCard.Acs
{
    public class AcsTimeSystemHandle
    {
        /// <summary>
        /// Reload builds a new list and swaps this reference, rather than editing the list, so a
        /// caller of IsAdopt enumerates either the old or the new list.
        /// </summary>
        private static List<MTimeSystem> DataList = new List<MTimeSystem>();
        //最后更新时间
        private static string UpdateTime = "";
        /// <summary>
        /// Guards Load so that repeated calls start only one background loop; nothing in the shown
        /// code sets it back to false.
        /// </summary>
        private static bool IsStart = false;
        public static void Load()
        {
            Reload();
            if (!IsStart)
            {
                IsStart = true;
                // Fire-and-forget loop; Load has already run Reload once, so the list is filled
                // before the loop's first pass.
                Task.Factory.StartNew(ReloadTask);
            }
        }
        private static void ReloadTask()
        {
            while (IsStart)
            {
                if (GlobalAPConfig.ACSBaseConfig.DataModel.IsEnableKQAcs == 1)
                {
                    // The short format is the date part that SetDataList prefixes to clock times,
                    // so this reloads once when the day changes. A Reload that fails or gets a
                    // null DataSet leaves UpdateTime unchanged, so it is retried on every
                    // 10-second pass.
                    if (UpdateTime != System.DateTime.Now.ToString(AcsTime.TimeShortFormat))
                    {
                        Reload();
                    }
                }
                Thread.Sleep(10000);
            }
        }
        public static void Reload()
        {
            try
            {
                // Table 0 holds one row per schedule and its target object; table 1 holds the
                // numbered day items of each time standard.
                DataSet ds = AcsTimeSystem.DAL_AcsTimeSystem.QueryAllTimeSystem();
                if (ds == null)
                {
                    return;
                }
                DataTable dt = ds.Tables[0];
                DataTable dt1 = ds.Tables[1];
                List<MTimeSystem> LoadingList = new List<MTimeSystem>();
                foreach (DataRow dr in dt.Rows)
                {
                    DateTime BeginDate = APExternal.ToDate(dr["BeginDate"], DateTime.Now);
                    DateTime EndDate = APExternal.ToDate(dr["EndDate"], DateTime.Now);
                    int KQObject = APExternal.ToInt(dr["KQObject"], 0);
                    int ID = APExternal.ToInt(dr["ID"], 0);
                    int timeStandID = APExternal.ToInt(dr["TimeStandID"], 0);
                    int IndexFirst = APExternal.ToInt(dr["IndexFirst"], 0);
                    // Selects the items of this schedule's time standard, ordered by Item, so that
                    // a cycle position of 1 maps to the lowest Item.
                    var itemRows = dt1.AsEnumerable().Where(t => APExternal.ToInt(t["TimeStandID"], 0) == timeStandID).OrderBy(c => APExternal.ToInt(c["Item"], 0));
                    int queryData = itemRows.Count();
                    // Skipping schedules with no items also keeps a zero cycle length out of the
                    // modulo in GetIndexFirst.
                    if (queryData == 0)
                        continue;
                    // GetIndexFirst returns a value from 1 to queryData, because each branch ends
                    // in that range, so index - 1 below is always a valid list position.
                    int index =GetIndexFirst(BeginDate, IndexFirst, System.DateTime.Now, queryData);
                    DataRow itemDr = itemRows.ToList()[index - 1];
                    SetDataList(itemDr, KQObject, ID, LoadingList);
                }
                // The list is published only after every row has been processed; an exception
                // part-way through keeps the previous list.
                DataList = LoadingList;
                UpdateTime=System.DateTime.Now.ToString(AcsTime.TimeShortFormat);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Reads up to three periods from the columns suffixed 1 to 3 and adds one entry for each
        /// period whose Enable column is 1. Each window is anchored to today and widened by the
        /// before/after minutes. For example, FrmTime 08:00 with before 15 gives 07:45, and ToTime
        /// 17:00 with After 30 gives 17:30.
        /// </summary>
        private static void SetDataList(DataRow tsDr, int KQObject, int ID, List<MTimeSystem> LoadingList)
        {
            for (int i = 1; i <= 3; i++)
            {
                int enable = APExternal.ToInt(tsDr["Enable"+i.ToString()],0);
                if (enable == 1)
                {
                    string FrmTime = APExternal.ToDate(tsDr["FrmTime"+i.ToString()],DateTime.Now).ToString("HH:mm:ss");
                    string ToTime = APExternal.ToDate(tsDr["ToTime"+i.ToString()],DateTime.Now).ToString("HH:mm:ss");
                    int before = APExternal.ToInt(tsDr["before"+i.ToString()],0);
                    int After = APExternal.ToInt(tsDr["After"+i.ToString()],0);
                    // The windows carry the date of the reload, which is why the background loop
                    // must rebuild the list when the date changes.
                    string ymd = System.DateTime.Now.ToString(AcsTime.TimeShortFormat);
                    DateTime STime = DateTime.Parse(ymd + " " + FrmTime).AddMinutes(-before);
                    DateTime ETime = DateTime.Parse(ymd + " " + ToTime).AddMinutes(After);
                    MTimeSystem mt = new MTimeSystem();
                    mt.KQObject = KQObject;
                    mt.ObjectID = ID;
                    mt.STime = STime;
                    mt.ETime = ETime;
                    LoadingList.Add(mt);
                }
            }
        }
        /// <summary>
        /// 计算日期是第几天
        /// </summary>
        /// <param name="beginDate">开始日</param>
        /// <param name="indexFirst">开始日第几天</param>
        /// <param name="STime">当前日期</param>
        /// <param name="queryData">查询周期</param>
        /// <returns></returns>
        private static int GetIndexFirst(DateTime beginDate, int indexFirst,DateTime STime,int queryData)
        {
            // Maps today to a 1-based position in a cycle of queryData days. For example, with
            // queryData 3 and indexFirst 0, the begin day gives val 0 and index 3, and the
            // following days give -1→1, -2→2 and -3→3. A begin date one day in the future gives
            // val 1 and index 3-1=2.
            int index = 0;
            // Moving the anchor back indexFirst days makes the begin date fall at that later
            // position in the cycle.
            beginDate=beginDate.AddDays(-indexFirst); // 开始日
            // TimeSpan.Days truncates toward zero. With a begin date at midnight and now at 10:00
            // four days later, the span is -4 days 10 hours, and Days is -4.
            TimeSpan sp = beginDate - STime; //时间间隔
            int val = sp.Days;//天数
            if (val == 0 || val == queryData || val%queryData==0)//最小值，最大值
            {
                index = queryData;
            }
            else if (val > 0)//结束日期大于当前
            {
                index = queryData - val % queryData;
            }
            else
            {
                index= val % queryData;
            }
            // C# keeps the sign of the dividend in %, so past begin dates give negative remainders
            // such as -1; this turns them into positions.
            index = index < 0 ? index * -1 : index;
            return index;
        }
        /// <summary>
        /// Only the first category that has any entries decides the result, even if a later
        /// category would match. Within that category, one window containing now (bounds inclusive)
        /// is enough. When no entries exist for any category, access is refused.
        /// </summary>
        public static bool IsAdopt(int EmployeeID,int JobID,int DeptID)
        {
            // Now is read once so every comparison below uses the same instant.
            DateTime time= DateTime.Now;
            //人员判断
            var lst = DataList.Where(t => t.KQObject == 4 && t.ObjectID == EmployeeID);
            if(lst.Count() > 0)
            {
                return lst.Where(t =>time >= t.STime && time<=t.ETime).Count()>0;
            }
            //部门判断
            lst = DataList.Where(t => t.KQObject == 2 && t.ObjectID == DeptID);
            if (lst.Count() > 0)
            {
                return lst.Where(t => time >= t.STime && time <= t.ETime).Count() > 0;
            }
            //职位判断
            lst = DataList.Where(t => t.KQObject == 3 && t.ObjectID == JobID);
            if (lst.Count() > 0)
            {
                return lst.Where(t => time >= t.STime && time <= t.ETime).Count() > 0;
            }
            //系统判断
            lst = DataList.Where(t => t.KQObject == 0);
            if (lst.Count() > 0)
            {
                return lst.Where(t => time >= t.STime && time <= t.ETime).Count() > 0;
            }
            return false;
        }
    }
}
