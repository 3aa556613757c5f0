/*
 * Recognises a controller's first frame and extracts a 6-character ASCII serial from it. The frame
 * starts with 0x02 and carries a big-endian payload length in bytes 5 and 6. Seven header bytes,
 * the payload, an XOR checksum byte and a closing 0x03 make up the frame. A static callback binds
 * that serial to a channel.
 */
using System;
using System.Text;

namespace AcsTcp.DotNettyServer
{
    public class FirstHeartbeat
    {
        public static Func<string, ITcp, bool> MateChannelCallback;

        /// <summary>
        /// 检测数据是否为第一帧并获取序列号
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string CheckData(byte[] data)
        {
            int len = 0;
            if (data.Length < 7 || data[0] != 0x02)
            {
                return "";
            }
            // Example: data[5]=0x00 and data[6]=0x1B give a payload of 27, so len = 27+7+2 = 36.
            // Byte 35 must then be 0x03 and byte 34 the checksum.
            len = data[5] * 256 + data[6];
            len = len + 7 + 2;
            // len is compared with the array length first, so the index len-1 stays in range. Any
            // bytes beyond len are ignored.
            if (len <= data.Length && data[len - 1] == 0x03 && CheckSum(data, len))
            {
                // At least 34 bytes are needed for the 6 bytes at offset 28. When len is at least
                // 59, the array is at least that long, which also covers offset 36.
                if (data.Length < 28 + 6)
                {
                    return "";
                }
                byte[] a0006 = new byte[6];
                //0001 02 5D 0009 03  001 010114 00 27 02
                //0002 02 FC 0017 03 0020 11 0060 E2 00 20 21 81 13 27 5D C8 00 00 00 00 02 FB AD
                //返回 FC FC 06 06 06 5f 40 09 b8 47 02 98 8f 02 79 ff 02 60 b7 02 48 9f 02 2f 87 02 16 6f 02 03 57 02 f0 3f 02 d7 27 02 be 0f 03
                if (len >= 0x3b)
                {
                    // Only frames of 59 bytes or more can take the serial from offset 36. Among
                    // those, byte 24 equal to 0x06 or 0xE3 selects 36; every other case uses 28.
                    if (data[24] == 0x06 || data[24] == 0xe3)
                    {
                        Array.ConstrainedCopy(data, 36, a0006, 0, 6);
                    }
                    else
                    {
                        Array.ConstrainedCopy(data, 28, a0006, 0, 6);
                    }
                }
                else
                {
                    Array.ConstrainedCopy(data, 28, a0006, 0, 6);
                }
                return System.Text.Encoding.ASCII.GetString(a0006);
            }
            // Every rejection returns an empty string rather than null.
            return "";
        }

        /// <summary>
        /// 校验首帧数据
        /// </summary>
        /// <param name="buff"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        static bool CheckSum(byte[] buff, int len)
        {
            byte chkSum = 0;
            // XOR of bytes 0 through len-3, including the start byte, compared with the byte at
            // len-2. Example: bytes 02 01 give 03.
            for (int i = 0; i < len - 2; i++)
            {
                chkSum = (byte)(chkSum ^ buff[i]);
            }
            return (chkSum == buff[len - 2]);
        }

        /// <summary>
        /// 绑定通道发来的第一帧数据包里的序列号
        /// </summary>
        /// <returns></returns>
        public static bool MateChannel(string Serial, ITcp controllerTCPChanne)
        {
            // Returns false when no callback is set; comparing with true turns the null from ?.
            // into false.
            return MateChannelCallback?.Invoke(Serial, controllerTCPChanne) == true;
        }
    }
}
