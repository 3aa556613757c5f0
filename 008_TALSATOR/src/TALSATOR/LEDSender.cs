/*
 * Declares the value types and callback delegate that carry device, sender, heartbeat and
 * notification data to and from the native LED sending layer. As C# structs they default to
 * sequential layout, so the field order here fixes the layout native code sees. The ByValTStr and
 * ByValArray fields are inline fixed-size buffers, and LEDSendMethod fills TSenderParam and passes
 * it by ref.
 */
using System;
using System.Runtime.InteropServices;

namespace TALSATOR
{
    public struct TSystemTime
    {
        public UInt16 wYear;
        public UInt16 wMonth;
        public UInt16 wDayOfWeek;
        public UInt16 wDay;
        public UInt16 wHour;
        public UInt16 wMinute;
        public UInt16 wSecond;
        public UInt16 wMilliseconds;
    };

    public struct TTimeStamp
    {
        public int time;
        public int date;
    };

    public struct TDeviceParam
    {
        public UInt16 devType;
        public UInt16 comSpeed;
        public UInt16 comPort;
        public UInt16 comFlow;
        public UInt16 locPort;
        public UInt16 rmtPort;
        public UInt16 srcAddr;
        public UInt16 dstAddr;
        /// <summary>
        /// Marshaled as a 16-character inline buffer that includes the terminator, so a host longer
        /// than 15 characters is cut off, while a dotted IPv4 address fits.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string rmtHost;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string wanName;
        public UInt32 txTimeo;
        public UInt32 txRepeat;
        public UInt32 txMovewin;
        public UInt32 key;
        public Int32 pkpLength;
    };

    public struct TSenderParam
    {
        public UInt32 serialNo;       //序列号
        public TDeviceParam devParam; //目标设备参数
        //异步通知参数
        public UInt32 wmHandle;
        public UInt32 wmMessage;
        public UInt32 wmLParam;
        //事件通知参数
        public UInt32 notifyMode;
        public TOnNotifyCallBack notifyCallBack;

        /// <summary>
        /// This field is absent from TSenderParamEx, and LEDSendMethod fills it from GetColorType
        /// and passes it to Do_MakeRoot and Do_MakeObject.
        /// </summary>
        public Int32 modelType;

    };

    public struct TSenderParamEx
    {
        public UInt32 serialNo;       //序列号
        public TDeviceParam devParam; //目标设备参数
        //异步通知参数
        public UInt32 wmHandle;
        public UInt32 wmMessage;
        public UInt32 wmLParam;
        //事件通知参数（保留）
        public UInt32 notifyMode;
        public TOnNotifyCallBack notifyCallBack;
        //扩展网关参数
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string wsvrUserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string wsvrPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 24)]
        public string wsvrWanName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string wsvrHost;
    };
    public struct THeartbeatDevice
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string ip;
        public UInt32 port;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string time;
    };

    public struct THeartbeatList
    {
        /// <summary>
        /// Always marshaled as exactly 1024 entries, whatever the managed array holds.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024, ArraySubType = UnmanagedType.Struct)]
        public THeartbeatDevice[] items;
    };

    public struct TNotifyParam
    {
        public UInt32 serialno;
        public UInt16 notify;
        public UInt16 command;
        public Int32 result;
        public Int32 status;
        public TDeviceParam param;
        public UInt32 size;
        /// <summary>
        /// The buffer is always 512 bytes, and size is carried beside it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] buffer;
    };

    /// <summary>
    /// Cdecl sets the calling convention native code uses when it invokes a callback stored in
    /// notifyCallBack.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TOnNotifyCallBack(int index, int lparam);
}
