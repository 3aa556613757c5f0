namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 客户信息配置
    /// </summary>
    public class MCustomerInfo
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        public string FirstClient { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string SecondClient { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 机型
        /// </summary>
        public string Machine { get; set; }
    }
}
