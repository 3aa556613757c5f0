namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 停留时间
    /// </summary>
    public class MStayTime
    {
        /// <summary>
        /// 时间
        /// </summary>
        public int times { get; set; }
    }
}
