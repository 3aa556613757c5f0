namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// server模型
    /// </summary>
    public class MServer
    {
        /// <summary>
        /// 端口号
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// IP
        /// </summary>
        public string Server { get; set; }
    }
}
