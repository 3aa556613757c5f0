namespace UdpClass.Controller
{
    /// <summary>
    /// 收到一帧数据（UdpBaseClass.Event_RXEventHandler）
    /// </summary>
    public delegate void TOnRXHandler(UdpClientClass controller, byte[] data);

    /// <summary>
    /// 发出一帧数据（UdpBaseClass.Event_TXEventHandler）
    /// </summary>
    public delegate void TOnTXHandler(UdpClientClass controller, byte[] data);

    /// <summary>
    /// 分包发送进度：第 step 包 / 共 max 包
    /// </summary>
    public delegate void TOnShowPress(UdpClientClass controller, uint step, int max);

    /// <summary>
    /// 调试信息（value 为带时间的文本，buf 为原始数据，可为 null）
    /// </summary>
    public delegate void TOnShowDebug(UdpClientClass controller, string value, byte[] buf);

    /// <summary>
    /// 连接状态变化（link=true 已连接）
    /// </summary>
    public delegate void TOnConnectedEvent(UdpClientClass controller, bool link);
}
