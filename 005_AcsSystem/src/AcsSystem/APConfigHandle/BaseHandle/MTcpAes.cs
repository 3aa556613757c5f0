namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// Tcp AES加密配置
    /// </summary>
    public class MTcpAes
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int IsOpen { get; set; }
        /// <summary>
        /// AES密钥
        /// </summary>
        public string AesKey { get; set; }
    }
}
