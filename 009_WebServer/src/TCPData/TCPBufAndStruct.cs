/*
 * Converts between controller frames and one-byte-packed structs by copying through unmanaged
 * memory, and reads the command result out of heartbeat frames. ByteToStruct zero-pads a short
 * buffer up to the struct size. SupplementLen pads a frame to FrameMaxLen while reporting its real
 * length, so a partial frame can still be decoded into the largest struct.
 */
using System;
using System.Runtime.InteropServices;

namespace TCPData
{
    /// <summary>
    /// 控制器帧与结构体互转
    /// </summary>
    public static class TCPBufAndStruct
    {
        /// <summary>完整长度的帧缓冲（结构体按最大长度解）</summary>
        public const int FrameMaxLen = 2098;

        /// <summary>
        /// Copies exactly size bytes. The unmanaged block is freed in finally even if marshalling
        /// throws.
        /// </summary>
        public static byte[] StructToBytes(object structObj, int size)
        {
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                // false because the block is freshly allocated, so there is no old content to
                // release.
                Marshal.StructureToPtr(structObj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
            return bytes;
        }

        public static object ByteToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            byte[] src = bytes;
            // For example, a 30-byte buffer for a 40-byte struct is copied into a zeroed 40-byte
            // array, so the last 10 bytes of fields read as zero. A longer buffer is used as it
            // is, and only its first size bytes are read.
            if (src.Length < size)
            {
                src = new byte[size];
                Array.Copy(bytes, src, bytes.Length);
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(src, 0, structPtr, size);
                return Marshal.PtrToStructure(structPtr, type);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>把帧补足到最大长度，nBufferlen 返回原长度</summary>
        public static void SupplementLen(ref byte[] buffer, ref int nBufferlen)
        {
            // The original length is taken before the resize. Array.Resize swaps in a new
            // zero-padded array, which is why buffer is passed by ref. A frame already FrameMaxLen
            // or longer is left as it is.
            nBufferlen = buffer.Length;
            if (buffer.Length < FrameMaxLen)
                Array.Resize(ref buffer, FrameMaxLen);
        }

        public static DateTime GetDatetime(byte Month, byte Day, byte Hour, byte Minute, byte Second, int Year)
        {
            try
            {
                // Any invalid combination, such as month 0 or 31 February, makes the constructor
                // throw, and the current local time is returned instead.
                return new DateTime(Year, Month, Day, Hour, Minute, Second);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// 心跳中服务器命令的执行结果：数据区 [60..63] 命令流水号(低字节在前) [64] 结果
        /// </summary>
        public static RAcsStatus HeartStruct(byte[] buffRX, byte ControlType)
        {
            RAcsStatus status = new RAcsStatus();
            // 7 skips the header fields Head through len of RTCPRequestData (five single bytes
            // plus the two-byte len), so o = 67 is data byte 60.
            int o = 7 + 60;
            // Needs at least 74 bytes: the five read here plus two more. A null or shorter buffer
            // returns IndexCmd 0 and CmdOK 0.
            if (buffRX != null && buffRX.Length >= o + 5 + 2)
            {
                // The low byte comes first, so bytes 01 02 00 00 give 0x0201 = 513.
                status.IndexCmd = (uint)(buffRX[o] | (buffRX[o + 1] << 8) | (buffRX[o + 2] << 16) | (buffRX[o + 3] << 24));
                status.CmdOK = buffRX[o + 4];
            }
            return status;
        }
    }

    /// <summary>
    /// 心跳带回的拉取命令状态
    /// </summary>
    public struct RAcsStatus
    {
        public uint IndexCmd;
        public byte CmdOK;
    }

    /// <summary>
    /// 帧头的来源类型（BufferRX[0]）
    /// </summary>
    public enum TCPControllerIncomingType : byte
    {
        taType_Net = 2,
    }

    /// <summary>
    /// 云控制器上传的数据帧
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RTCPRequestData
    {
        public byte Head;
        public byte Addr;
        public byte Cmd;
        public byte R1;
        public byte R2;
        public UInt16 len;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] Serial;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public byte[] ID;
        public byte Reader;
        public byte door;
        public byte DataType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] DateTime;
        public UInt32 Card;
    }

    /// <summary>
    /// 云控制器LCD显示参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RCloudLCDShowPara
    {
        public byte Reader;
        public byte ShowTime;
        public byte PassPage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] Card;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] Note;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Time;
    }
}
