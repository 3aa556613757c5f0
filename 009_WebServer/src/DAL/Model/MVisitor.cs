using System.Web;

namespace WebServer.DAL.Model
{
    /// <summary>
    /// 访客对象
    /// </summary>
    public class MVisitor
    {
        /// <summary>
        /// SYS_USER表Empid
        /// </summary>
        public string EmpID { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 车牌号
        /// </summary>
        public string LicensePlate { get; set; }
        /// <summary>
        /// 来访部门
        /// </summary>
        public string Department { get; set; }
        /// <summary>
        /// 随行人员
        /// </summary>
        public string Entourage { get; set; }
        /// <summary>
        /// 访问时间段
        /// </summary>
        public string STime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string ETime { get; set; }
        /// <summary>
        /// 受访人位置
        /// </summary>
        public string RespondentsPosition { get; set; }
        /// <summary>
        /// 受访人手机
        /// </summary>
        public string RespondentsPhone { get; set; }
        /// <summary>
        /// 受访人名字
        /// </summary>
        public string RespondentsName { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string Sex { get; set; }
        /// <summary>
        /// 民族
        /// </summary>
        public string Nation { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string Person { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        public string QRCode { get; set; }
        /// <summary>
        /// 认证机关
        /// </summary>
        public string Issue { get; set; }
        /// <summary>
        /// 出生日期
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// 有效期限
        /// </summary>
        public string TermOfValidity { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string Photo { get; set; }
        /// <summary>
        /// 访问事由
        /// </summary>
        public string VisitorReason { get; set; }
    }
}
