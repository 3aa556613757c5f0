namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 首页加载配置
    /// </summary>
    public class MHomeLoad
    {
        /// <summary>
        /// 切换首页功能
        /// </summary>
        public int isChange {get;set;}

        #region 智能退出功能
        /// <summary>
        /// 是否开启智能退出
        /// </summary>
        public string IsSmartExit {get;set;}
        /// <summary>
        /// 智能退出时间
        /// </summary>
        public string SmartExitTime {get;set;}

        #endregion

        /// <summary>
        /// 是否开启公司部门人群动态查询
        /// </summary>
        public string IsGESD { get; set; }

    }
}
