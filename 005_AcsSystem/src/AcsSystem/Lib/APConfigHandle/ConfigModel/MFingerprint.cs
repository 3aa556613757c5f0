namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 指纹设置
    /// </summary>
    public class MFingerprint
    {
        /// <summary>
        /// 指纹读取品牌
        /// </summary>
        public string FingerprintIdType { get; set; }

    }
}
