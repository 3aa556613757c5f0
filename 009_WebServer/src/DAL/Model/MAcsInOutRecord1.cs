using System;
using System.Web;

namespace WebServer.DAL.Model
{
    /// <summary>
    /// 进出视图验证记录实体类
    /// </summary>
    public class MAcsInOutRecord1
    {
        /// <summary>
        /// 员工EmpID
        /// </summary>
        public String EmpID { get; set; }
        /// <summary>
        /// 进记录时间
        /// </summary>
        public String STime { get; set; }
        /// <summary>
        /// 出记录时间
        /// </summary>
        public string ETime { get; set; }
        /// <summary>
        /// 进出判断结果0正常1非正常
        /// </summary>
        public int JudgeResult { get; set; }
        /// <summary>
        /// 进门编号
        /// </summary>
        public int SDoorID { get; set; } = 0;
        /// <summary>
        /// 出门编号
        /// </summary>
        public int EDoorID { get; set; } = 0;
        /// <summary>
        /// 读卡器进
        /// </summary>
        public int SReader { get; set; } = 0;
        /// <summary>
        /// 读卡器出
        /// </summary>
        public int EReader { get; set; } = 0;
    }
}
