namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 访客配置
    /// </summary>
    public class MVisitorConfig
    {
        /// <summary>
        /// 使用次数
        /// </summary>
        public int Cardnum { get; set; }

        /// <summary>
        /// 分钟
        /// </summary>
        public int minute { get; set; }
    }
}
