namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MIsESD
    {
        /// <summary>
        /// esd下载路径
        /// </summary>
        public string DownloadPath { get; set; }
        /// <summary>
        /// 下载时段
        /// </summary>
        public string DownloadTime { get; set; }
        /// <summary>
        /// 开启自动下载
        /// </summary>
        public int IsDownload { get; set; }
        public int IsESD { get; set; }
        /// <summary>
        /// 主机和设备时间不一致情况下，ACS端要更改OFFSET
        /// </summary>
        public int TimeOffset { get; set; }

        public int Is_zh_TC { get; set; }
    }
}
