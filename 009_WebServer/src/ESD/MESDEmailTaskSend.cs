using System;
namespace WebServer.ESD
{
    /// <summary>
    /// This is a plain data holder for an emailed report task. Apart from LastUploadTime, every
    /// member is a string, including the times, thresholds and intervals, so parsing and validation
    /// are left to the code that reads them. The comment on CirculateType names day, week and month
    /// as its values. Nothing here checks that.
    /// </summary>
    public class MESDEmailTaskSend
    {
        /// <summary>
        /// 表ID
        /// </summary>
        public string TaskID { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime LastUploadTime { get; set; }

        /// <summary>
        /// 职务
        /// </summary>
        public string inJob { get; set; }
        /// <summary>
        /// ESD测试类型合格人数
        /// </summary>
        public string ESDNumberQualified { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public string inAccess { get; set; }
        /// <summary>
        /// ESD测试类型合格统计
        /// </summary>
        public string ESDQualified { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartTime { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        public string inDept { get; set; }
        /// <summary>
        /// ESD测试刷卡次数统计
        /// </summary>
        public string ESDCardTestCount { get; set; }

        /// <summary>
        /// ESD未测试人员
        /// </summary>
        public string ESDNoTestNumber { get; set; }
        /// <summary>
        /// 位置
        /// </summary>
        public string inDoor { get; set; }

        /// <summary>
        /// 定时发送
        /// </summary>
        public string Timing { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        public string inControl { get; set; }
        /// <summary>
        /// 循环类型，day,week,month
        /// </summary>
        public string CirculateType { get; set; }
        /// <summary>
        /// 发送邮件
        /// </summary>
        public string EmailAddress { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndTime { get; set; }
        /// <summary>
        /// 下次发送时间
        /// </summary>
        public string SendTime { get; set; }
        /// <summary>
        /// 间隔时间
        /// </summary>
        public string IntervalTime { get; set; }
        /// <summary>
        /// 发送门限 
        /// </summary>
        public string SendThreshold { get; set; }
        /// <summary>
        /// ESD模式
        /// </summary>
        public string inMode { get; set; }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string TaskName { get; set; }
        /// <summary>
        /// 结果
        /// </summary>
        public string inResult { get; set; }
        /// <summary>
        /// ESD功能事件
        /// </summary>
        public string inESDEvent { get; set; }


        /// <summary>
        /// ESD详细报表
        /// </summary>
        public string ESDDetailed { get; set; }

        /// <summary>
        /// ESD考勤统计
        /// </summary>
        public string ESDKQ { get; set; }

    }
}
