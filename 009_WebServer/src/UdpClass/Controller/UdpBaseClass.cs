/*
 * Holds the state and events shared by UDP client connections. The flags are read by the
 * controller layer, and the buffers are filled by the receive path in the derived class. Each On…
 * method raises its event only when a handler is attached, so raising with no subscribers does
 * nothing. OnShowDebug formats a timestamped line with the message right-aligned and an optional
 * hex dump before passing it to the debug event.
 */
using System;
using System.Text;

namespace UdpClass.Controller
{
    public class UdpBaseClass
    {
        /// <summary>
        /// Set true by the derived class once the connect callback succeeds, and set false on
        /// failure or Close.
        /// </summary>
        public bool IsconnectSuccess = false;
        public int StartTick = 0;                    // Tick counter for.. sending packet..
        /// <summary>
        /// True while a send waits for its reply; callers check it to refuse overlapping requests.
        /// </summary>
        public bool isWorking = false;
        protected byte[] BufferRX = new byte[1024];     // Recevice buff put the rx packet
        protected byte[] BufferTX = new byte[1024]; // Recvice buf
        protected byte[] RXBufferData;
        protected byte isHeartTime = 0;
        // TCP 错误信息
        protected string SockErrorStr = null;

        #region "增加事件机制，把UI操作放到TUdpClient类"
        //增加几个事件以及关联的事件触发函数
        public event TOnRXHandler Event_RXEventHandler;
        public event TOnTXHandler Event_TXEventHandler;
        public event TOnShowPress Event_ShowPressEventHandler;
        public event TOnShowDebug Event_DebugEventHandler;
        public event TOnConnectedEvent Event_ConnectHandler;

        public void OnRXHandler(UdpClientClass controller, byte[] data)
        {
            if (Event_RXEventHandler != null)
                Event_RXEventHandler(controller, data);
        }

        public void OnTXHandler(UdpClientClass controller, byte[] data)
        {
            if (Event_TXEventHandler != null)
                Event_TXEventHandler(controller, data);
        }

        public void OnShowPress(UdpClientClass controller, uint step, int max)
        {
            if (Event_ShowPressEventHandler != null)
                Event_ShowPressEventHandler(controller, step, max);
        }

        /// <summary>
        /// Two uppercase hex digits per byte with no separator, so {0x0A, 0xFF} gives "0AFF"; null
        /// gives "".
        /// </summary>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }
        public void OnShowDebug(UdpClientClass controller, string value, byte[] buf = null)
        {
            string st;
            int x;
            string vl;
            int i;

            if (Event_DebugEventHandler == null)
                return;
            if (buf != null)
                st = byteToHexStr(buf);
            else
                st = "";
            // Padding is measured in bytes under Encoding.Default, so multi-byte characters count
            // for more than one position.
            byte[] byteArray  = Encoding.Default.GetBytes(value);
            x = byteArray.Length;
            vl = value;
            // Left-pads the value with spaces to 14 positions, so "abc" (3 bytes) gets 11 spaces
            // in front; longer values are left as they are.
            if (x < 14)
                for (i = x; i < 14; i++)
                    vl = " " + vl;
            Event_DebugEventHandler(controller, "Debug==>" + DateTime.Now.ToLongTimeString() + ":" + vl + " - " + st, null);

        }

        public void OnConnectedEvent(UdpClientClass controller, bool link)
        {
            if (Event_ConnectHandler != null)
                Event_ConnectHandler(controller, link);
        }

        #endregion
    }
}
