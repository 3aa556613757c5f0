/*
 * Variant of basePackCloudC that passes the heartbeat door status through unchanged instead of
 * inverting its two low bits, and adds no padding bytes in AddCard after the end time.
 */
using static WebServer.APTcpCloudB;

namespace WebServer
{
    /// <summary>
    /// 正版CloudC占4字节的三合一控制器、4门双向控制器
    /// </summary>
    public class basePackCloudC2 : basePackCloudC
    {

        /// <summary>
        /// 管理类
        /// </summary>
        /// <param name="_mediator"></param>
        public basePackCloudC2(Mediator _mediator)
            : base(_mediator)
        {
        }

        protected override byte DoorStatusHandle(byte DoorStatus)
        {
            return DoorStatus;
        }

        protected override void SetAddCardPutBuf0()
        {

        }
    }
}
