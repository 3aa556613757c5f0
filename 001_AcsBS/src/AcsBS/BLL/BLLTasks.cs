/*
 * Holds three business classes. The first builds a 30-day chart of daily swipe counts from TEvent.
 * The second handles create, read, update and delete for email tasks, plus a test send. The third
 * handles create, read, update and delete for employee strategies. Email tasks and strategies are
 * decoded from JSON into model objects, then updated when the ID is positive and added otherwise.
 * Each strategy save or delete reloads the in-memory strategy cache right after the DAL call, so
 * cached reads see the change.
 */
using System;
using System.Collections;
using System.Data;
using WebServer;
using WebServer.DAL;
using WebServer.DAL.Model;
using WebServer.Email;

namespace AcsBS.BLL
{
    /// <summary>
    /// 统计: 近30日刷卡次数
    /// </summary>
    public class BLLCountChart
    {
        /// <summary>
        /// vfrm(默认今天)往前30天的每日刷卡数 [{Day,Count}], 可按关键字(姓名/工号)、部门、职务过滤
        /// </summary>
        public object OneDayCardCount(string UserID, string key, string vfrm, int DeptID, int JobID)
        {
            // The window ends at midnight after the chosen day and covers 30 whole days. For
            // example, a vfrm of day D gives End = D+1 00:00 and Start = D-29 00:00, so D itself
            // is included.
            DateTime end = APExternal.ToDate(vfrm, DateTime.Now).Date.AddDays(1);
            DateTime start = end.AddDays(-30);
            Hashtable param = new Hashtable();
            param["Start"] = start;
            param["End"] = end;
            param["Key"] = key ?? "";
            string sql = "select convert(varchar(10),e.EventTime,120) as Day, count(*) as Count from TEvent e left join TEmployee t on t.EmployeeID=e.EmployeeID"
                + " where e.EventTime>=@Start and e.EventTime<@End and e.EmployeeID>0";
            if (!string.IsNullOrEmpty(key))
                sql += " and (t.EmployeeName like '%'+@Key+'%' or t.EmployeeCode like '%'+@Key+'%')";
            // A department or job id of zero or less means no filter.
            if (DeptID > 0)
            {
                param["DeptID"] = DeptID;
                sql += " and t.DeptID=@DeptID";
            }
            if (JobID > 0)
            {
                param["JobID"] = JobID;
                sql += " and t.JobID=@JobID";
            }
            // Style 120 cut to varchar(10) gives yyyy-MM-dd text, the same form that is used as
            // the dictionary key below.
            sql += " group by convert(varchar(10),e.EventTime,120) order by Day";
            Hashtable counts = new Hashtable();
            foreach (Hashtable r in DBSys.Select(sql, param))
                counts[APExternal.ToString(r["Day"], "")] = APExternal.ToInt(r["Count"]);
            ArrayList ret = new ArrayList();
            // Every day in the window gets an entry, with 0 for days the query did not return, so
            // the result always has 30 items in date order.
            for (DateTime d = start; d < end; d = d.AddDays(1))
            {
                Hashtable h = new Hashtable();
                h["Day"] = d.ToString("yyyy-MM-dd");
                // The lookup uses the same yyyy-MM-dd string that the query rows were stored
                // under.
                h["Count"] = counts.ContainsKey(h["Day"]) ? counts[h["Day"]] : 0;
                ret.Add(h);
            }
            return ret;
        }
    }

