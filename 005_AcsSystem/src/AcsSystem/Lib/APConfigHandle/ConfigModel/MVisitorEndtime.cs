namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 访客结束时间配置
    /// </summary>
    public class MVisitorEndtime
    {
        /// <summary>
        /// 分钟
        /// </summary>
        public int minute { get; set; }
    }
}
