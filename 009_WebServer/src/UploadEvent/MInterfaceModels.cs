/*
 * Plain data models for people, departments and positions received through the third-party
 * interface. Almost every field is a string with a non-null starting value, so a model filled from
 * partial JSON holds empty strings or set defaults rather than nulls. Name-type fields carry text
 * as received, and the Old fields hold the earlier value used to find the record being changed.
 */
using System.Collections.Generic;

namespace UploadEvent
{
    /// <summary>
    /// 第三方接口上传的人员（字段与 TEmployee 相同，值为字符串，由 DAL 写入参数）
    /// </summary>
    public class MEmployee
    {
        /// <summary>
        /// The only numeric field; it stays 0 unless it is set.
        /// </summary>
        public int EmployeeID { get; set; }
        public string EmpID { get; set; } = "";
        public string EmployeeCode { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string CardNo { get; set; } = "";
        public string PersonCode { get; set; } = "";
        public string QRCode { get; set; } = "";
        public string Pin { get; set; } = "";
        /// <summary>0 男 1 女</summary>
        public string Sex { get; set; } = "0";
        public string Birthday { get; set; } = "";
        public string Home { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Email { get; set; } = "";
        public string DeptCode { get; set; } = "";
        /// <summary>部门名称，保存前换成部门ID</summary>
        public string DeptName { get; set; } = "";
        /// <summary>职位名称，保存前换成职位ID</summary>
        public string JobName { get; set; } = "";
        /// <summary>门禁权限组ID</summary>
        public string ACCESSID { get; set; } = "";
        /// <summary>权限组名称列表（SetBatchEmpAcs）</summary>
        public List<string> AcslistName { get; set; } = new List<string>();
        /// <summary>
        /// Starts as "1" when the caller sends no value.
        /// </summary>
        public string EmpEnable { get; set; } = "1";
        /// <summary>
        /// Defaults to the moment the object is created, stored as text in yyyy-MM-dd HH:mm:ss
        /// form.
        /// </summary>
        public string RegDate { get; set; } = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        public string EndDate { get; set; } = "";
        /// <summary>照片文件名，或 BASE64 照片（保存后换成文件名）</summary>
        public string PhotoName { get; set; } = "";
        /// <summary>
        /// Count and mode fields are text with the default "0", so they must be parsed before any
        /// arithmetic.
        /// </summary>
        public string MaxCardTimes { get; set; } = "0";
        public string CardTimesNow { get; set; } = "0";
        public string ESDMode { get; set; } = "0";
        public string isVisitor { get; set; } = "0";
        public string Note1 { get; set; } = "";
        public string Note2 { get; set; } = "";
        public string Note3 { get; set; } = "";
        public string Note4 { get; set; } = "";
        public string Note5 { get; set; } = "";
    }

    /// <summary>
    /// 第三方接口上传的部门（按 Deptcode 或 DeptName 定位；Old* 为修改前的值）
    /// </summary>
    public class MDept
    {
        public string DeptID { get; set; } = "";
        public string DeptName { get; set; } = "";
        public string Deptcode { get; set; } = "";
        /// <summary>
        /// UpDeptID starts as "0" and DeptLevel as "1" when they are not supplied.
        /// </summary>
        public string UpDeptID { get; set; } = "0";
        /// <summary>上级部门编码，保存前换成 UpDeptID</summary>
        public string UpDeptcode { get; set; } = "";
        public string DeptLevel { get; set; } = "1";
        public string OldDeptName { get; set; } = "";
        public string OldDeptcode { get; set; } = "";
    }

    /// <summary>
    /// 第三方接口上传的职位（按名称定位；OldJobName 为修改前的名称）
    /// </summary>
    public class MJob
    {
        public string JobName { get; set; } = "";
        public string OldJobName { get; set; } = "";
    }
}
