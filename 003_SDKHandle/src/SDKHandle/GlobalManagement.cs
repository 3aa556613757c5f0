namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// 全局状态
    /// </summary>
    public class GlobalManagement
    {
        /// <summary>
        /// 下载任务执行中
        /// </summary>
        public static bool IsOK = false;
    }
}
