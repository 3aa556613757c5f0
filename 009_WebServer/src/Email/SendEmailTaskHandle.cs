/*
 * Sends queued emails one at a time on a background task. Callers hand a TaskModel to AddTask,
 * which enqueues it under a lock on the shared queue. The loop started by the static constructor
 * dequeues each task under the same lock and passes it to Send. Send builds the SMTP parameters
 * from the global email configuration plus the task's fields, then reports the outcome through the
 * task's callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;


namespace WebServer.Email
{
    public static class SendEmailTaskHandle
    {
        /// <summary>
        /// Runs on first use of the class, such as the first AddTask call, so the worker loop
        /// starts before any task can be queued.
        /// </summary>
        static SendEmailTaskHandle()
        {
            Task.Factory.StartNew(SendTask);
        }
        /// <summary>
        /// Shared by AddTask and the worker loop; every access locks on this queue.
        /// </summary>
        static Queue<TaskModel> TaskList = new Queue<TaskModel>();
        /// <summary>
        /// 60000 ms, so a task added while the worker sleeps can wait up to one minute before it is
        /// sent.
        /// </summary>
        static int taskIntervalTime = 1000 * 60;
        /// <summary>
        /// 任务处理
        /// </summary>
        private static void SendTask()
        {
            // Never exits; after a successful send it loops at once to take the next task, and it
            // only sleeps when the queue is empty.
            while (true)
            {
                try
                {
                    TaskModel task = null;
                    // Only the dequeue is locked, so AddTask is not blocked while an email is
                    // being sent.
                    lock (TaskList)
                    {
                        if (TaskList.Count > 0)
                        {
                            task = TaskList.Dequeue();
                        }
                    }
                    if (task != null)
                    {
                        Send(task);
                    }
                    else
                    {
                        Thread.Sleep(taskIntervalTime);
                    }
                }
                catch (Exception ex)
                {
                    EmailLog.SetLog(ex.ToString());
                    // Backs off for a minute after an unexpected error so a repeating failure does
                    // not spin the loop.
                    Thread.Sleep(taskIntervalTime);
                }
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        private static void Send(TaskModel m)
        {
            try
            {
                EmailParms ep = new EmailParms()
                {
                    EmailBody = m.EmailBody,
                    EmailHostName = AcsSystem.GlobalAPConfig.Email.DataModel.EmailHostName,
                    EmailPersonName = m.EmailPersonName,
                    EmailPort = APExternal.ToInt(AcsSystem.GlobalAPConfig.Email.DataModel.EmailPort, 25),
                    EmailPriority = "normal",
                    EmailSubject = m.EmailSubject,
                    EncodingType = "UTF8",
                    FromEmailAddress = AcsSystem.GlobalAPConfig.Email.DataModel.FromEmailAddress,
                    FromEmailPassword = AcsSystem.GlobalAPConfig.Email.DataModel.FromEmailPassword,
                    isBodyHtml = false,
                    isEnableSsl = AcsSystem.GlobalAPConfig.Email.DataModel.EmailType == "1",
                    ToEmailAddress = m.ToEmailAddress,
                    ToEmailAddress2 = m.ToEmailAddress,
                    attachment = ""
                };
                // Any value other than the empty string, null included, replaces the empty
                // default.
                if (m.attachment != "")
                {
                    ep.attachment = m.attachment;
                }
                string err = "";
                // On failure, err receives the error text returned by SendingEmail, which is then
                // logged.
                if (new Email.SendEmail().SendingEmail(ep, ref err))
                {
                    // The callback's return value is ignored.
                    m.Callback?.Invoke(m.TaskID, ep.attachment, true);
                }
                else
                {
                    EmailLog.SetLog("邮箱服务器返回错误提示:" + err);
                    m.Callback?.Invoke(m.TaskID, ep.attachment, false);
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown, the callback is never invoked.
                EmailLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// 添加任务
        /// </summary>
        public static void AddTask(TaskModel m)
        {
            lock (TaskList)
            {
                TaskList.Enqueue(m);
            }
        }

        /// <summary>
        /// 邮箱发送任务
        /// </summary>
        public class TaskModel
        {
            /// <summary>
            /// 回调
            /// </summary> 
            public Func<string, string, bool, string> Callback { get; set; }
            /// <summary>
            /// 任务ID
            /// </summary>
            public string TaskID { get; set; }

            /// <summary>
            /// 邮箱内容
            /// </summary>
            public string EmailBody { get; set; }

            /// <summary>
            /// 发件人姓名
            /// </summary>
            public string EmailPersonName { get; set; }

            /// <summary>
            /// 邮箱主题
            /// </summary>
            public string EmailSubject { get; set; }

            /// <summary>
            /// 收件人地址
            /// </summary>
            public string ToEmailAddress { get; set; }

            /// <summary>
            /// 附件
            /// </summary>
            public string attachment { get; set; }
        }
    }
}
