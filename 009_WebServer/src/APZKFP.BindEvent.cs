namespace WebServer
{
    public partial class APZKFP
    {
        /// <summary>
        /// 连接成功后注册实时事件（全部事件），刷卡/验证事件交给 OnAttTransactionEx
        /// </summary>
        private void BindEvent()
        {
            zkemkeeper.CZKEMClass bb = OaxCZKEM1 as zkemkeeper.CZKEMClass;
            if (bb == null) return;
            // Removing first keeps a single handler, since BindEvent runs again after every
            // successful reconnect.
            bb.OnAttTransactionEx -= OnAttTransactionEx;
            bb.OnAttTransactionEx += OnAttTransactionEx;
            bb.RegEvent(1, 65535);
        }
    }
}
