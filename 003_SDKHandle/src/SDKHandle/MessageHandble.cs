/*
 * Static hooks through which download code reports messages and per-device progress to whatever
 * host assigns the delegates.
 */
using System;

namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// 下载消息与进度: 交给宿主(界面、控制台)处理
    /// </summary>
    public class MessageHandble
    {
        /// <summary>
        /// 消息
        /// </summary>
        public static Action<string> OnMessage;

        /// <summary>
        /// 进度(设备序列号, 百分比)
        /// </summary>
        public static Action<string, string> OnCmdStatus;

        public static void SendMessage(string msg)
        {
            // With no handler assigned, the message is silently dropped.
            OnMessage?.Invoke(msg);
        }

        public static void SendCmdStatus(string serial, string status)
        {
            OnCmdStatus?.Invoke(serial, status);
        }
    }
}
