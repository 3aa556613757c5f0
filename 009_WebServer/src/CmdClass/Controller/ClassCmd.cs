/*
 * Mirrors the display control card's binary layouts as packed structs and builds and checks its
 * UDP frames. Every outgoing command is an 8-byte header: the command at bytes 0–1, byte 2 left at
 * 0, the destination address at byte 3 and the serial number at bytes 4–7. Any payload follows the
 * header, and Pack then adds the CRC, the escaping and the frame markers. A program upload sends a
 * begin packet, then data packets numbered from 1 up to GetDataPacketCount, then an end packet.
 * CheckRxDataCS reverses Pack through dePack and accepts only respond frames with a matching CRC.
 */
using System;
using System.Runtime.InteropServices;

namespace CmdClass.Controller
{
    /// <summary>
    /// 帧头（PKG_HEADER）：命令、源地址、目的地址、序号
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPKG_Header
    {
        /// <summary>
        /// With Pack = 1 these fields take 2+1+1+4 = 8 bytes, which matches HEADER_SIZE; the
        /// builders below write the same offsets by hand.
        /// </summary>
        public UInt16 Command;
        public byte srcAddr;
        public byte dstAddr;
        public UInt32 SerialNo;
    }

    /// <summary>
    /// 应答帧（PKG_RESPOND）：帧头 + 被应答的命令 + 结果
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPKG_Respond
    {
        public TPKG_Header Header;
        /// <summary>
        /// This field sits at byte offset 8, right after the header, which is where CheckRxDataCS
        /// reads the responded command.
        /// </summary>
        public UInt16 Command;
        public UInt16 Result;
    }

    /// <summary>
    /// 节目数据流头部（ROOT）：size 为整个数据流的字节数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRoot
    {
        public UInt16 id;
        public UInt16 color;
        /// <summary>
        /// GetDataPacketCount and DoDataPacket both use this value to split and bound the program
        /// data.
        /// </summary>
        public UInt32 size;
        public UInt32 count;
        public Int32 survive;
        public UInt16 flag;
        public UInt16 Reserved;
    }

