/*
 * Extracts an 18-digit ID number and a Chinese name from social security card text. The byte-level
 * Unpack strips optional framing bytes and decodes the text. Both Unpack methods then share
 * CardText.Parse, which returns a table with card and name keys only when both are found, and an
 * empty table otherwise.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace WebServer.HttpCard.Customized
{
    /// <summary>
    /// 社保卡读头数据（STX 0x02 ... ETX 0x03，内容为文本）解析：{card 身份证号, name 姓名}
    /// </summary>
    public static class SocialSecurityCardUnpack
    {
        public static Hashtable Unpack(byte[] bytes)
        {
            // Fewer than 3 bytes returns empty. A leading 0x02 and a trailing 0x03 are dropped
            // when present: 8 bytes framed by both give start 1 and length 6.
            if (bytes == null || bytes.Length < 3) return new Hashtable();
            int start = bytes[0] == 2 ? 1 : 0;
            int len = bytes.Length - start - (bytes[bytes.Length - 1] == 3 ? 1 : 0);
            string text;
            try
            {
                text = Encoding.GetEncoding("GB2312").GetString(bytes, start, len);
            }
            catch (Exception)
            {
                // If GB2312 cannot be obtained or decoding throws, the same byte range is read as
                // UTF-8.
                text = Encoding.UTF8.GetString(bytes, start, len);
            }
            return CardText.Parse(text);
        }
    }

    /// <summary>
    /// 四川社保卡二维码/读头文本解析：{card 身份证号, name 姓名}
    /// </summary>
    public static class SiChuanSocialSecurityCardUnpack
    {
        public static Hashtable Unpack(string data)
        {
            return CardText.Parse(data);
        }
    }

    /// <summary>
    /// 从文本中取18位身份证号与中文姓名
    /// </summary>
    internal static class CardText
    {
        /// <summary>
        /// The lookarounds reject a match embedded in a longer digit run. The last character may be
        /// x, which is upper-cased on output.
        /// </summary>
        private static readonly Regex IdNo = new Regex(@"(?<![0-9])[1-9][0-9]{16}[0-9Xx](?![0-9])");
        private static readonly Regex Name = new Regex(@"[\u4e00-\u9fa5·]{2,20}");

        public static Hashtable Parse(string text)
        {
            Hashtable h = new Hashtable();
            if (string.IsNullOrEmpty(text)) return h;
            text = text.Replace("\0", "");
            Match id = IdNo.Match(text);
            // The first run of 2 to 20 Chinese characters or middle dots is taken as the name, so
            // any earlier Chinese text in the record wins.
            Match name = Name.Match(text);
            if (id.Success && name.Success)
            {
                h["card"] = id.Value.ToUpper();
                h["name"] = name.Value;
            }
            return h;
        }
    }
}
