namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// No defaults are set, so when nothing is configured every switch reads 0, which is off.
    /// </summary>
    public class MACSBaseConfig
    {
        /// <summary>
        /// 最近记录可忽略的时间段
        /// </summary>
        public int HistoryIgnoreTime { get; set; }

        /// <summary>
        /// 开启接口缓存功能 1开启
        /// </summary>
        public int IsEnableEmpCache { get; set; }

        /// <summary>
        /// 开启考勤云集成功能 1开启
        /// </summary>
        public int IsEnableKQAcs { get; set; }
    }
}
