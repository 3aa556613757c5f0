namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 首页操作提示
    /// </summary>
    public class MHomeOperationTip
    {
        /// <summary>
        /// 是否隐藏提示
        /// </summary>
        public string isHide { get; set; }
    }
}
