namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 不显示非法事件
    /// </summary>
    public class MNotShowBadEvent
    {
        /// <summary>
        /// 是否开启不显示非法事件
        /// </summary>
        public int isOpen { get; set; }

    }
}
