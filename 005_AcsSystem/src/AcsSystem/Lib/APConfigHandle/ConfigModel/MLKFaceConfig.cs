namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 离开页面配置
    /// </summary>
    public class MLKFaceConfig
    {

        /// <summary>
        /// When nothing is configured, times and isOpen both read 0.
        /// </summary>
        public int times { get; set; }


        /// <summary>
        /// 是否认证成功后刷脸
        /// </summary>
        public int isOpen { get; set; }
    }
}
