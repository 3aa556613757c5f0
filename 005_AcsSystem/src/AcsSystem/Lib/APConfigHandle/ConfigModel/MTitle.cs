namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 标题配置
    /// </summary>
    public class MTitle
    {
        /// <summary>
        /// 登陆标题
        /// </summary>
        public string LonginTitle { get; set; }
        /// <summary>
        /// 滚屏标题
        /// </summary>
        public string ChartTitle { get; set; }
        /// <summary>
        /// 首页标题
        /// </summary>
        public string HomeTitle { get; set; }
    }
}
