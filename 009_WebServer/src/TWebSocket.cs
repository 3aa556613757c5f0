using System;
using System.Collections;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 事件池向浏览器推送的接口
    /// </summary>
    public interface IWebSocket
    {
        void WSSendMap();
        void SetProgressbarValue(int value);
        void ShowLog(string value, int type = 0);
        void RealTimeEvent(string value);
        void ShowUIMessage(Hashtable value);
    }

    /// <summary>
    /// 经 WebSocketHandle 的两个服务推送给浏览器 (Mediator 未初始化完时丢弃)
    /// </summary>
    public class TWebSocket : IWebSocket
    {
        /// <summary>
        /// Every push goes through this mediator, and it is never null-checked here, so a null one
        /// makes each method throw.
        /// </summary>
        private Mediator mediator;

        public TWebSocket(Mediator _mediator)
        {
            mediator = _mediator;
        }

        /// <summary>
        /// 地图实时数据
        /// </summary>
        public void WSSendMap()
        {
            mediator.SetMapRealDataSend();
        }

        /// <summary>
        /// 进度条 cmd "Progressbar"
        /// </summary>
        public void SetProgressbarValue(int value)
        {
            mediator.send2AllClient(mediator.buildStr2Send("", "Progressbar", value.ToString()), 0);
        }

        /// <summary>
        /// 客户端提示 cmd "ShowLog", index 为提示类型
        /// </summary>
        public void ShowLog(string value, int type = 0)
        {
            // type is used twice: as the index text inside the message and as the second argument
            // to send2AllClient.
            mediator.send2AllClient(mediator.buildStr2Send(type.ToString(), "ShowLog", value), type);
        }

        /// <summary>
        /// 实时事件 cmd "RealTimeEvent" (事件端口)
        /// </summary>
        public void RealTimeEvent(string value)
        {
            // This push goes out through SendAllToClient, not send2AllClient like the other
            // pushes.
            mediator.SendAllToClient(mediator.buildStr2Send("", "RealTimeEvent", value));
        }

        /// <summary>
        /// 界面消息 cmd "UIMessage" {type,data}
        /// </summary>
        public void ShowUIMessage(Hashtable value)
        {
            mediator.send2AllClient(mediator.buildStr2Send("", "UIMessage", APExternal.Encode(value)), 0);
        }
    }
}
