/*
 * Builds controller command frames in a byte buffer supplied by the caller. SetBufCommand writes
 * the header and sets len to 7, and SetBufAddr and SetBufDoorAddr fill single header bytes. The
 * PutBuf family appends at len and advances it. BuildCS comes last: it stores the data length,
 * appends the XOR checksum and the 0x03 end byte, and leaves len as the full frame length. The
 * buffer must have room for the data plus two trailing bytes, because writes past its end throw
 * IndexOutOfRangeException.
 */
using System;
using System.Text;
using WebServer.Controller.TcpHandle;

namespace WebServer
{
    /// <summary>
    /// 命令帧写入器（TcpBaseData 系列用）：len 为已写字节数（帧头7字节后为数据），buf 为发送缓冲
    /// 帧：[0]0x02 [1]地址 [2]命令 [3]0 [4]门地址 [5..6]数据长度 [7..]数据 异或校验 0x03
    /// </summary>
    public class TCPDataHandle
    {
        /// <summary>命令字</summary>
        public enum Commands : byte
        {
            /// <summary>
            /// The values are the command bytes written at buf[2]. They are explicit, so the order
            /// of the members does not change them.
            /// </summary>
            Reset = 4,
            Restart = 5,
            SetTime = 7,
            AddTimeZone = 13,
            DelTimeZone = 15,
            ClearCards = 23,
            Alarm = 24,
            Fire = 25,
            OpenDoor = 44,
            OpenDoorLong = 45,
            CloseDoor = 46,
            LockDoor = 47,
            AckHeart = 86,
            SetPass = 90,
            SetDoor = 97,
            EmpCardAdd = 98,
            SetControl = 99,
            SetCardStatus = 102,
            EmpCardsAdd = 137,
        }

        public void SetBufCommand(byte cmd, ref UInt32 len, byte[] buf)
        {
            buf[0] = 0x02;
            // The address and door bytes stay 0 until SetBufAddr or SetBufDoorAddr is called.
            // Bytes 5 and 6 are left for BuildCS.
            buf[1] = 0;
            buf[2] = cmd;
            buf[3] = 0;
            buf[4] = 0;
            len = 7;
        }

        public void SetBufAddr(byte addr, byte[] buf)
        {
            buf[1] = addr;
        }

        public void SetBufDoorAddr(byte door, byte[] buf)
        {
            buf[4] = door;
        }

        public void PutBuf(byte data, ref UInt32 len, byte[] buf)
        {
            // Writes at len and then advances it, so len always points at the next free byte.
            buf[len++] = data;
        }

        public void PutBuf(byte[] data, ref UInt32 len, byte[] buf)
        {
            // A null array appends nothing and leaves len unchanged.
            if (data == null) return;
            for (int i = 0; i < data.Length; i++)
                buf[len++] = data[i];
        }

        public void PutBuf0(byte count, ref UInt32 len, byte[] buf)
        {
            // Pads the frame with count zero bytes.
            for (int i = 0; i < count; i++)
                buf[len++] = 0;
        }

        public void PutBufCard(string CardNo, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufCard(CardNo), ref len, buf);
        }

        public void PutBufPin2(string pin, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufPin2(pin), ref len, buf);
        }

        public void PutBufPin2X(string pin, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufPin2X(pin ?? ""), ref len, buf);
        }

        public void PutBufPin4(string pin, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufPin4(pin ?? ""), ref len, buf);
        }

        public void PutBufCardName(string name, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufCardName(name ?? ""), ref len, buf);
        }

        /// <summary>UTF8 姓名16字节</summary>
        public void PutBufCardNameUtf8(string name, ref UInt32 len, byte[] buf)
        {
            byte[] a = Encoding.UTF8.GetBytes(name ?? "");
            byte[] b = new byte[16];
            // The field is 16 bytes: a length byte followed by up to 15 UTF-8 bytes, zero-padded.
            int n = Math.Min(a.Length, 15);
            while (n > 0 && n < a.Length && (a[n] & 0xC0) == 0x80) n--;
            b[0] = Convert.ToByte(n);
            Array.Copy(a, 0, b, 1, n);
            PutBuf(b, ref len, buf);
        }

        public void PutBufString(string data, int MaxLen, ref UInt32 len, byte[] buf)
        {
            PutBuf(TcpDataAlgorithm.PutBufString(data ?? "", MaxLen), ref len, buf);
        }

        /// <summary>日期3字节：年(-2000) 月 日</summary>
        public void PutBufDate(DateTime dt, ref UInt32 len, byte[] buf)
        {
            // Years from 2000 on are stored as an offset, for example 2024 → 24. Earlier years
            // keep their low byte, for example 1999 → 207.
            PutBuf(Convert.ToByte(dt.Year >= 2000 ? (dt.Year - 2000) & 0xff : dt.Year & 0xff), ref len, buf);
            PutBuf(Convert.ToByte(dt.Month), ref len, buf);
            PutBuf(Convert.ToByte(dt.Day), ref len, buf);
        }

        public void PutBufHourMinute(DateTime dt, ref UInt32 len, byte[] buf)
        {
            PutBuf(Convert.ToByte(dt.Hour), ref len, buf);
            PutBuf(Convert.ToByte(dt.Minute), ref len, buf);
        }

        /// <summary>截止日期时间 + ESD 测试模式</summary>
        public void PutTimeTcpESD(DateTime dt, ref UInt32 len, byte[] buf, int ESDMode)
        {
            PutBufDate(dt, ref len, buf);
            PutBufHourMinute(dt, ref len, buf);
            // Only the low byte of the mode is sent.
            PutBuf(Convert.ToByte(ESDMode & 0xff), ref len, buf);
        }

        public void AddTZ(byte[] TZ, byte count, ref UInt32 len, byte[] buf)
        {
            for (int i = 0; i < count; i++)
                PutBuf(TZ != null && i < TZ.Length ? TZ[i] : (byte)0, ref len, buf);
        }

        public void AddTZ(byte[] TZ, int count, ref UInt32 len, byte[] buf)
        {
            // The int count is cast to byte, so values above 255 wrap. For example, 256 writes
            // nothing and 260 writes 4 bytes.
            AddTZ(TZ, (byte)count, ref len, buf);
        }

        /// <summary>字符串按本地编码的字节数（不超过 MaxLen）</summary>
        public byte GetStringLen(string data, int MaxLen)
        {
            // Counts bytes in the system default encoding, not UTF-8, and caps the result at
            // MaxLen. For example, 20 bytes with MaxLen 16 gives 16.
            int n = Encoding.Default.GetByteCount(data ?? "");
            return Convert.ToByte(Math.Min(n, MaxLen));
        }

        /// <summary>填数据长度、异或校验、0x03；len 变为帧长</summary>
        public void BuildCS(ref UInt32 len, byte[] buf)
        {
            // The data length is everything after the 7-byte header. For example, len 19 gives 12,
            // stored big-endian in bytes 5 and 6 as 0x00 0x0C.
            UInt32 dataLen = len >= 7 ? len - 7 : 0;
            buf[0] = 0x02;
            buf[5] = Convert.ToByte((dataLen >> 8) & 0xff);
            buf[6] = Convert.ToByte(dataLen & 0xff);
            // The checksum XORs every byte from the start marker through the last data byte,
            // including the length just written, so the length must be set before it.
            byte cs = 0;
            for (int i = 0; i < len; i++)
                cs ^= buf[i];
            buf[len++] = cs;
            // len ends at the total frame length, which is the data length plus 9.
            buf[len++] = 0x03;
        }
    }
}
