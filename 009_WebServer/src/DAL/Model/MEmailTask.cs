using System;

namespace WebServer.DAL.Model
{
    /// <summary>
    /// JsonText carries the task details as text. LastUploadTime stays DateTime.MinValue until set.
    /// </summary>
    public class MEmailTask
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 任务类型
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// 任务的信息
        /// </summary>
        public string JsonText { get; set; }
        /// <summary>
        /// 最后一次的发送时间
        /// </summary>
        public DateTime LastUploadTime { get; set; }
    }
}
