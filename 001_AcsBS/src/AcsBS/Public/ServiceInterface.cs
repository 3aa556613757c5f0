using WebServer;

namespace AcsBS
{
    /// <summary>
    /// 服务接口: AcsBS 与 WebServer 同进程, 服务即 WebServer.Mediator 单例
    /// (Mediator 以其它形式提供的方法见 MediatorAdapter)
    /// </summary>
    public static class ServiceInterface
    {
        /// <summary>
        /// 取服务(Mediator 单例, 首次调用时创建)
        /// </summary>
        public static Mediator GetService()
        {
            return Mediator.GetMediator();
        }
    }
}
