using System;

namespace WebServer.Controller.SearchControl
{
    /// <summary>
    /// 搜索控制器-控制器信息
    /// </summary>
    public class ControllerModel
    {
        /// <summary>
        /// 控制器启用
        /// </summary>
        public string Number
        {
            get;set;
        }
        /// <summary>
        /// 序列号
        /// </summary>
        public string Serial
        {
            get;set;
        }
        /// <summary>
        /// IP
        /// </summary>
        public String IP
        {
            get;set;
        }
        /// <summary>
        /// 子网掩码
        /// </summary>
        public String MasK
        {
            get;set;
        }
        /// <summary>
        /// Not set by anything in this class, so it stays 0 until assigned.
        /// </summary>
        public int Port
        {
            get;set;
        }
        /// <summary>
        /// 门类型
        /// </summary>
        public String Type
        {
            get;set;
        }
        /// <summary>
        /// 时间
        /// </summary>
        public DateTime Date
        {
            // Holds DateTime.MinValue until assigned.
            get;set;
        }
    }
}
