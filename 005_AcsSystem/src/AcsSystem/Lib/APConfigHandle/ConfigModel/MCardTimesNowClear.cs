namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 卡次数清零
    /// </summary>
    public class MCardTimesNowClear
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int IsOpen { get; set; }
        /// <summary>
        /// 小时
        /// </summary>
        public int Hours { get; set; }

        /// <summary>
        /// 分钟
        /// </summary>
        public int Minutes { get; set; }
    }
}
