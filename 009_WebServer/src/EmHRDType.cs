namespace WebServer
{
    /// <summary>
    /// OnStatusChange 的 type：发生状态变化的硬件类别（控制器 = 0，与其它驱动传的 0 一致）
    /// </summary>
    public enum EmHRDType
    {
        /// <summary>控制器/设备本身（上线、离线、心跳）</summary>
        hrdtControl = 0
    }
}
