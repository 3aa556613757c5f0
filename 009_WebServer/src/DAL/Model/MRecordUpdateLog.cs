using System;
using System.Web;

namespace WebServer.DAL.Model
{
    /// <summary>
    /// AddOneRecordUpdateLog writes every field except ID. The three DateTime values are sent as
    /// SQL datetime, so one left at DateTime.MinValue (before 1753) makes the insert fail.
    /// </summary>
    public class MRecordUpdateLog
    {
        /// <summary>
        /// 记录ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 老时间
        /// </summary>
        public DateTime OldTime { get; set; }

        /// <summary>
        /// 新时间
        /// </summary>
        public DateTime NewTime { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        public int OTpye { get; set; }

        /// <summary>
        /// 操作人员EmpID
        /// </summary>
        public string EmpID { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// 门号
        /// </summary>
        public int DoorID { get; set; }
    }
}
