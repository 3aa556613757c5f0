namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MLED
    {
        /// <summary>
        /// LED显示类型
        /// </summary>
        public int LedType { get; set; }
        /// <summary>
        /// 分时时长
        /// </summary>
        public string TaskAllTime { get; set; }
    }
}
