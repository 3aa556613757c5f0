namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// When nothing is configured both ints read 0, so AES and the third-party interface start off.
    /// </summary>
    public class MBaseInterface
    {
        /// <summary>
        /// 开启AES加密 1是，0否
        /// </summary>
        public int IsOpenAES { get; set; }
        /// <summary>
        /// AES加密开启则需要前置机自己连接接口并传入
        /// </summary>
        public string AESKey { get; set; }

        /// <summary>
        /// 开启第三方接口 1是，0否
        /// </summary>
        public int IsOpen { get; set; }
    }
}
