namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// websocket配置
    /// </summary>
    public class MWebSocket
    {
        /// <summary>
        /// 批量设备推送端口号
        /// </summary>
        public string DeviceStatePushPort { get; set; }
        /// <summary>
        /// 事件推送端口号
        /// </summary>
        public string EventPushPort { get; set; }

    }
}
