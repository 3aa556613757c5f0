namespace AcsSystem.APConfigHandle.BaseHandle
{

    /// <summary>
    /// 上传设备连接状态配置
    /// </summary>
    public class MUploadDeviceStatus
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// 第三方URL
        /// </summary>
        public string URL { get; set; }
    }
}
