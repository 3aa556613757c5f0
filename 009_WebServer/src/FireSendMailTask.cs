/*
 * Sends fire alarm mails. At most one run per 60 seconds goes ahead. Each run reads every type-2
 * task, queues a mail for each one that has an address through SendEmailTaskHandle.AddTask, and
 * stores the send time for that task.
 */
using System;
using System.Data;
using System.Collections;
using WebServer.DAL.DALEmailTask;
using WebServer.Email;

namespace WebServer
{
    /// <summary>
    /// 消防报警邮件：EmailTask 中 Type=2 的任务（JsonText {ToEmailAddress, EmailSubject, EmailPersonName}），
    /// 报警时发给收件人；一分钟内只发一次
    /// </summary>
    public static class FireSendMailTask
    {
        /// <summary>EmailTask.Type：消防报警</summary>
        public const int FireTaskType = 2;
        private static DateTime lastSend = DateTime.MinValue;
        private static readonly object locker = new object();

        /// <summary>
        /// Goes ahead only if 60 seconds have passed since the last accepted call, then queues one
        /// mail per task that has an address.
        /// </summary>
        public static void FireSendMail()
        {
            lock (locker)
            {
                // The check and the update share the lock, so alarms arriving together give one
                // run. The time is stored before sending, so a run that fails still blocks calls
                // for a minute: a call at second 0 sends, one at second 59 returns, and one at
                // second 60 sends.
                if ((DateTime.Now - lastSend).TotalSeconds < 60) return;
                lastSend = DateTime.Now;
            }
            try
            {
                DataTable dt = DALEmailTask.QueryEmailTaskList(FireTaskType);
                if (dt == null) return;
                foreach (DataRow dr in dt.Rows)
                {
                    Hashtable task = APExternal.Decode(APExternal.ToString(dr["JsonText"], "")) as Hashtable;
                    // Tasks whose JSON cannot be read, or that have no address, are skipped.
                    if (task == null) continue;
                    string to = APExternal.ToString(task["ToEmailAddress"], "");
                    if (to == "") continue;
                    SendEmailTaskHandle.TaskModel m = new SendEmailTaskHandle.TaskModel();
                    m.TaskID = APExternal.ToString(dr["ID"], "");
                    m.ToEmailAddress = to;
                    m.EmailPersonName = APExternal.ToString(task["EmailPersonName"], "");
                    // If no subject is set, "Fire alarm" is used.
                    m.EmailSubject = APExternal.ToString(task["EmailSubject"], "Fire alarm");
                    m.EmailBody = "<p>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 消防报警 / Fire alarm</p>";
                    SendEmailTaskHandle.AddTask(m);
                    DALEmailTask.UpdateEmailTaskLastUploadTime(m.TaskID, DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining tasks for this run; the next alarm after 60
                // seconds tries again.
                WebServerLog.SetLog("FireSendMailTask:" + ex.Message);
            }
        }
    }
}
