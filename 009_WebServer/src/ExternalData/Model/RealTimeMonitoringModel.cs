/*
 * View models for real-time monitoring: counts per department or job, and one row per person with
 * their in or out state. String members start as "" so unset values are never null.
 */
namespace WebServer.ExternalData.Model
{
    /// <summary>
    /// 实时监控：部门/职务的人数与在场人数
    /// </summary>
    public class DeptUIModel
    {
        /// <summary>部门ID或职务ID</summary>
        public int id { get; set; }
        /// <summary>
        /// Starts as "", never null.
        /// </summary>
        public string name { get; set; } = "";
        /// <summary>人员总数</summary>
        public int Count { get; set; }
        /// <summary>在场人数</summary>
        public int InCount { get; set; }
    }

    /// <summary>
    /// 实时监控：一个人员及其进出状态（InAndOut 0 在场 1 不在场）
    /// </summary>
    public class InEmpNameModel
    {
        public int EmployeeID { get; set; }
        public string EmpID { get; set; } = "";
        public string EmployeeCode { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string CardNo { get; set; } = "";
        public int DeptID { get; set; }
        public string DeptName { get; set; } = "";
        public int JobID { get; set; }
        public string JobName { get; set; } = "";
        public string EventTime { get; set; } = "";
        /// <summary>
        /// The default 1 means absent, the same value UpdateInoutEmp writes in the daily reset.
        /// </summary>
        public int InAndOut { get; set; } = 1;
    }
}
