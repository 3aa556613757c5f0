namespace WebServer
{
    /// <summary>
    /// 运行时公共参数
    /// </summary>
    public static class APBaseParam
    {
        /// <summary>
        /// 数据库是否可用（写入事件成功后置 true）
        /// </summary>
        public static bool IsDBOpen = false;
    }
}
