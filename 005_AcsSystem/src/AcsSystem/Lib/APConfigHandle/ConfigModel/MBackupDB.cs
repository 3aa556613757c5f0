namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 备份数据库
    /// </summary>
    public class MBackupDB
    {
        /// <summary>
        /// 是否开启
        /// </summary>
        public int OpenBackup { get; set; }

        /// <summary>
        /// 备份间隔 time
        /// </summary>
        public string times { get; set; }

        /// <summary>
        /// 备份周期 day
        /// </summary>
        public string interval { get; set; }

        /// <summary>
        /// 备份路径
        /// </summary>
        public string path { get; set; }
    }
}