    /// <summary>
    /// 控制卡参数（BOARDPARAM，244 字节）
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TBoardParam
    {
        public UInt16 width;
        public UInt16 height;
        public UInt16 type;
        public UInt16 frequency;
        public UInt32 flag;
        public UInt32 uart;
        /// <summary>
        /// ByValArray fields are marshalled inline at their fixed SizeConst length, which keeps the
        /// struct's byte layout fixed.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] mac;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] ip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] gateMAC;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] serverIP;
        public byte brightness;
        public byte importflag;
        public byte rootcount;
        public byte disconnect_sec;
        public UInt32 rom_size;
        public Int32 left;
        public Int32 top;
        public UInt16 scan_mode;
        public UInt16 server_port;
        public UInt16 line_order;
        public UInt16 oe_time;
        public UInt16 shift_freq;
        public UInt16 refresh_freq;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] GateIP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] ipMask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] name;
        public UInt32 ident;
        public UInt32 address;
        public UInt32 pkp_rx_timeo;
        public UInt32 pkp_tx_timeo;
        public UInt32 pkp_tx_repeat;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] dnsIP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)] public byte[] dnsMAC;
        public UInt16 ReportTime;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] serverDomain;
        public UInt32 key;
        public UInt32 pkp_length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public byte[] bin_name;
        public byte light_sense;
        public byte light_sense_auto;
        public UInt16 light_sense_reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public UInt16[] light_sense_split_val;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)] public byte[] light_sense_bright_val;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] TimeSyncIP;
        public byte auto_reset_enabled;
        public byte auto_reset_type;
        public byte auto_reset_hour;
        public byte auto_reset_minute;
    }

    /// <summary>
    /// 显示屏控制卡 UDP 帧的组包与解包：
    /// 帧 = 0x55 + 转义(帧头 + 数据 + CRC16) + 0xAA，0x55/0xAA/0xBB 转义为 0xBB,x+1
    /// </summary>
    public static class ClassCmd
    {
        public const byte PKP_PREFIX = 0x55;
        public const byte PKP_SUFFIX = 0xAA;
        public const byte PKP_FILLCH = 0xBB;

        public const UInt16 PKC_BEGIN = 0;
        public const UInt16 PKC_END = 1;
        public const UInt16 PKC_DATA = 2;
        public const UInt16 PKC_RESPOND = 3;
        public const UInt16 PKC_GET_PARAM = 7;
        public const UInt16 PKC_GET_POWER = 9;
        public const UInt16 PKC_SET_BRIGHT = 12;

        /// <summary>帧头字节数</summary>
        public const int HEADER_SIZE = 8;
        /// <summary>每个数据包携带的节目数据字节数</summary>
        public const int PKG_LENGTH = 512;

        /// <summary>
        /// CRC16（Modbus 查表法的值，即按位 CRC 高低字节互换），组包时低字节在前
        /// </summary>
        public static UInt16 CreateCRC(byte[] buffer, int size)
        {
            // The CRC starts at 0xFFFF and uses the reflected polynomial 0xA001, processing bits
            // from least significant first.
            UInt16 crc = 0xFFFF;
            // Only the first size bytes are included, so a buffer longer than size can be passed
            // in.
            for (int i = 0; i < size; i++)
            {
                crc ^= buffer[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) != 0)
                        crc = (UInt16)((crc >> 1) ^ 0xA001);
                    else
                        crc = (UInt16)(crc >> 1);
                }
            }
            // The two result bytes are swapped. For example, a bitwise CRC of 0x1234 returns
            // 0x3412, and Pack then emits 0x12 followed by 0x34.
            return (UInt16)((crc << 8) | (crc >> 8));
        }

        /// <summary>
        /// 组包：加 CRC、转义、加前后缀
        /// </summary>
        public static byte[] Pack(byte[] ibuf, int size)
        {
            // The buffer is sized for the worst case, where every data and CRC byte is escaped,
            // plus the prefix and suffix; 8 input bytes need at most 22.
            byte[] obuf = new byte[(size + 2) * 2 + 2];
            UInt16 crc = CreateCRC(ibuf, size);
            int y = 0;
            obuf[y++] = PKP_PREFIX;
            for (int x = 0; x < size + 2; x++)
            {
                // Positions below size copy the input; position size is the returned CRC's low
                // byte and size+1 is its high byte.
                byte b = x < size ? ibuf[x] : (x == size ? (byte)(crc & 0xFF) : (byte)(crc >> 8));
                // Each marker value is escaped as 0xBB followed by the value plus one: 0x55
                // becomes BB 56, 0xAA becomes BB AB and 0xBB becomes BB BC.
                if (b == PKP_PREFIX || b == PKP_SUFFIX || b == PKP_FILLCH)
                {
                    obuf[y++] = PKP_FILLCH;
                    obuf[y++] = (byte)(b + 1);
                }
                else
                    obuf[y++] = b;
            }
            obuf[y++] = PKP_SUFFIX;
            // The output is trimmed to the bytes actually written.
            byte[] ret = new byte[y];
            Array.Copy(obuf, ret, y);
            return ret;
        }

        /// <summary>
        /// 解包：去前后缀与转义，结果（含 CRC）放入 obuf，返回去掉 CRC 后的长度
        /// </summary>
        public static int dePack(byte[] ibuf, ref byte[] obuf, int size)
        {
            // Null input, or fewer than two bytes, returns 0 without touching obuf.
            if (ibuf == null || size < 2)
                return 0;
            // Because obuf is passed by ref, a replacement array is seen by the caller.
            if (obuf == null || obuf.Length < size)
                obuf = new byte[size];
            // Scanning starts after the first byte and stops before the last, so the prefix and
            // suffix are skipped without being checked here.
            int x = 1, y = 0;
            while (x < size - 1)
            {
                if (ibuf[x] == PKP_FILLCH && x + 1 < size)
                {
                    // Unescaping subtracts one from the byte after 0xBB, so BB 56 becomes 0x55.
                    obuf[y++] = (byte)(ibuf[x + 1] - 1);
                    x += 2;
                }
                else
                {
                    obuf[y++] = ibuf[x];
                    x++;
                }
            }
            // The result excludes the two CRC bytes that are still at the end of obuf; a frame
            // holding only a prefix and a suffix gives -2.
            return y - 2;
        }

        /// <summary>
        /// 校验应答帧：前后缀、CRC 正确且为应答帧时返回 true，cmd 返回被应答的命令
        /// </summary>
        public static bool CheckRxDataCS(byte[] buf, int len, ref byte cmd)
        {
            // Twelve bytes is the smallest possible reply: the prefix, an 8-byte header, a 2-byte
            // CRC and the suffix.
            if (buf == null || len < HEADER_SIZE + 4 || buf[0] != PKP_PREFIX || buf[len - 1] != PKP_SUFFIX)
                return false;
            byte[] obuf = new byte[len];
            int size = dePack(buf, ref obuf, len);
            if (size < HEADER_SIZE)
                return false;
            UInt16 crc = CreateCRC(obuf, size);
            // The CRC bytes are compared in the same order that Pack writes them.
            if (obuf[size] != (byte)(crc & 0xFF) || obuf[size + 1] != (byte)(crc >> 8))
                return false;
            // The command field at offset 0 must be 3 (respond); replies to any other command are
            // rejected.
            if (BitConverter.ToUInt16(obuf, 0) != PKC_RESPOND)
                return false;
            // The responded command is read only when it is present, and it is cut to its low
            // byte; otherwise cmd keeps the caller's value.
            if (size >= HEADER_SIZE + 2)
                cmd = (byte)BitConverter.ToUInt16(obuf, HEADER_SIZE);
            return true;
        }

        /// <summary>
        /// 只有帧头的命令包
        /// </summary>
        private static byte[] HeaderPacket(UInt16 command, int addr, UInt32 serialNo)
        {
            byte[] buf = new byte[HEADER_SIZE];
            // BitConverter writes in the machine's byte order, which is little-endian on x86 and
            // x64.
            Array.Copy(BitConverter.GetBytes(command), 0, buf, 0, 2);
            buf[3] = (byte)addr;
            Array.Copy(BitConverter.GetBytes(serialNo), 0, buf, 4, 4);
            return Pack(buf, HEADER_SIZE);
        }

        /// <summary>起始包</summary>
        public static byte[] DoBeginPacket(int addr)
        {
            return HeaderPacket(PKC_BEGIN, addr, 0);
        }

        /// <summary>结束包（serialNo = 数据包数 + 1）</summary>
        public static byte[] DoEndPacket(UInt32 serialNo, int addr)
        {
            return HeaderPacket(PKC_END, addr, serialNo);
        }

        /// <summary>节目数据流需要的数据包数</summary>
        public static UInt32 GetDataPacketCount(TRoot root)
        {
            // This is a ceiling division; a size of 1025 bytes needs (1025 + 511) / 512 = 3
            // packets.
            return (UInt32)((root.size + PKG_LENGTH - 1) / PKG_LENGTH);
        }

        /// <summary>
        /// 第 serialNo 个数据包（从 1 开始），携带 buf 中对应的 PKG_LENGTH 字节
        /// </summary>
        public static byte[] DoDataPacket(TRoot root, byte[] buf, UInt32 serialNo, int addr)
        {
            // Packet 3 starts at byte (3 − 1) × 512 = 1024 of the data.
            int seek = (int)(serialNo - 1) * PKG_LENGTH;
            // The chunk is limited by both root.size and the buffer length. With size 1025, packet
            // 3 carries 1 byte; a packet number past the end carries none and is sent as a header
            // only.
            int size = (int)Math.Min((long)root.size, buf == null ? 0 : buf.Length) - seek;
            if (size > PKG_LENGTH)
                size = PKG_LENGTH;
            if (size < 0)
                size = 0;
            byte[] data = new byte[HEADER_SIZE + size];
            Array.Copy(BitConverter.GetBytes(PKC_DATA), 0, data, 0, 2);
            data[3] = (byte)addr;
            Array.Copy(BitConverter.GetBytes(serialNo), 0, data, 4, 4);
            if (size > 0)
                Array.Copy(buf, seek, data, HEADER_SIZE, size);
            return Pack(data, data.Length);
        }

        /// <summary>读取电源状态（twCMD 放在序号字段）</summary>
        public static byte[] getpower(UInt32 twCMD)
        {
            // The value goes into the serial-number field, because this command has no payload.
            return HeaderPacket(PKC_GET_POWER, 0, twCMD);
        }

        /// <summary>设置亮度（0-7，放在序号字段）</summary>
        public static byte[] SetBright(UInt32 bright)
        {
            return HeaderPacket(PKC_SET_BRIGHT, 0, bright);
        }

        /// <summary>读取控制卡参数</summary>
        public static byte[] GetBoardParam()
        {
            return HeaderPacket(PKC_GET_PARAM, 0, 0);
        }
    }
}
