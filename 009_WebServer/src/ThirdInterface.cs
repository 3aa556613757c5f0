/*
 * Two entry classes for third-party platform integration; each only stores the Mediator it is
 * given for use by derived code.
 */
namespace WebServer
{
    /// <summary>
    /// 第三方教育平台对接入口（Mediator.GetThirdEDU），持有 Mediator
    /// </summary>
    public class ThirdEDU
    {
        protected Mediator mediator;

        public ThirdEDU(Mediator _mediator)
        {
            mediator = _mediator;
        }
    }

    /// <summary>
    /// 第三方静电（ESD）平台对接入口（Mediator.GetThirdESD），持有 Mediator
    /// </summary>
    public class ThirdESD
    {
        protected Mediator mediator;

        public ThirdESD(Mediator _mediator)
        {
            mediator = _mediator;
        }
    }
}
