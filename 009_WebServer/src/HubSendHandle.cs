using System;

namespace WebServer
{
    /// <summary>
    /// 向 AcsBS 的推送集线器(SignalR: "Acs"/"Event")转发消息; AcsBS 用 SetHubAction 挂上发送方法, 未挂则丢弃
    /// </summary>
    public static class HubSendHandle
    {
        /// <summary>
        /// Null until SetHubAction runs. Passing null detaches it again.
        /// </summary>
        private static Action<string, string> hubAction;

        public static void SetHubAction(Action<string, string> action)
        {
            hubAction = action;
        }

        /// <summary>
        /// 发给某个集线器
        /// </summary>
        public static bool Send(string HubName, string msg)
        {
            // A local copy is taken so a concurrent SetHubAction(null) cannot clear it between the
            // check and the call.
            Action<string, string> a = hubAction;
            if (a == null) return false;
            try
            {
                a(HubName, msg);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the hub action are logged and returned as false, never rethrown.
                WebSocketLog.SetLog("HubSend:" + ex.Message);
                return false;
            }
        }
    }
}
