namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 自定义刷脸识别
    /// </summary>
    public class MCustomizedAcsVerification1
    {
        /// <summary>
        /// 是否打开
        /// </summary>
        public string Open { get; set; }

        /// <summary>
        /// 识别超时允许时间
        /// </summary>
        public string Overtime { get; set; }

        /// <summary>
        /// 是否此功能独立控制点开启
        /// </summary>
        public string IsControl { get; set; }
    }
}
