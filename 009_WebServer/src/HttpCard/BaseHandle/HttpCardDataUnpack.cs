/*
 * Helpers for controller payloads: lenient Base64 decoding that never throws, a printable-ASCII
 * test, and a decode-and-re-encode round trip that normalizes Base64 text.
 */
using System;

namespace WebServer.HttpCard.BaseHandle
{
    /// <summary>
    /// HTTP 控制器上传数据的解码工具
    /// </summary>
    public static class HttpCardDataUnpack
    {
        /// <summary>
        /// BASE64（含URL安全字符、空格、缺少补位）转字节，失败返回空数组
        /// </summary>
        public static byte[] Base64ToBytes(string value)
        {
            return DecodeBase64(value);
        }

        /// <summary>
        /// 前 length 个字节是否都是可见 ASCII
        /// </summary>
        public static bool IsASCII(byte[] bytes, int length)
        {
            // Null or empty input gives false. length is clamped to the array size, and a length
            // of 0 or less checks nothing and returns true.
            if (bytes == null || bytes.Length == 0) return false;
            if (length > bytes.Length) length = bytes.Length;
            for (int i = 0; i < length; i++)
            {
                if (bytes[i] < 0x20 || bytes[i] > 0x7E) return false;
            }
            return true;
        }

        /// <summary>
        /// BASE64 解码，失败返回空数组
        /// </summary>
        public static byte[] DecodeBase64(string value)
        {
            if (string.IsNullOrEmpty(value)) return new byte[0];
            // Trim runs before spaces become '+', so only interior spaces are treated as a '+'
            // lost to URL form decoding. '-' and '_' from the URL-safe alphabet are mapped back to
            // standard Base64.
            value = value.Trim().Replace("\r", "").Replace("\n", "").Replace(' ', '+');
            value = value.Replace('-', '+').Replace('_', '/');
            try
            {
                // Padding is restored: "YWI" (length 3) becomes "YWI=" and decodes to two bytes. A
                // length of 1 mod 4 is left alone, fails to decode and returns an empty array.
                switch (value.Length % 4)
                {
                    case 2: value += "=="; break;
                    case 3: value += "="; break;
                }
                return Convert.FromBase64String(value);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// 检查 BASE64，合法返回规范化字符串，否则返回空串
        /// </summary>
        public static string CheckBase64(string value)
        {
            // Input that decodes to zero bytes is reported as invalid too.
            byte[] bytes = DecodeBase64(value);
            if (bytes.Length == 0) return "";
            return Convert.ToBase64String(bytes);
        }
    }
}
