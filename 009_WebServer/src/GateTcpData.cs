namespace WebServer
{
    /// <summary>
    ///  增强型控制器
    /// </summary>
    public class GateTcpData : TcpBaseData
    {
    }
}
