namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 概要时间
    /// </summary>
    public class MCloseOutTime
    {
        /// <summary>
        /// 时间
        /// </summary>
        public int times { get; set; }
    }
}
