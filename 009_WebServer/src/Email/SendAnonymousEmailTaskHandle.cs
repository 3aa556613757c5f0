/*
 * Sends queued email tasks one at a time from a background loop, using the configured host, the
 * sender address and the process's default credentials. The static constructor starts SendTask on
 * first use of the class, e.g. the first AddTask call. AddTask and the loop share TaskList under a
 * lock. Each task's result is reported through its Callback with the task ID, the attachment path
 * and a success flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Mail;

namespace WebServer.Email
{
    public static class SendAnonymousEmailTaskHandle
    {
        static SendAnonymousEmailTaskHandle()
        {
            Task.Factory.StartNew(SendTask);
        }
        /// <summary>
        /// FIFO of pending tasks; every access goes through lock(TaskList).
        /// </summary>
        static Queue<SendEmailTaskHandle.TaskModel> TaskList = new Queue<SendEmailTaskHandle.TaskModel>();
        /// <summary>
        /// 60000 ms is both the idle poll interval and the back-off after an error.
        /// </summary>
        static int taskIntervalTime = 1000 * 60;
        /// <summary>
        /// 任务处理
        /// </summary>
        private static void SendTask()
        {
            while (true)
            {
                try
                {
                    SendEmailTaskHandle.TaskModel task = null;
                    lock (TaskList)
                    {
                        // Only the dequeue is locked. Sending happens outside the lock, so AddTask
                        // isn't blocked during SMTP.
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
                        // With an empty queue the loop sleeps a full minute, so a task added just
                        // after the check can wait that long. A non-empty queue is drained without
                        // pausing between tasks.
                        Thread.Sleep(taskIntervalTime);
                    }
                }
                catch (Exception ex)
                {
                    EmailLog.SetLog(ex.ToString());
                    Thread.Sleep(taskIntervalTime);
                }
            }
        }

        /// <summary>
        /// 发送
        /// </summary>
        private static void Send(SendEmailTaskHandle.TaskModel m)
        {
            try
            {
                string host = AcsSystem.GlobalAPConfig.Email.DataModel.EmailHostName;
                using (MailMessage mms = new MailMessage())
                {
                    try
                    {
                        string from = AcsSystem.GlobalAPConfig.Email.DataModel.FromEmailAddress;
                        string subject = m.EmailSubject; //主题
                        StringBuilder strBuilder = new StringBuilder();
                        MailAddress maSend = new MailAddress(from, "");
                        mms.From = maSend;
                        string toAddress = m.ToEmailAddress;
                        // Recipients are separated by ';'. An empty segment, as from a trailing
                        // ';', makes To.Add throw, and the catch below then reports a failed send.
                        string[] toAddressList = toAddress.Split(';');
                        foreach (var to in toAddressList)
                        {
                            mms.To.Add(to);
                        }
                        strBuilder.Append("");
                        mms.Subject = subject;
                        mms.IsBodyHtml = true;
                        mms.Body = strBuilder.ToString();
                        SmtpClient sc = new SmtpClient(host);
                        sc.UseDefaultCredentials = true;
                        mms.BodyEncoding = System.Text.Encoding.GetEncoding("GB2312");
                        mms.SubjectEncoding = System.Text.Encoding.GetEncoding("GB2312");
                        // The body is the empty builder text plus the host name, so the message
                        // body is the host name alone.
                        mms.Body = strBuilder.ToString() + host;

                        if (m.attachment != null && m.attachment != "")
                        {
                            //创建附件对象，并添加到附件集合
                            Attachment mailattach = new Attachment(m.attachment, System.Net.Mime.MediaTypeNames.Application.Octet);
                            //设置附件属性
                            System.Net.Mime.ContentDisposition disposition = mailattach.ContentDisposition;
                            // The dates come from the file's own timestamps. The file must exist
                            // at the given path, or this step throws and the task is reported as
                            // failed.
                            disposition.CreationDate = System.IO.File.GetCreationTime(m.attachment);
                            disposition.ModificationDate = System.IO.File.GetLastWriteTime(m.attachment);
                            disposition.ReadDate = System.IO.File.GetLastAccessTime(m.attachment);
                            mms.Attachments.Add(mailattach);
                        }

                        sc.Send(mms);
                        // If Callback throws after a successful send, the catch below logs it and
                        // invokes Callback again with false.
                        m.Callback?.Invoke(m.TaskID, m.attachment, true);
                    }
                    catch (Exception ex)
                    {
                        EmailLog.SetLog("邮箱服务器返回错误提示:" + ex.ToString());
                        m.Callback?.Invoke(m.TaskID, m.attachment, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as reading the host setting or a
                // Callback that throws while reporting failure. No further callback is made.
                EmailLog.SetLog(ex.ToString());
            }
        }

        /// <summary>
        /// 添加任务
        /// </summary>
        public static void AddTask(SendEmailTaskHandle.TaskModel m)
        {
            lock (TaskList)
            {
                TaskList.Enqueue(m);
            }
        }
    }
}
