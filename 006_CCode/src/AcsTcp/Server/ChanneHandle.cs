/*
 * Keeps a static registry from serial to ControllerChanne with at most one channel per serial.
 * Registering a new channel for a known serial disconnects the old one, and Disconnect closes a
 * channel and removes it.
 */
using DotNettyServer;
using System.Collections.Generic;

namespace AcsTcp.DotNettyServer
{
    class ChanneHandle
    {
        /// <summary>
        /// 序列号与对应的通道列表
        /// </summary>
        static Dictionary<string, ControllerChanne> List = new Dictionary<string, ControllerChanne>();

        /// <summary>
        /// 增加一个控制器通道
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="controllerChanne"></param>
        public static void AddControllerChanne(string serial, ControllerChanne controllerChanne)
        {
            // The older channel is closed before it is overwritten, so only the newest connection
            // stays open for a serial.
            if (List.ContainsKey(serial))
            {
                List[serial].Disconnect("");
            }
            List[serial] = controllerChanne;
        }

        /// <summary>
        /// 取序列号对应的通道，没有返回null
        /// </summary>
        public static ControllerChanne Get(string serial)
        {
            ControllerChanne channe;
            // The null check comes before TryGetValue, which throws on a null key, so a null
            // serial simply returns null.
            return serial != null && List.TryGetValue(serial, out channe) ? channe : null;
        }

        /// <summary>
        /// 断开控制器
        /// </summary>
        /// <param name="serial"></param>
        public static void Disconnect(string serial)
        {
            // Does nothing for an unknown serial; otherwise it closes the channel and then removes
            // the entry.
            if (List.ContainsKey(serial))
            {
                List[serial].Disconnect("");
                List.Remove(serial);
            }
        }
    }
}
