namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 掉线检测配置
    /// </summary>
    public class MDropDetection
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int isOpen { get; set; }

        /// <summary>
        /// 检测时间
        /// </summary>
        public int time { get; set; }

    }
}
