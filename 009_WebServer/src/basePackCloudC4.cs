using static WebServer.APTcpCloudB;

namespace WebServer
{
    /// <summary>
    /// 占8字节的门禁控制器
    /// </summary>
    public class basePackCloudC4 : basePackCloudC2
    {
        /// <summary>
        /// 管理类
        /// </summary>
        /// <param name="_mediator"></param>
        public basePackCloudC4(Mediator _mediator)
            : base(_mediator)
        {
            // Time zone entries are 4 bytes each here instead of 2.
            TzLen = 4;
        }
    }
}
