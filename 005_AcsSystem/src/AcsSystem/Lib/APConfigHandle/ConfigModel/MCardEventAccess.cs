namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 卡事件权限 两属下控制
    /// </summary>
    public class MCardEventAccess
    {
        /// <summary>
        /// 开启 1开启  0关闭
        /// </summary>
        public int Open { get; set; }
    }
}
