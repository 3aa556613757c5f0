namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// 单点登录配置
    /// </summary>
    public class MSingleSign
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int IsOpen { get; set; }
        /// <summary>
        /// 单点登录Key
        /// </summary>
        public string SingleSignKey { get; set; }
    }
}
