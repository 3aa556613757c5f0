namespace WebServer
{
    /// <summary>
    /// 事件类型：驱动事件种类（EType）与HTTP验证用到的事件号（TEventType.EventID）
    /// </summary>
    public enum EventType
    {
        /// <summary>控制器状态/刷卡事件包（EType）</summary>
        EeventA = 0,
        /// <summary>非法卡（未登记卡号）</summary>
        非法卡 = 1,
        /// <summary>报警事件包（EType）</summary>
        AlarmEvent = 5,
        /// <summary>已出（超时出门，拒绝，定制1/2）</summary>
        PunchedOut = 110,
        /// <summary>上报结果非法开门（定制3）</summary>
        ReportedResultIllegalOpen = 111
    }
}