    /// <summary>
    /// 邮件任务 → DALEmailTask; data {ID,Type,JsonText|其它字段}
    /// </summary>
    public class BLLEmailTask
    {
        /// <summary>新增(ID&lt;=0)或修改, 返回影响行数</summary>
        public int AddOneEmailTask(string data)
        {
            Hashtable h = APExternal.Decode(data) as Hashtable;
            if (h == null)
                return 0;
            MEmailTask m = new MEmailTask();
            // An ID greater than 0 selects the update below; otherwise a new task is added.
            m.ID = APExternal.ToInt(h["ID"]);
            m.Type = APExternal.ToInt(h["Type"]);
            // A string JsonText is stored as it is, and an object is encoded. If JsonText is
            // absent, the whole decoded request is stored as the task's JSON.
            m.JsonText = h["JsonText"] is string ? (string)h["JsonText"] : APExternal.Encode(h["JsonText"] ?? h);
            // LastUploadTime is set to the current time on both add and update.
            m.LastUploadTime = DateTime.Now;
            return m.ID > 0 ? WebServer.DAL.DALEmailTask.DALEmailTask.UpdateOneEmailTask(m) : WebServer.DAL.DALEmailTask.DALEmailTask.AddOneEmailTask(m);
        }
        public int DeleteOneEmailTask(string id)
        {
            return WebServer.DAL.DALEmailTask.DALEmailTask.DeleteOneEmailTask(APExternal.ToInt(id));
        }
        public object QueryOneEmailTask(string id)
        {
            return WebServer.DAL.DALEmailTask.DALEmailTask.QueryOneEmailTask(APExternal.ToInt(id));
        }
        public object QueryEmailTaskList(string type)
        {
            return WebServer.DAL.DALEmailTask.DALEmailTask.QueryEmailTaskList(APExternal.ToInt(type));
        }
        /// <summary>
        /// 测试发送: 给任务的 EmailAddress 发一封测试邮件(任务名为主题)
        /// </summary>
        public void TestSend(string id)
        {
            // An unknown id returns without sending anything.
            DataTable dt = WebServer.DAL.DALEmailTask.DALEmailTask.QueryOneEmailTask(APExternal.ToInt(id));
            if (dt == null || dt.Rows.Count == 0)
                return;
            // The task's settings are read from its JsonText column. Text that does not decode to
            // an object gives an empty table, so the defaults below apply.
            Hashtable json = APExternal.Decode(APExternal.ToString(dt.Rows[0]["JsonText"], "")) as Hashtable ?? new Hashtable();
            SendEmailTaskHandle.TaskModel m = new SendEmailTaskHandle.TaskModel();
            m.TaskID = id;
            // When no TaskName is stored, the subject defaults to Test.
            m.EmailSubject = APExternal.ToString(json["TaskName"], "Test");
            m.EmailBody = "Test mail: " + m.EmailSubject + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            m.ToEmailAddress = APExternal.ToString(json["EmailAddress"], "");
            m.attachment = "";
            // The mail is handed to SendEmailTaskHandle.AddTask only when an address is stored; an
            // empty address sends nothing.
            if (m.ToEmailAddress != "")
                SendEmailTaskHandle.AddTask(m);
        }
    }

    /// <summary>
    /// 人员策略 → DALEmpStrategy; data {ID,SType,JsonData|其它字段}; 保存后重载缓存
    /// </summary>
    public class BLLEmpStrategy
    {
        public int AddOneEmpStrategy(string data)
        {
            Hashtable h = APExternal.Decode(data) as Hashtable;
            if (h == null)
                return 0;
            MEmpStrategy m = new MEmpStrategy();
            m.ID = APExternal.ToInt(h["ID"]);
            m.SType = APExternal.ToInt(h["SType"]);
            // This follows the same rule as email tasks: string JsonData is stored as it is, an
            // object is encoded, and absent JsonData stores the whole request.
            m.JsonData = h["JsonData"] is string ? (string)h["JsonData"] : APExternal.Encode(h["JsonData"] ?? h);
            int n = m.ID > 0 ? DALEmpStrategy.UpdateOneEmpStrategy(m) : DALEmpStrategy.AddOneEmpStrategy(m);
            // The cache is reloaded after every save so that QueryCacheEmpStrategyList reflects
            // the change, whatever count the DAL returned.
            MemoryTBHandle.EmpStrategy.Load();
            return n;
        }
        public int DeleteOneEmpStrategy(string id)
        {
            int n = DALEmpStrategy.DeleteOneEmpStrategy(APExternal.ToInt(id));
            // The cache is reloaded after a delete too, even when no row was removed.
            MemoryTBHandle.EmpStrategy.Load();
            return n;
        }
        public object QueryOneEmpStrategy(string id)
        {
            return DALEmpStrategy.QueryOneEmpStrategy(APExternal.ToInt(id));
        }
        public object QueryEmpStrategyList(string type)
        {
            return DALEmpStrategy.QueryEmpStrategyList(APExternal.ToInt(type));
        }
        /// <summary>缓存中的策略</summary>
        public object QueryCacheEmpStrategyList(string type)
        {
            // Reads from the in-memory cache instead of the database, and passes type through as
            // text.
            return MemoryTBHandle.EmpStrategy.GetAllEmpStrategy(type);
        }
    }
}
