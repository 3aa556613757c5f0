namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 上传配置
    /// </summary>
    public class MUpload
    {
        /// <summary>
        /// 上传时效
        /// </summary>
        public int UploadTime { get; set; }

        /// <summary>
        /// 是否上传
        /// </summary>
        public int IsUpload { get; set; }

          /// <summary>
        /// 上传数值
        /// </summary>
        public int MaxUploadCount { get; set; }
    }
}
