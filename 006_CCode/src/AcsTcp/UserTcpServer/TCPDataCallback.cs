/*
 * Holds two static callbacks, set together by BindFunc, through which connection handlers pass
 * received data and serial notifications to the rest of the program. DataCallback returns the
 * bound function's reply bytes, or an empty array when nothing is bound. SetCallbackTime does
 * nothing when no action is bound.
 */
namespace DotNettyServer
{
    // 回调接口
    public class TCPDataCallback
    {
        static System.Func<AcsTcp.ITcp, string, 
            byte[], byte[]> dataCallbackFunc;

        static System.Action<string> SetTimeCallbackFunc;
        // 绑定函数
        public static void BindFunc(System.Func<AcsTcp.ITcp, string, byte[], byte[]> func,System.Action<string> action)
        {
            dataCallbackFunc = func;
            SetTimeCallbackFunc = action;
        }
        // 数据回调
        public static byte[] DataCallback(AcsTcp.ITcp controllerTCPChanne, 
            string serial,
            byte[] data)
        {
            if (dataCallbackFunc != null)
            {
                return dataCallbackFunc(controllerTCPChanne,serial,data);
            }
            else
            {
                return new byte[0];
            }
            
        }
        public static void SetCallbackTime(string serial)
        {
            if (SetTimeCallbackFunc != null)
            {
                   SetTimeCallbackFunc(serial);
            }
        }
    }
}
