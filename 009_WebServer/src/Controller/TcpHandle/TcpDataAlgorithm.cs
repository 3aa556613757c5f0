/*
 * Converts values to and from the byte layouts carried in TCP packets. Outgoing card numbers,
 * PINs, names, strings and dates are packed into fixed-length buffers, and received bytes are
 * turned back into card numbers, ID-card fields, hex text and BCD digit strings. Every member is
 * static, and the only shared state is the Bit8 mask table, which the static constructor fills and
 * ArrAcsHandle reads. Many methods catch conversion failures and return a buffer of the expected
 * length (zero- or 0xFF-filled) or an empty string rather than throwing. PutBufCard and GetCard
 * are inverses for values that fit in 32 bits.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace WebServer.Controller.TcpHandle
{
    /// <summary>
    /// TCP 包操作相关算法
    /// </summary>
    public class TcpDataAlgorithm
    {
        /// <summary>
        /// Single-bit masks indexed by bit position: Bit8[i] has only bit i set, from the least
        /// significant bit up.
        /// </summary>
        private static byte[] Bit8;

        static TcpDataAlgorithm()
        {
            Bit8 = new byte[8];
            Bit8[0] = 0x01;
            Bit8[1] = 0x02;
            Bit8[2] = 0x04;
            Bit8[3] = 0x08;
            Bit8[4] = 0x10;
            Bit8[5] = 0x20;
            Bit8[6] = 0x40;
            Bit8[7] = 0x80;
        }


        /// <summary>
        /// 位与判断是否已经启用
        /// </summary>
        /// <param name="data"></param>
        /// <param name="and"></param>
        /// <returns></returns>
        public static int GetBitwiseAND(byte data, byte and)
        {
            try
            {
                // Returns 1 only when every bit set in and is also set in data, so an and of 0
                // always gives 1.
                return ((data & and) == and ? 1 : 0);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 与字节“或操作”对应的数据位
        /// </summary>
        /// <param name="data">原字节数据</param>
        /// <param name="bit">或操作位</param>
        /// <param name="isRun">是否启用或操作</param>
        /// <returns></returns>
        public static byte BitOrData(byte data, byte bit, int isRun)
        {
            // Only an isRun of exactly 1 sets the bits; any other value returns data unchanged.
            if (isRun == 1)
            {
                return data = (byte)(data | bit);
            }
            else
                return data;
        }


        /// <summary>
        /// 与字节“或操作”对应的数据位
        /// </summary>
        /// <param name="data">原字节数据</param>
        /// <param name="bit">或操作位</param>
        /// <returns></returns>
        public static byte BitOrData(byte data, byte bit)
        {
            return data = (byte)(data | bit);
        }

        /// <summary>
        /// 处理卡数据
        /// </summary>
        /// <param name="CardNo"></param>
        /// <returns></returns>
        public static byte[] PutBufCard(string CardNo)
        {
            byte[] pBuf = new byte[4];
            try
            {
                // Text that is not a number or does not fit in a UInt64 throws here, and the catch
                // turns that into four zero bytes.
                UInt64 Data = Convert.ToUInt64(CardNo);
                // Stores the low 32 bits least significant byte first and drops higher bits, e.g.
                // "305419896" (0x12345678) becomes 78 56 34 12.
                pBuf[0] = Convert.ToByte(Data & 0xFF);
                pBuf[1] = Convert.ToByte((Data >> 8) & 0xFF);
                pBuf[2] = Convert.ToByte((Data >> 16) & 0xFF);
                pBuf[3] = Convert.ToByte((Data >> 24) & 0xFF);
                return pBuf;
            }
            catch
            {
                return new byte[4];
            }
        }

        /// <summary>
        /// 处理卡密码
        /// </summary>
        /// <param name="AData"></param>
        /// <returns></returns>
        public static byte[] PutBufPin2(String AData)
        {
            if (String.IsNullOrEmpty(AData))
            {
                AData = "0";
            }
            // Unlike its neighbours this has no catch, so non-numeric text throws to the caller;
            // null or empty becomes 0 and gives {0, 0}.
            UInt64 Data = Convert.ToUInt64(AData);
            byte[] pBuf = new byte[2];
            // Only the low 16 bits are kept, high byte first, e.g. "4660" (0x1234) becomes 12 34.
            pBuf[0] = Convert.ToByte((Data >> 8) & 0xFF);
            pBuf[1] = Convert.ToByte(Data & 0xFF);
            return pBuf;
        }

        public static byte[] PutBufPin2X(String AData)
        {
            if (AData == "")
            {
                return new byte[] { 0xAB, 0xCD };//0xABCD代表未设置	
            }

            byte[] pin2x = new byte[4];
            byte[] pBuf = new byte[2];
            byte[] data = Encoding.UTF8.GetBytes(AData);

            try
            {
                int len = data.Length;
                //控制缓冲区长度
                for (int i = 0; i < 4; i++) pin2x[i] = 0xff;
                //字符个数
                if (len > 4) len = 4;

                // Subtracting 0x30 turns a digit character into its value; a character below '0'
                // goes negative, Convert.ToByte throws, and the catch returns {0, 0}.
                for (int i = 0; i < len; i++) pin2x[i] = Convert.ToByte(data[i] - 0x30);
                // Packs two digits per byte as BCD, first digit in the high nibble; unused
                // positions stay 0xFF and so give nibble F, e.g. "12" becomes 0x12, 0xFF.
                for (int i = 0; i < 2; i++) pBuf[i] = Convert.ToByte(((pin2x[(i * 2)] << 4) & 0xF0) + (pin2x[i * 2 + 1] & 0x0F));
                return pBuf;
            }
            catch
            {
                return new byte[2];
            }
        }

        /// <summary>
        /// 处理卡2次认证密码
        /// </summary>
        /// <param name="AData"></param>
        /// <returns></returns>
        public static byte[] PutBufPin4(String AData)
        {
            byte[] pin4 = new byte[8];
            byte[] pBuf = new byte[4];
            byte[] data = Encoding.UTF8.GetBytes(AData);
            try
            {
                int len = data.Length;
                //控制缓冲区长度
                for (int i = 0; i < 8; i++)
                { pin4[i] = 0xff; }
                //字符个数
                if (len > 8) { len = 8; }
                // Same digit packing as PutBufPin2X but with up to 8 characters into 4 bytes, e.g.
                // "123456" becomes 12 34 56 FF.
                for (int i = 0; i < len; i++)
                { pin4[i] = Convert.ToByte(data[i] - 0x30); }

                for (int i = 0; i < 4; i++)
                {
                    pBuf[i] = Convert.ToByte(((pin4[i * 2] << 4) & 0xF0) + (pin4[i * 2 + 1] & 0x0F));
                }
                return pBuf;
            }
            catch (Exception)
            {
                // On a conversion failure the whole result is 0xFF in every byte, not zeros.
                pBuf = new byte[4];
                for (int i = 0; i < pBuf.Length; i++)
                    pBuf[i] = 0xff;
                return pBuf;
            }
        }

        /// <summary>
        /// 组织数组
        /// </summary>
        /// <param name="source"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static byte ArrAcsHandle(int[] source, int index)
        {
            byte rValue = 0;
            // Reads source[index] through source[index + 7], so the array must hold at least index
            // + 8 items; an element equal to 1 sets bit i, e.g. {1,0,1,0,0,0,0,1} gives 0x85.
            for (int i = 0; i < Bit8.Length; i++)
            {
                if (source[index + i] == 1)
                {
                    rValue = (byte)(rValue | Bit8[i]);
                }
            }
            return rValue;
        }

        /// <summary>
        /// 处理日期时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static byte[] PutBufDate(DateTime dt)
        {
            byte[] DateBuf = new byte[5];
            int tempYear = dt.Year;
            // Years from 2000 on are stored as an offset, so 2024 becomes 24; earlier years keep
            // only their low byte, e.g. 1999 becomes 0xCF.
            if (dt.Year >= 2000)
            {
                tempYear -= 2000;
            }
            // Five bytes hold year, month, day, hour and minute; seconds are not stored.
            DateBuf[0] = Convert.ToByte(tempYear & 0xFF);
            DateBuf[1] = Convert.ToByte(dt.Month & 0xFF);
            DateBuf[2] = Convert.ToByte(dt.Day & 0xFF);
            DateBuf[3] = Convert.ToByte(dt.Hour & 0xFF);
            DateBuf[4] = Convert.ToByte(dt.Minute & 0xFF);
            return DateBuf;
        }

        public static byte[] PutBufCardName(string name)
        {
            byte[] a = Encoding.Default.GetBytes(name);
            byte[] buffer = new byte[8];
            try
            {
                // The name is encoded with the system default encoding, cut to at most 8 bytes and
                // zero-padded to exactly 8.
                int i = a.Length;
                if (i > 8)
                {
                    i = 8;
                }
                for (int j = 0; j < 8; j++)
                    buffer[j] = 0;
                for (int j = 0; j < i; j++)
                    buffer[j] = Convert.ToByte(a[j]);
                return buffer;
            }
            catch
            {
                return buffer;
            }
        }

        /// <summary>
        /// 处理5C用户姓名
        /// </summary>
        /// <param name="AData"></param>
        /// <param name="MaxLen"></param>
        /// <returns></returns>
        public static byte[] PutBufString(string AData, int MaxLen)
        {
            byte[] ps = Encoding.Default.GetBytes(AData);
            // The buffer starts zero-filled, so shorter text is padded with zeros and longer text
            // is cut at MaxLen bytes.
            byte[] buffer = new byte[MaxLen];
            try
            {
                int i = ps.Length;
                if (i > MaxLen)
                {
                    i = MaxLen;
                }

                for (int j = 0; j < i; j++)
                    buffer[j] = Convert.ToByte(ps[j]);
            }
            catch (Exception)
            {
            }
            return buffer;
        }

        /// <summary>
        /// 字节数组 转 结构体
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object ByteToStruct(byte[] bytes, Type type)
        {
            try
            {
                // Only the first size bytes are used; extra bytes are ignored, while a too-short
                // array or any marshalling failure gives null.
                int size = System.Runtime.InteropServices.Marshal.SizeOf(type);
                if (size > bytes.Length)
                {
                    return null;
                }
                //分配结构体内存空间
                IntPtr structPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                //将byte数组拷贝到分配好的内存空间
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, structPtr, size);
                //将内存空间转换为目标结构体
                object obj = System.Runtime.InteropServices.Marshal.PtrToStructure(structPtr, type);
                //释放内存空间
                System.Runtime.InteropServices.Marshal.FreeHGlobal(structPtr);
                return obj;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 身份证数据
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        public static APTcpCloudB.CloudB_RChinaCard GetChinaCard(APTcpCloudB.CloudB_RChinaCardByte Data)
        {
            APTcpCloudB.CloudB_RChinaCard item = new APTcpCloudB.CloudB_RChinaCard();
            // Name, Address and Dept are kept as raw bytes shown as space-separated hex pairs, not
            // decoded to text.
            item.Name = ToHexStrFromByte(Data.Name);
            item.Sex = "0";
            // Sex is "1" only when the byte is 0x30; every other value gives "0".
            if (Data.Sex == 0x30) item.Sex = "1";

            // Nation is decoded as UTF-16 little-endian text, unlike the other fields.
            string teststring = System.Text.Encoding.Unicode.GetString(Data.Nation); //供test用string
            item.Nation = teststring;
            // Birthday, Card and the validity dates pass through ASCii2Char, so they stay as
            // character strings and are not parsed as dates.
            item.Birthday = ASCii2Char(Data.Birthday);
            item.Address = ToHexStrFromByte(Data.Address);
            item.Card = ASCii2Char(Data.Card);
            item.Dept = ToHexStrFromByte(Data.Dept);
            item.DateFrm = ASCii2Char(Data.DateFrm);
            item.DateTo = ASCii2Char(Data.DateTo);
            return item;
        }

        private static string ToHexStrFromByte(byte[] data)
        {
            StringBuilder returnStr = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                // Each byte becomes two uppercase hex digits and a space; Trim removes the last
                // space, e.g. {0x4E, 0x2D} gives "4E 2D".
                returnStr.Append(string.Format("{0:X2} ",data[i]));
            }
            return returnStr.ToString().Trim();
        }

        private static string ASCii2Char(byte[] bytes)
        {
            byte bTmp;
            StringBuilder builder = new StringBuilder(bytes.Length);

            for (int i = 0; i < bytes.Length; i++)
            {
                bTmp = bytes[i];
                // A digit byte is appended as its numeric value, which prints as the same digit
                // (0x35 gives "5"); any other byte is appended as a single character.
                if (bTmp >= 0x30 && bTmp <= 0x39)
                    builder.Append((byte)(bTmp & 0x0f));
                else
                    builder.Append((char)bTmp);
            }
            return builder.ToString();
        }


        private static DateTime StringToDateTime(string date)
        {
            try
            {
                // Expects exactly eight digits such as "20240131"; anything else falls back to the
                // current time.
                return DateTime.ParseExact(date, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// 字节数组转16进制字符串
        public static string BytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Null or empty input gives null rather than an empty string.
            if (src == null || src.Length <= 0)
            {
                return null;
            }

            for (int i = 0; i < src.Length; i++)
            {
                // Output is uppercase hex with no separators, e.g. {0x0A, 0xFF} gives "0AFF".
                int v = src[i] & 0xFF;
                String hv = v.ToString("X2");
                if (hv.Length < 2)
                {
                    stringBuilder.Append(0);
                }
                stringBuilder.Append(hv);
            }
            return stringBuilder.ToString();
        }

        public static string GetEmpPhotoBase64Name(string photoName)
        {
            try
            {
                if (!File.Exists(photoName))
                {
                    
                }
                // Any read failure, including a missing file, is caught below and gives an empty
                // string.
                byte[] arrM = System.IO.File.ReadAllBytes(photoName);
                return Convert.ToBase64String(arrM);
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetCard(byte[] data)
        {
            Byte[] bCards = new Byte[4];
            // Reverses the order of the first four bytes so that data[0] ends up least
            // significant, matching the layout PutBufCard writes; data needs at least four bytes.
            bCards[0] = data[3];
            bCards[1] = data[2];
            bCards[2] = data[1];
            bCards[3] = data[0];

            UInt32 c1 = (UInt32)(bCards[0] * 0x1000000);
            UInt32 c2 = (UInt32)(bCards[1] * 0x10000);
            UInt32 c3 = (UInt32)(bCards[2] * 0x100);
            UInt32 c4 = (UInt32)(bCards[3]);
            // For data {0x78, 0x56, 0x34, 0x12} this gives 0x12345678, returned as the decimal
            // string "305419896".
            UInt32 lCardNo = c1 + c2 + c3 + c4;
            return Convert.ToString(lCardNo);
        }

        public static string BcdToString(byte[] data, int startIndexing, int totalLength)
        {
            StringBuilder mSb = new StringBuilder();
            // Each byte gives two decimal digits, high nibble first, e.g. {0x12, 0x34} gives
            // "1234"; a nibble above 9 prints as two digits such as "10".
            for (int i = 0; i < totalLength; i++)
            {
                mSb.Append(((byte)((data[i + startIndexing] >> 4) & 0x0F)).ToString());
                mSb.Append(((byte)(data[i + startIndexing] & 0x0F)).ToString());
            }
            return mSb.ToString();
        }
    }
}
