/*
 * Sends one message synchronously over SMTP, using settings carried by an EmailParms: sender
 * credentials, host, port, SSL, encoding, priority and an optional attachment. SendingEmail
 * returns true on success. On an SmtpException it returns false and puts the status code, message
 * and inner message into errMsg. Other exceptions, such as a malformed address or a missing
 * attachment file, are not caught and reach the caller.
 */
using System;
using System.Text;
using System.Net.Mail;
using System.Net;

namespace WebServer.Email
{
    public class SendEmail
    {
        public SendEmail()
        {

        }

        public bool SendingEmail(EmailParms Email, ref string errMsg)
        {
            using (MailMessage mail = new MailMessage())
            {
                Encoding EmailCode;
                // The recognized names are UTF7, UTF8, UTF32 and ASCII, matched case-sensitively;
                // anything else, including null, falls back to Encoding.Default. The chosen
                // encoding applies to the sender display name, the subject and the body.
                switch (Email.EncodingType)
                {
                    case "UTF7":
                        EmailCode = Encoding.UTF7;
                        break;
                    case "UTF8":
                        EmailCode = Encoding.UTF8;
                        break;
                    case "UTF32":
                        EmailCode = Encoding.UTF32;
                        break;
                    case "ASCII":
                        EmailCode = Encoding.ASCII;
                        break;
                    default:
                        EmailCode = Encoding.Default;
                        break;
                }

                // 收件人
                if (Email.ToEmailAddress.Trim() != "")
                    mail.To.Add(Email.ToEmailAddress);   // 收件人
                // The second address also goes into To. Either field may hold several
                // comma-separated addresses, which MailAddressCollection.Add accepts, and blank
                // fields are skipped.
                if (Email.ToEmailAddress2.Trim() != "")
                    mail.To.Add(Email.ToEmailAddress2);  // 第二收件人
                mail.From = new MailAddress(Email.FromEmailAddress, Email.EmailPersonName, EmailCode);
                mail.Subject = Email.EmailSubject;
                mail.SubjectEncoding = EmailCode;
                mail.Body = Email.EmailBody;
                mail.BodyEncoding = EmailCode;
                // Both branches leave IsBodyHtml equal to isBodyHtml.
                if (Email.isBodyHtml == false)
                {
                    mail.IsBodyHtml = Email.isBodyHtml;
                }
                else
                {
                    mail.IsBodyHtml = true;
                }
                // Only "normal" and "low" lower the priority. Any other value, including null or
                // "Normal", sends at High.
                switch (Email.EmailPriority)
                {
                    case "normal":
                        mail.Priority = MailPriority.Normal;
                        break;
                    case "low":
                        mail.Priority = MailPriority.Low;
                        break;
                    default:
                        mail.Priority = MailPriority.High;
                        break;
                }
                if (Email.attachment != null && Email.attachment != "")
                {
                    //创建附件对象，并添加到附件集合
                    Attachment mailattach = new Attachment(Email.attachment, System.Net.Mime.MediaTypeNames.Application.Octet);
                    //设置附件属性
                    System.Net.Mime.ContentDisposition disposition = mailattach.ContentDisposition;
                    disposition.CreationDate = System.IO.File.GetCreationTime(Email.attachment);
                    disposition.ModificationDate = System.IO.File.GetLastWriteTime(Email.attachment);
                    disposition.ReadDate = System.IO.File.GetLastAccessTime(Email.attachment);
                    mail.Attachments.Add(mailattach);
                }

                // The credentials are always the sender address and password. Port and host come
                // straight from the parameters, with no defaults applied here.
                SmtpClient s = new SmtpClient();
                s.Credentials = new NetworkCredential(Email.FromEmailAddress, Email.FromEmailPassword);
                s.Port = Email.EmailPort;
                s.Host = Email.EmailHostName;
                s.EnableSsl = Email.isEnableSsl;
                // The timeout is 15 minutes (1000 × 60 × 15 = 900000 ms), so a stalled server can
                // block the caller that long.
                s.Timeout = 1000 * 60*15;
                try
                {
                    s.Send(mail);
                    mail.Dispose();
                    return true;
                }
                catch (SmtpException smtpEx)
                {
                    // The message reads the status code and text, then "内部异常: " followed by the
                    // inner exception's message, or nothing when there is no inner exception.
                    string errorMsg = string.Format("SMTP错误: 代码={0}, 消息={1}", smtpEx.StatusCode, smtpEx.Message) + "内部异常: " + smtpEx.InnerException?.Message;
                    errMsg = errorMsg;
                    mail.Dispose();
                    return false;
                }
            }
        }
    }
    /// <summary>
    /// Plain field bag passed to SendingEmail. EncodingType expects UTF7, UTF8, UTF32 or ASCII.
    /// EmailPriority expects normal or low, and anything else means High. attachment is a file
    /// path, or null or empty for none.
    /// </summary>
    public class EmailParms
    {
        /// <summary>
        /// 收件人
        /// </summary>
        public string ToEmailAddress;   // 收件人
        /// <summary>
        /// 抄送
        /// </summary>
        public string ToEmailAddress2;  // 抄送
        /// <summary>
        /// 发件人
        /// </summary>
        public string FromEmailAddress;
        /// <summary>
        /// 发件人密码
        /// </summary>
        public string FromEmailPassword;
        /// <summary>
        /// 邮件主题
        /// </summary>
        public string EmailSubject;
        /// <summary>
        /// 邮件内容
        /// </summary>
        public string EmailBody;
        /// <summary>
        /// 发件人姓名
        /// </summary>
        public string EmailPersonName;
        /// <summary>
        /// 发件人邮箱服务器
        /// </summary>
        public string EmailHostName;
        /// <summary>
        /// 邮件优先级
        /// </summary>
        public string EmailPriority;
        /// <summary>
        /// 发件人邮箱服务端口号
        /// </summary>
        public int EmailPort;
        /// <summary>
        /// 是否加密
        /// </summary>
        public bool isEnableSsl;
        /// <summary>
        /// Html格式
        /// </summary>
        public bool isBodyHtml;
        /// <summary>
        /// 编码类型
        /// </summary>
        public string EncodingType;
        /// <summary>
        /// 附件
        /// </summary>
        public string attachment;
    }
}
