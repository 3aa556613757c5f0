/*
 * Keeps live attendance statistics in static state and pushes them to the UI every five seconds.
 * Loadth loads the department and job groups and then starts three background tasks. The first
 * rebuilds the employee lists and group counts from the in-memory employee table, the second sends
 * an encoded summary through the mediator, and the third drains card events queued by AddQueue and
 * moves employees between present and absent. Group moves and card events change the lists and
 * counters inside a lock on empList. When the config's isChange is 1, Load sets taskstop false and
 * starts nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WebServer.ExternalData.Model;
using AcsSystem;

namespace WebServer.ExternalData
{
    public class RealTimeMonitoringData
    {
        #region -- 变量 --
        ///
        /// 状态类型
        /// 进
        private static readonly string InStatusStr = "11,20,22,24,26,62";
        ///
        /// 状态类型
        /// 出
        private static readonly string OutStatusStr = "10,21,23,25,27,63";

        ///
        /// 进状态类型
        /// 
        private static Dictionary<int, int> inType = new Dictionary<int, int>();

        ///
        /// 出状态类型
        /// 
        private static Dictionary<int, int> outType = new Dictionary<int, int>();
        /// <summary>
        /// Shared data access object used by UpdateDept, UpdateJob, the snapshot rebuild and the
        /// reload methods. Loadth creates its own local instance instead.
        /// </summary>
        private static DALRealTimeMonitoringData dal = new DALRealTimeMonitoringData();

        /// 人员总数
        private static int countEmpNumber = 0;
        /// 在场人数
        private static int countInEmpNumber = 0;
        /// 不在场人数
        private static int countOutEmpNumber = 0;
        ///
        /// 在场人员
        private static Dictionary<int, InEmpNameModel> empList = new Dictionary<int, InEmpNameModel>();

        ///
        /// 所有人员
        private static Dictionary<int, InEmpNameModel> allEmpList = new Dictionary<int, InEmpNameModel>();
        ///
        /// 部门统计
        private static Dictionary<int, DeptUIModel> deptCount = new Dictionary<int, DeptUIModel>();
        ///
        /// 职务统计
        private static Dictionary<int, DeptUIModel> jobCount = new Dictionary<int, DeptUIModel>();
        ///
        /// 24小时数据统计
        private static int[] timeCount = new int[25];
        ///
        /// 事件队列
        /// 
        private static Queue qu = new Queue();
        private static List<EventModel> emm = new List<EventModel>();
        /// <summary>
        /// Run flag for AddQueue and for the send and queue loops. While it is true, events are
        /// accepted and the loops keep going. Once it is false, new events are dropped and the
        /// loops end at their next check.
        /// </summary>
        private static bool taskstop = true;
        /// <summary>
        /// Copied from the home-load config by Load. When it is 1, the statistics are never built
        /// and UpdateDept and UpdateJob return at once.
        /// </summary>
        private static int isChange = 0;
        #endregion

        #region -- 重載 --

        /// <summary>
        /// Set in Loadth. SendData skips the push while it is still null.
        /// </summary>
        private static Mediator mediator;
        /// <summary>
        /// Takes a serialized card event from outside. The queue is locked because QuTask dequeues
        /// it on another thread, and events offered while taskstop is false are discarded.
        /// </summary>
        public static void AddQueue(object o)
        {
            if (taskstop)
            {
                lock (qu)
                {
                    qu.Enqueue(o);
                }
            }
        }
        /// <summary>
        /// Either disables monitoring when isChange is 1, or fills the entry and exit type keys,
        /// resets lists and counters, and starts loading. The keys are assigned by index, so a
        /// repeated call does not fail on duplicates.
        /// </summary>
        public static void Load()
        {
            isChange = AcsSystem.GlobalAPConfig.HomeLoad.DataModel.isChange;
            if (isChange == 1)
            {
                taskstop = false;
            }
            else
            {
                string[] ins = InStatusStr.Split(',');
                foreach (string it in ins)
                {
                    // Only the presence of the key is checked later; the stored 0 is never read.
                    inType[int.Parse(it)] = 0;
                }
                string[] outs = OutStatusStr.Split(',');
                foreach (string it in outs)
                {
                    outType[int.Parse(it)] = 0;
                }
                empList.Clear();
                allEmpList.Clear();
                countEmpNumber = 0;
                countInEmpNumber = 0;
                countOutEmpNumber = 0;
                Loadth(null);
            }
        }
        public static void Loadth(object o)
        {
            // The group dictionaries are assigned before the tasks start, so EmpdtToEmpModel finds
            // the groups whose counts it fills.
            DALRealTimeMonitoringData dal = new DALRealTimeMonitoringData();
            deptCount = dal.GetDeptCount();
            jobCount = dal.GetJobCount();
            mediator = Mediator.CreateSingleInstance(); //关联上UI
            Task.Factory.StartNew(() =>
            {
                EmpdtToEmpModel();
            });
            // The sending loop waits six seconds before its first push, while the snapshot task
            // fills the counters.
            Task.Factory.StartNew(() =>
            {
                FTask();
            });
            // Event consumer. It runs until taskstop becomes false.
            Task.Factory.StartNew(() =>
            {
                QuTask();
            });
        }
        public static void AgainLoad(object o = null)
        {
            if (taskstop)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(AgainLoadTh), o);
            }
        }
        public static void AgainLoadTh(object o = null)
        {
        }
        /// <summary>
        /// Syncs one employee row into the statistics on a background task, so the caller returns
        /// before the update is done. The empid is tried first as EmpID and, if no row matches, as
        /// EmployeeID.
        /// </summary>
        public static void UpdateEmp(string empid)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    Hashtable dr = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmpID", empid, true);
                    if (dr.Count == 0)
                    {
                        dr = MemoryTBHandle.VEmployee.GetEmployeeByCode("EmployeeID", empid, true);
                    }
                    lock (empList)
                    {
                    if (dr.Count > 0)
                    {
                        int empID = APExternal.ToInt(dr["EmployeeID"], 0);
                        string s = APExternal.ToString(dr["EmpEnable"], "");
                        // For a known employee, only group moves are applied. SetDeptUIModel
                        // shifts the counts from the old group to the new one, and the model then
                        // keeps the new ID, so a second call with the same data changes nothing.
                        if (allEmpList.ContainsKey(empID))
                        {
                            InEmpNameModel r = allEmpList[empID];
                            //部门移动
                            int deptID = APExternal.ToInt(dr["DeptID"], 0);
                            int jobID = APExternal.ToInt(dr["JobID"], 0);
                            if (r.DeptID != deptID)
                            {
                                SetDeptUIModel(r.DeptID, deptID, empID, deptCount);
                                r.DeptID = deptID;
                            }
                            if (r.JobID != jobID)
                            {
                                SetDeptUIModel(r.JobID, jobID, empID, jobCount);
                                r.JobID = jobID;
                            }
                        }
                        else
                        {
                            //新增人员
                            InEmpNameModel r = SetInEmpNameModel(dr);
                            // A new employee is added with old group 0, so SetDeptUIModel only
                            // increments the new department and job. The total is recounted from
                            // allEmpList, and the absent count grows by one whatever InAndOut the
                            // row holds.
                            allEmpList[r.EmployeeID] = r;
                            SetDeptUIModel(0, r.DeptID, empID, deptCount);
                            SetDeptUIModel(0, r.JobID, empID, jobCount);
                            countEmpNumber = allEmpList.Values.Count;
                            countOutEmpNumber++;
                        }
                    }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 刪除人員
        /// </summary>
        public static void deleteEmp(string EmployeeID)
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 从新统计
        /// </summary>
        public static void UpdateDept()
        {
            //不是第一次启动才执行
            if (isChange == 1)
            {
                return;
            }
            // Refreshes the department list, keeping the counts of departments that still exist.
            UpdateDeptJob(dal.GetDeptCount, deptCount);
        }
        /// <summary>
        /// 从新统计
        /// </summary>
        public static void UpdateJob()
        {
            //不是第一次启动才执行
            if (isChange == 1)
            {
                return;
            }
            // Same refresh for job groups.
            UpdateDeptJob(dal.GetJobCount, jobCount);
        }

        /// <summary>
        /// Runs on a background task and changes Countlist in place. Keys missing from the fresh
        /// list are removed, existing entries take the fresh name but keep their Count and InCount,
        /// and new entries are added as returned. Example: current keys {1,2} and fresh keys {2,3}
        /// remove 1, rename 2 and add 3, with 3 starting at whatever counts the query gave it.
        /// </summary>
        private static void UpdateDeptJob(Func<Dictionary<int, DeptUIModel>> fu, Dictionary<int, DeptUIModel> Countlist)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    var list = fu();
                    //删除不存在的
                    var l = Countlist.Keys.Where(t => !list.ContainsKey(t)).ToList();
                    foreach (var item in l)
                    {
                        Countlist.Remove(item);
                    }
                    list.Values.ToList().ForEach(t =>
                    {
                        if (Countlist.ContainsKey(t.id))
                        {
                            var d = Countlist[t.id];
                            d.name = t.name;
                        }
                        else
                        {
                            Countlist[t.id] = t;
                        }
                    });
                });
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region -- 方法 --
        /// <summary>
        /// Moves one employee's weight from group oldIntDeptID to newIntDeptID in du. A side whose
        /// ID is 0 or less, or not in du, is skipped. InCount moves too when the employee is in
        /// empList, and old values are never pushed below 0. Example: moving a present employee
        /// from group 3 (Count 10, InCount 4) to group 5 leaves group 3 at 9 and 3, and adds 1 to
        /// both counts of group 5.
        /// </summary>
        private static void SetDeptUIModel(int oldIntDeptID, int newIntDeptID, int intEmployeeID, Dictionary<int, DeptUIModel> du)
        {
            //具体某个人的数据
            bool isInEmp = empList.ContainsKey(intEmployeeID);
            //移除
            if (oldIntDeptID > 0 && du.ContainsKey(oldIntDeptID))
            {
                DeptUIModel oldDeptUIModel = du[oldIntDeptID];
                if (oldDeptUIModel.Count > 0)
                {
                    oldDeptUIModel.Count--;
                }
                if (isInEmp)
                {
                    if (oldDeptUIModel.InCount > 0)
                    {
                        oldDeptUIModel.InCount--;
                    }
                }
            }
            //移入
            if (newIntDeptID > 0 && du.ContainsKey(newIntDeptID))
            {
                DeptUIModel oldDeptUIModel = du[newIntDeptID];
                oldDeptUIModel.Count++;
                if (isInEmp)
                {
                    oldDeptUIModel.InCount++;
                }
            }
        }
        /// <summary>
        /// 全部员工数据整理程序
        /// </summary>
        private static void EmpdtToEmpModel()
        {
            try
            {
                //强制12点清空 数据是从 0点到目前 时间
                timeCount = dal.OneDayCardCount(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));

                // A null table ends the rebuild here, leaving counters and lists as they were.
                List<Hashtable> dt = MemoryTBHandle.VEmployee.GetAllData();
                if (dt == null)
                {
                    dt = new List<Hashtable>();
                    return;
                }
                countEmpNumber = 0;
                countInEmpNumber = 0;
                countOutEmpNumber = 0;
                // Deleted rows are excluded. InAndOut 0 means present, and a missing value
                // defaults to 1 (absent). Example: 100 remaining rows, 30 of them with InAndOut 0,
                // give a total of 100, 30 present and 70 absent.
                var empinfo = dt.Where(t => APExternal.ToBooleanValueInt(t["Deleted"]) == 0).ToList();
                countEmpNumber = empinfo.Count();
                var isInGroup = empinfo.Where(t => APExternal.ToInt(t["InAndOut"], 1) == 0);
                countInEmpNumber = isInGroup.Count();
                countOutEmpNumber = countEmpNumber - countInEmpNumber;
                ///部门统计数据
                foreach (var item in deptCount.Values)
                {
                    ///人员
                    var empGroup_dept = empinfo.Where(t => APExternal.ToInt(t["DeptID"], 0) == item.id);
                    // Every group's counts are overwritten, so a group with no matching employee
                    // ends at 0.
                    item.Count = empGroup_dept.Count();
                    var inEmpGroup = empGroup_dept.Where(t => APExternal.ToInt(t["InAndOut"], 1) == 0);
                    item.InCount = inEmpGroup.Count();
                }
                ///职务统计数据
                foreach (var item in jobCount.Values)
                {
                    ///人员
                    var empGroup_job = empinfo.Where(t => APExternal.ToInt(t["JobID"], 0) == item.id);
                    item.Count = empGroup_job.Count();
                    var inEmpGroup = empGroup_job.Where(t => APExternal.ToInt(t["InAndOut"], 1) == 0);
                    item.InCount = inEmpGroup.Count();
                }
                // Both lists are rebuilt under the same lock used by the event handler and
                // UpdateEmp. Add throws on a repeated EmployeeID, and the catch below then ends
                // the rebuild with the lists only partly filled.
                lock (empList)
                {
                empList.Clear();
                foreach (Hashtable r in isInGroup)
                {

                    empList.Add(int.Parse(r["EmployeeID"].ToString()), SetInEmpNameModel(r));
                }
                ///人员
                allEmpList.Clear();
                foreach (Hashtable r in empinfo)
                {
                    allEmpList.Add(int.Parse(r["EmployeeID"].ToString()), SetInEmpNameModel(r));
                }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Copies one employee row into a model. Missing or unreadable numbers become 0, InAndOut
        /// becomes 1 (absent), and text fields become empty strings.
        /// </summary>
        private static InEmpNameModel SetInEmpNameModel(Hashtable dr)
        {
            InEmpNameModel r = new InEmpNameModel();
            r.EmployeeID = APExternal.ToInt(dr["EmployeeID"], 0);
            r.EmployeeCode = APExternal.ToString(dr["EmployeeCode"], "");
            r.EmployeeName = APExternal.ToString(dr["EmployeeName"], "");
            r.CardNo = APExternal.ToString(dr["CardNo"], "");
            r.JobName = APExternal.ToString(dr["JobName"], "");
            r.DeptName = APExternal.ToString(dr["DeptName"], "");
            r.EmpID = APExternal.ToString(dr["EmpID"], "");
            r.EventTime = APExternal.ToString(dr["EventTime"], "");
            r.InAndOut = APExternal.ToInt(dr["InAndOut"], 1);
            r.JobID = APExternal.ToInt(dr["JobID"], 0);
            r.DeptID = APExternal.ToInt(dr["DeptID"], 0);
            return r;
        }


        /// <summary>
        /// Pushes a summary every five seconds, after a six-second start delay, for as long as
        /// taskstop stays true.
        /// </summary>
        private static void FTask()
        {
            //线程暂停6秒钟，执行页面第一次加载
            Thread.Sleep(6000);
            while (taskstop)
            {
                SendData();
                Thread.Sleep(5000);//5秒执行一次
            }
        }
        /// <summary>
        /// When the queue is empty, it checks again every 10 ms. A failure on one event is
        /// swallowed, and the loop goes on to the next.
        /// </summary>
        private static void QuTask()
        {
            while (taskstop)
            {
                try
                {
                    if (qu.Count > 0)
                    {
                        object o1;
                        lock (qu)
                        {
                            o1 = qu.Dequeue();
                        }
                        if (o1 != null)
                        {
                            QuTaskHandle(o1);
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);//10ms进行检查一次
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// 刷卡
        /// <param name="o"></param>
        /// 人员判断 
        private static void QuTaskHandle(object o)
        {
            // An entry type turns an absent employee present, and an exit type does the reverse. A
            // repeated entry or exit leaves the state alone. Unknown employees and other event
            // types are ignored. A missing EventType defaults to 10, which is one of the exit
            // codes.
            try
            {
                Hashtable eventModel = APExternal.Decode(o.ToString()) as Hashtable;
                byte reader = APExternal.ToByte(eventModel["Reader"]);
                int intEventType = APExternal.ToInt(eventModel["EventType"], 10);
                DateTime dtDatetime = APExternal.ToDate(eventModel["Datetime"], DateTime.Now);
                Hashtable cardInfo = APExternal.ToHashtable(eventModel["Emp"]);
                int intEmployeeID = APExternal.ToInt(cardInfo["EmployeeID"], 0);
                lock (empList)
                {
                if (allEmpList.ContainsKey(intEmployeeID))
                {
                    InEmpNameModel inEmp = allEmpList[intEmployeeID];
                    if (inType.ContainsKey(intEventType))
                    {
                        // The counters and the group InCount change only on a real state change,
                        // which keeps a second entry swipe from counting the employee twice.
                        if (inEmp.InAndOut == 1)
                        {
                            inEmp.InAndOut = 0;
                            countInEmpNumber++;
                            countOutEmpNumber--;
                            if (inEmp.DeptID != 0)
                            {
                                if (deptCount.ContainsKey(inEmp.DeptID))
                                {
                                    deptCount[inEmp.DeptID].InCount++;
                                }
                            }
                            if (inEmp.JobID != 0)
                            {
                                if (jobCount.ContainsKey(inEmp.JobID))
                                {
                                    jobCount[inEmp.JobID].InCount++;
                                }
                            }
                            empList.Add(inEmp.EmployeeID, inEmp);
                        }
                    }
                    else if (outType.ContainsKey(intEventType))
                    {
                        if (inEmp.InAndOut == 0)
                        {
                            inEmp.InAndOut = 1;
                            countInEmpNumber--;
                            countOutEmpNumber++;
                            if (inEmp.DeptID != 0)
                            {
                                if (deptCount.ContainsKey(inEmp.DeptID))
                                {
                                    deptCount[inEmp.DeptID].InCount--;
                                }
                            }
                            if (inEmp.JobID != 0)
                            {
                                if (jobCount.ContainsKey(inEmp.JobID))
                                {
                                    jobCount[inEmp.JobID].InCount--;
                                }
                            }
                            empList.Remove(inEmp.EmployeeID);
                        }
                    }
                    else
                    {
                        return;
                    }
                    // After each event, neither counter is left below 0.
                    if (countInEmpNumber < 0)
                    {
                        countInEmpNumber = 0;
                    }
                    if (countOutEmpNumber < 0)
                    {
                        countOutEmpNumber = 0;
                    }
                    // The hourly array is offset by one: an event at 09:xx increments index 10,
                    // and hour 23 uses index 24. This runs for every entry or exit event of a
                    // known employee, repeated ones included.
                    int time = APExternal.ToInt(dtDatetime.ToString("HH"), 0);
                    timeCount[time + 1]++;
                }
                }


            }
            catch (Exception ex)
            {
                // Failures here are written to the web server log, unlike the other loops.
                WebServerLog.SetLog(ex.ToString());
            }
        }
        /// <summary>
        /// Collects the counters, the group lists, the hourly array and the configured monitoring
        /// objects into a Hashtable, encodes it and hands the text to the mediator.
        /// </summary>
        private static void SendData()
        {
            ArrayList countArray = new ArrayList();
            Hashtable itemArray = new Hashtable();
            itemArray["countEmpNumber"] = countEmpNumber;
            itemArray["countInEmpNumber"] = countInEmpNumber;
            itemArray["countOutEmpNumber"] = countOutEmpNumber;
            itemArray["deptCount"] = deptCount.Values.ToList();
            itemArray["jobCount"] = jobCount.Values.ToList();
            itemArray["timeCount"] = timeCount;
            itemArray["MonitoringObjects"] = AcsSystem.GlobalAPConfig.UI.DataModel.MonitoringObjects;
            //实时状态信息列表（最近20条）
            List<InEmpNameModel> emplistGroup;
            lock (empList)
            {
                emplistGroup = empList.Values.ToList();
            }
            // Takes at most 20 entries, walking the copied present list from its end. With 25
            // entries, it adds indices 24 down to 5.
            for (int i = 0; i < emplistGroup.Count; i++)
            {
                if (i >= 20)
                {
                    break;
                }
                countArray.Add(emplistGroup[emplistGroup.Count - (i + 1)]);
            }
            itemArray["empList"] = countArray;

            string result = APExternal.Encode(itemArray);
            emm.Clear();
            if (mediator != null)
            {
                mediator.RealTimeEvent(result);
            }
        }

        /// <summary>
        /// Setting this to false ends the reload loop at its next wake-up.
        /// </summary>
        public static bool Relaod = true;
        /// <summary>
        /// Starts a reload loop when TimingReload is 1 or isopen is true, and each qualifying call
        /// starts its own loop. The current HH:mm is compared with the configured times value, or
        /// with 23:59 when that value is empty. On a match, the in/out state is reset through dal
        /// and the employee table is reloaded. The 59-second sleep keeps every minute checked, so a
        /// matching minute can trigger the reload once or twice.
        /// </summary>
        public static void StartTaskReload(bool isopen)
        {

            //isopen 是首次检查连接的 无条件执行
            if (AcsSystem.GlobalAPConfig.UI.DataModel.TimingReload == 1 | isopen)
            {
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        if (!Relaod)
                        {
                            break;
                        }
                        var nt = DateTime.Now.ToString("HH:mm");
                        if (string.IsNullOrEmpty(GlobalAPConfig.UI.DataModel.times))
                        {
                            if (nt == "23:59")
                            {
                                dal.UpdateInoutEmp();
                                MemoryTBHandle.VEmployee.QueryDataImportEmployee();
                            }
                        }
                        else
                        {
                            if (nt == AcsSystem.GlobalAPConfig.UI.DataModel.times)
                            {
                                dal.UpdateInoutEmp();
                                MemoryTBHandle.VEmployee.QueryDataImportEmployee();
                            }
                        }

                        Thread.Sleep(59000);
                    }
                });
            }

        }

        /// <summary>
        /// Runs the same reload on demand. It returns true when both calls finish without throwing.
        /// </summary>
        public static bool SetReload()
        {
            try
            {
                dal.UpdateInoutEmp();
                MemoryTBHandle.VEmployee.QueryDataImportEmployee();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        #endregion
    }
}
