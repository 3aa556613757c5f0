/*
 * Sends the daily ESD report mails. SatrtTask loads the type-1 tasks through Reload and then
 * starts one background thread that calls CheckTasks every 30 seconds. CheckTasks works on the
 * shared task list. For each task whose time of day has been reached and that has not been sent
 * today, it queues a mail with a BuildBody body through SendEmailTaskHandle.AddTask, then stores
 * the send time in memory and in the database. Tasks are read from the database only in Reload, so
 * edits to task rows take effect only after Reload is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading;
using WebServer.DAL.DALEmailTask;
using WebServer.Email;

namespace WebServer
{
    /// <summary>
    /// 静电日报邮件：EmailTask 中 Type=1 的任务（JsonText {time "HH:mm", ToEmailAddress, EmailSubject, EmailPersonName}），
    /// 每天到点把当天静电测试明细数与应测未测名单发给收件人（SendEmailTaskHandle），并记下 LastUploadTime
    /// </summary>
    public static class ESDEmailTaskHandle
    {
        /// <summary>EmailTask.Type：静电日报</summary>
        public const int ESDTaskType = 1;
        /// <summary>
        /// Guards isStart and the tasks reference.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Each entry is the decoded JsonText plus "ID" and a DateTime "LastUploadTime". The list
        /// stays null until the first Reload.
        /// </summary>
        private static List<Hashtable> tasks;
        private static bool isStart = false;

        /// <summary>
        /// 启动检查线程（每 30 秒），只启动一次
        /// </summary>
        public static void SatrtTask()
        {
            // The flag is checked and set under the lock, so concurrent callers start at most one
            // thread; any later call returns without reloading.
            lock (locker)
            {
                if (isStart) return;
                isStart = true;
            }
            // Tasks are loaded before the thread starts, so the first check already sees them.
            Reload();
            Thread t = new Thread(() =>
            {
                while (isStart)
                {
                    // A failing check is logged and tried again on the next pass; the loop keeps
                    // running.
                    try { CheckTasks(DateTime.Now); }
                    catch (Exception ex) { WebServerLog.SetLog("ESDEmailTaskHandle:" + ex.Message); }
                    // A 30-second pass means every minute is checked. Because the check uses "not
                    // earlier than", a skipped minute still sends later the same day.
                    Thread.Sleep(30 * 1000);
                }
            });
            // A background thread does not keep the process alive at shutdown.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 重新读取任务（任务增删改后调用）
        /// </summary>
        public static void Reload()
        {
            List<Hashtable> list = new List<Hashtable>();
            DataTable dt = DALEmailTask.QueryEmailTaskList(ESDTaskType);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // If JsonText does not decode to an object, the task becomes an empty table
                    // with no "time", so CheckTasks skips it.
                    Hashtable task = APExternal.Decode(APExternal.ToString(dr["JsonText"], "")) as Hashtable ?? new Hashtable();
                    task["ID"] = APExternal.ToString(dr["ID"], "");
                    // With no earlier send, MinValue is used; its date never equals today, so the
                    // task is due.
                    task["LastUploadTime"] = APExternal.ToDate(dr["LastUploadTime"], DateTime.MinValue);
                    list.Add(task);
                }
            }
            // The whole list reference is replaced, so a CheckTasks pass already running keeps
            // working on the list it took.
            lock (locker) { tasks = list; }
        }

        /// <summary>
        /// 到点且今天未发的任务：发邮件并记录时间
        /// </summary>
        public static void CheckTasks(DateTime now)
        {
            List<Hashtable> list;
            // Before the first Reload an empty list is used, so nothing is sent.
            lock (locker) { list = tasks ?? new List<Hashtable>(); }
            foreach (Hashtable task in list)
            {
                string time = APExternal.ToString(task["time"], "");
                // The comparison is ordinal, character by character, and matches clock order only
                // for two-digit "HH:mm". With time "08:30", a check at 08:29 skips, while checks
                // at 08:30 and any later time that day go on.
                if (time == "" || string.CompareOrdinal(now.ToString("HH:mm"), time) < 0) continue;
                // This limits sending to once per calendar day.
                if (((DateTime)task["LastUploadTime"]).Date == now.Date) continue;
                string to = APExternal.ToString(task["ToEmailAddress"], "");
                // With no address no mail is queued, but the task is still marked as done for
                // today below.
                if (to != "")
                {
                    SendEmailTaskHandle.TaskModel m = new SendEmailTaskHandle.TaskModel();
                    m.TaskID = APExternal.ToString(task["ID"], "");
                    m.ToEmailAddress = to;
                    m.EmailPersonName = APExternal.ToString(task["EmailPersonName"], "");
                    // If no subject is set, the subject is "ESD " followed by the date.
                    m.EmailSubject = APExternal.ToString(task["EmailSubject"], "ESD " + now.ToString("yyyy-MM-dd"));
                    m.EmailBody = BuildBody(now);
                    SendEmailTaskHandle.AddTask(m);
                }
                // Storing the time in memory stops the next 30-second pass from sending again.
                // Storing it in the database keeps the mark after a Reload or a restart.
                task["LastUploadTime"] = now;
                DALEmailTask.UpdateEmailTaskLastUploadTime(APExternal.ToString(task["ID"], ""), now);
            }
        }

        /// <summary>
        /// Queries PAntistatic over the whole day, from 00:00:00 to 23:59:59. It writes the "total"
        /// of the detail query as a heading, then writes one table row per employee in the
        /// not-tested result; the department and ESD name cells are left blank when those columns
        /// are missing.
        /// </summary>
        private static string BuildBody(DateTime day)
        {
            PAntistatic p = new PAntistatic();
            Hashtable param = new Hashtable();
            param["STime"] = day.ToString("yyyy-MM-dd") + " 00:00:00";
            param["ETime"] = day.ToString("yyyy-MM-dd") + " 23:59:59";
            // Each query gets its own copy of the parameters.
            Hashtable detailed = p.GetESDDetailed((Hashtable)param.Clone());
            Hashtable noTest = p.GetESDNoTestNumber((Hashtable)param.Clone());
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<p>" + day.ToString("yyyy-MM-dd") + " ESD: " + APExternal.ToInt(detailed["total"], 0) + "</p>");
            sb.AppendLine("<table border=\"1\"><tr><th>EmployeeCode</th><th>EmployeeName</th><th>DeptName</th><th>ESDName</th></tr>");
            DataTable dt = noTest["data"] as DataTable;
            if (dt != null)
            {
                foreach (DataRow r in dt.Rows)
                {
                    sb.AppendLine("<tr><td>" + r["EmployeeCode"] + "</td><td>" + r["EmployeeName"] + "</td><td>" +
                        (dt.Columns.Contains("DeptName") ? r["DeptName"] : "") + "</td><td>" + (dt.Columns.Contains("ESDName") ? r["ESDName"] : "") + "</td></tr>");
                }
            }
            sb.AppendLine("</table>");
            return sb.ToString();
        }
    }
}
