using System;

namespace WebServer.HttpCard.Model
{
    /// <summary>
    /// HTTP验证用的人员数据（由 VEmployee 缓存行得到）
    /// </summary>
    public class MHttpEmployee
    {
        /// <summary>
        /// EmployeeID is the int key and EmpID a separate string. Card replies read CardNo and
        /// EmployeeName.
        /// </summary>
        public int EmployeeID { get; set; }
        public string EmpID { get; set; } = "";
        public string EmployeeCode { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string CardNo { get; set; } = "";
        public string PersonCode { get; set; } = "";
        public string QRCode { get; set; } = "";
        public string Home { get; set; } = "";
        public string HTMP { get; set; } = "";
        public int DeptID { get; set; }
        public string DeptName { get; set; } = "";
        public int JobID { get; set; }
        public int ACCESSID { get; set; }
        public int InAndOut { get; set; }
        public bool Deleted { get; set; }
        public bool EmpEnable { get; set; } = true;
        /// <summary>
        /// Unset EndDate is DateTime.MaxValue and the other dates are DateTime.MinValue, not the
        /// current time. EmpEnable starts true.
        /// </summary>
        public DateTime EndDate { get; set; } = DateTime.MaxValue;
        public DateTime RegDate { get; set; } = DateTime.MinValue;
        public DateTime Birthday { get; set; } = DateTime.MinValue;
        public DateTime LastUpdate { get; set; } = DateTime.MinValue;
        public int EmpStrategyID { get; set; }
        /// <summary>
        /// 1=访客
        /// </summary>
        public int isVisitor { get; set; }
        public int CardTimesNow { get; set; }
        public int MaxCardTimes { get; set; }
    }
}
