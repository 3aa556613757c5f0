/*
 * Hardware type for single-channel devices. Its only addition is a send helper that calls the base
 * SendAndReturn overload with a third argument of 0.
 */
using System;

namespace WebServer
{
    /// <summary>
    /// 单通道设备（云控制器、HTTP继电器等）：命令不等待回应
    /// </summary>
    public class SingleChannelType : THardwareType
    {
        public SingleChannelType(Mediator _mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(_mediator, onchange, onalarm, onreadcard)
        {
        }

        /// <summary>发送不等待回应</summary>
        protected bool SendAndReturn(string serial, byte[] TX)
        {
            return SendAndReturn(serial, TX, 0);
        }
    }
}
