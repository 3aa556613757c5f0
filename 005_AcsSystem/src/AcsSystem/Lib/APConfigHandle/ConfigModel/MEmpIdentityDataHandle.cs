namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// When nothing is configured, IsOpen reads 0 and AES128KEY is null.
    /// </summary>
    public class MEmpIdentityDataHandle
    {
        /// <summary>
        /// 采集时是否下载数据是进行特殊处理 0不开启，1开启
        /// </summary>
        public int IsOpen { get; set; }

        /// <summary>
        /// 采集下载人员数据的AES128密钥
        /// </summary>
        public string AES128KEY { get; set; }

    }
}
