/*
 * Shared conversion helpers: hex and Base64 decoding, Rijndael ECB encryption and decryption with
 * zero padding and a key taken from a string's bytes, and turning URL-encoded form text into JSON.
 * It also checks a device clock string against server time, builds the JSON reply containing card,
 * reader, access result and system time, and decodes reversed PIN digits. The string constants are
 * data-type codes; GetIsPin checks one of them.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Collections;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Web.Security;
using System.Linq.Expressions;
using WebServer.Controller;
using System.IO;
using StreamReader = System.IO.StreamReader;

namespace WebServer
{
    public class CloudHttpSystem
    {
        /// <summary>
        /// Returns uppercase hex with two digits per byte, so {0x0A, 0xFF} gives "0AFF"; null or
        /// empty input returns null rather than "".
        /// </summary>
        public string bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (src == null || src.Length == 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                int v = src[i] & 0xFF;
                string hv = v.ToString("X2");
                if (hv.Length < 2)
                {
                    stringBuilder.Append(0);
                }
                stringBuilder.Append(hv);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// String codes for incoming data types; GetIsPin compares against NET_DATA_TYPE_CARD and
        /// switches the type to NET_DATA_TYPE_PIN.
        /// </summary>
        public const string NET_DATA_TYPE_CARD = "0";
        public const string NET_DATA_TYPE_ORCode = "1";
        public const string NET_DATA_TYPE_PIN = "2";
        public const string NET_DATA_TYPE_Button = "3";
        public const string NET_DATA_TYPE_PC = "4";
        public const string NET_DATA_TYPE_ALARM = "5";
        public const string NET_DATA_TYPE_CHINA = "6";
        public const string NET_DATA_TYPE_NewCHINA = "26";
        public const string NET_DATA_TYPE_TransparentTransmission = "16";
        public const string NET_DATA_TYPE_SocialSecurityCard = "31";
        public const string NET_DATA_TYPE_BASE64 = "9";
        public const string NET_DATA_TYPE_Finger = "10";
        public const string NET_DATA_TYPE_VienFinger = "11";
        public const string NET_DATA_TYPE_RFID = "12";
        public const string NET_DATA_TYPE_FACE = "13";
        public const string NET_DATA_TYPE_CloudFACE = "23";
        public const string NET_DATA_TYPE_WXCARD = "15";
        public const string NET_DATA_TYPE_CardRecord = "100";
        public const string NET_DATA_TYPE_AlarmRecord = "101";
        public const string NET_DATA_TYPE_VerificationOfPersonalEvidenceCHINA = "28";

        /// <summary>
        /// Accepts URL-safe or form-mangled Base64. Spaces, such as a '+' turned into a space by
        /// URL decoding, and '-' become '+', and '_' becomes '/'. Missing padding is restored from
        /// the length mod 4, so "YWI" becomes "YWI=" and decodes to "ab". Input that cannot be
        /// decoded yields "" instead of throwing.
        /// </summary>
        protected string DecodeBase64(Encoding encode, string value)
        {
            value = value.Replace(' ', '+');
            value = value.Replace('-', '+').Replace('_', '/');
            try
            {
                switch (value.Length % 4)
                {
                    case 2: value += "=="; break;
                    case 3: value += "="; break;
                }

                string base64 = "";

                try
                {
                    byte[] bytes = Convert.FromBase64String(value);
                    base64 = encode.GetString(bytes);

                }
                catch
                {

                }
                return base64;
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// Applies the same normalisation but returns bytes; invalid Base64 returns an empty array,
        /// the same result as empty input.
        /// </summary>
        protected byte[] DecodeBase64(string value)
        {
            value = value.Replace(' ', '+');
            value = value.Replace('-', '+').Replace('_', '/');

            try
            {
                switch (value.Length % 4)
                {
                    case 2: value += "=="; break;
                    case 3: value += "="; break;
                }


                byte[] bytes = Convert.FromBase64String(value);
                return bytes;
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }

        /// <summary>
        /// The key bytes come from the system default encoding and must have a valid Rijndael key
        /// length (16, 24 or 32 bytes), which the Key assignment makes the effective size. Zero
        /// padding fills the input up to a 16-byte multiple, so 5 bytes of input give 16 bytes,
        /// returned as 32 hex characters without dashes.
        /// </summary>
        protected string Encrypt(byte[] toEncrypt, string key)
        {
            byte[] keyArray = Encoding.Default.GetBytes(key);

            char[] puc = new char[1000];

            RijndaelManaged rDel = new RijndaelManaged();

            rDel.KeySize = 128;
            rDel.Key = keyArray;

            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateEncryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);

            return BitConverter.ToString(resultArray).Replace("-", "");
        }


        public string Encrypt(string toEncrypt, string key)
        {
            byte[] keyArray = Encoding.Default.GetBytes(key);

            byte[] toEncryptArray = Encoding.Default.GetBytes(toEncrypt);

            char[] puc = new char[1000];

            RijndaelManaged rDel = new RijndaelManaged();

            rDel.KeySize = 128;
            rDel.Key = keyArray;

            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateEncryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return BitConverter.ToString(resultArray).Replace("-", "");
        }

        /// <summary>
        /// Spaces are removed and an odd-length string gets a trailing '0', so "ABC" becomes the
        /// bytes 0xAB, 0xC0; a non-hex pair makes Convert.ToByte throw FormatException.
        /// </summary>
        protected byte[] strToToHexByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
                hexString += "0";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                string v = hexString.Substring(i * 2, 2);
                v.Trim();
                if (v.Length == 2)
                    returnBytes[i] = Convert.ToByte(v, 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// Reverses Encrypt for hex input; zero padding is not removed, so the returned string
        /// keeps trailing '\0' characters up to the block end, and ciphertext that is not a
        /// multiple of 16 bytes throws.
        /// </summary>
        public string Decrypt(string toDecrypt, string key)
        {
            byte[] keyArray = Encoding.Default.GetBytes(key);

            toDecrypt = toDecrypt.Replace(" ", "");
            byte[] toEncryptArray = strToToHexByte(toDecrypt);

            RijndaelManaged rDel = new RijndaelManaged();

            rDel.KeySize = 128;
            rDel.Key = keyArray;

            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateDecryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);



            return Encoding.Default.GetString(resultArray);
        }

        public string Decrypt(byte[] toEncryptArray, string key)
        {
            byte[] keyArray = Encoding.Default.GetBytes(key);


            RijndaelManaged rDel = new RijndaelManaged();

            rDel.KeySize = 128;
            rDel.Key = keyArray;

            rDel.Mode = CipherMode.ECB;
            rDel.Padding = PaddingMode.Zeros;

            ICryptoTransform cTransform = rDel.CreateDecryptor();

            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Encoding.Default.GetString(resultArray);
        }

        /// <summary>
        /// Reads hex as UTF-16 little-endian text and drops every NUL, so "41004200" gives "AB".
        /// </summary>
        protected string GetUnCode(string value)
        {
            byte[] tmp = strToToHexByte(value);
            string temp = Encoding.Unicode.GetString(tmp);
            temp = temp.Trim('\0');
            temp = temp.Replace("\0", "");
            return temp;
        }

        /// <summary>
        /// Expects 14 digits in yyyyMMddHHmmss form followed by a two-digit weekday where 01 maps
        /// to DayOfWeek 0 and any other value n maps to n−1, so "03" gives 2, Tuesday. Returns the
        /// current server time in the same form, with the weekday digit 0–6, when the clock is more
        /// than 10 seconds off, the weekday differs or parsing fails. Returns null when the clock
        /// matches or the string is empty or shorter than 16.
        /// </summary>
        protected string GetSnyTime(string systime)
        {
            try
            {
                if (!string.IsNullOrEmpty(systime))
                    if (systime.Length >= 16)
                    {
                        string date = systime.Substring(0, 14);
                        string tmp = systime.Substring(14, 2);
                        int w = Convert.ToByte(tmp);
                        w = w == 1 ? 0 : w - 1;
                        byte dayofweek = Convert.ToByte(System.DateTime.Now.DayOfWeek);
                        DateTime dt = DateTime.ParseExact(date, "yyyyMMddHHmmss",
                            System.Globalization.CultureInfo.CurrentCulture);
                        TimeSpan timebetwen = System.DateTime.Now - dt;
                        if (Math.Abs(timebetwen.TotalSeconds) > 10 || dayofweek != w)
                        {
                            return System.DateTime.Now.ToString("yyyyMMddHHmmss") +
                                   System.DateTime.Now.DayOfWeek.ToString("D");
                        }
                    }
            }
            catch
            {
                return System.DateTime.Now.ToString("yyyyMMddHHmmss") + System.DateTime.Now.DayOfWeek.ToString("D");
            }

            return null;
        }

        /// <summary>
        /// Turns "a=1&amp;b=2" into {"a":"1","b":"2"} while keeping '=' characters that end a
        /// value. One or two trailing '=' on the whole string are cut off and added back
        /// afterwards. '=' runs directly before a quote are masked as '&amp;' during the split, so
        /// "k=YQ==&amp;m=x" gives {"k":"YQ==","m":"x"}. Value needs at least two characters after
        /// the NULs are trimmed, or Substring throws.
        /// </summary>
        public string Url2Json(string Value)
        {
            string str = Value.Trim('\0');
            string c = "";
            string bytlast = str.Substring(str.Length - 1);
            string bytlast2 = str.Substring(str.Length - 2);
            if (bytlast2 == "==")
            {
                c = "==";
                str = str.TrimEnd('=');
            }
            else if (bytlast == "=")
            {
                c = "=";
                str = str.TrimEnd('=');
            }

            str = str.Replace("&", "\",\"");
            str = str.Replace("===\"", "&&&\"");
            str = str.Replace("==\"", "&&\"");
            str = str.Replace("=\"", "&\"");
            str = str.Replace("=", "\":\"");
            str = str.Replace("&&&\"", "===\"");
            str = str.Replace("&&\"", "==\"");
            str = str.Replace("&\"", "=\"");
            str = "{\"" + str + c + "\"}";
            return str;
        }

        /// <summary>
        /// Card is cut to 16 characters; without a card, AcsRes is set to "0" with fixed note and
        /// voice texts. ActIndex is bit 0 of the numeric Reader, so "3" gives "1" and "2" gives
        /// "0"; a Reader outside 0–255 makes Convert.ToByte throw. Note, Name and Voice are added
        /// only when non-empty, and Systime is the server's current time.
        /// </summary>
        protected string formatResult(string Card, string Reader, string Open, string OpenTime, string Note, string Name,
            string vioce, bool IsLimitEmpNum = true)
        {
            Hashtable hst = new Hashtable();
            if (!String.IsNullOrEmpty(Card))
            {
                if (Card.Length > 16) Card = Card.Substring(0, 16);
                hst["Card"] = Card;
            }
            else
            {
                Open = "0";
                Note = "无卡号";
                Note = "无卡号";
                vioce = "没有收到数据";
            }

            byte d = Convert.ToByte(Reader);
            d = Convert.ToByte(d & 0x01);
            string ActIndex = d.ToString();

            hst["ActIndex"] = ActIndex;

            hst["Reader"] = Reader;
            hst["AcsRes"] = Open;
            hst["Time"] = OpenTime;

            if (!string.IsNullOrEmpty(Note)) hst["Note"] = Note;
            if (!string.IsNullOrEmpty(Name)) hst["Name"] = Name;
            if (!string.IsNullOrEmpty(vioce)) hst["Voice"] = vioce;

            hst["Systime"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string str = APExternal.Encode(hst);
            return str;
        }

        /// <summary>
        /// Pin is a decimal number whose lowercase hex digits are read in reverse order up to the
        /// first 'f'. For example, "4660" is hex "1234" and gives "4321", and "4094" is "ffe" and
        /// gives "e". Only a card-type input is rewritten into Card and the PIN type. An empty Pin
        /// returns false; otherwise the method returns true, and non-numeric or out-of-range text
        /// throws.
        /// </summary>
        protected bool GetIsPin(string Pin, ref string Card, ref string type)
        {
            if (Pin == "") return false;
            string st = Convert.ToString((Int64)Convert.ToUInt32(Pin), 16);
            char[] s = st.ToCharArray();
            Array.Reverse(s);
            Pin = "";
            foreach (var item in s)
            {
                if (item == 'f')
                {
                    break;
                }

                if (item == 'F')
                {
                    break;
                }

                Pin += item.ToString();
            }

            if (type == NET_DATA_TYPE_CARD)
            {
                Card = Pin;
                type = NET_DATA_TYPE_PIN;
            }

            return true;
        }
    }
}
