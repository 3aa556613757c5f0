/*
 * Lenient converters that return a fallback instead of throwing. Null or unconvertible input gives
 * an empty string, 0, or a byte default chosen by the caller.
 */
using System;

namespace WebServer.Controller.TcpHandle
{
    public class DataHandle
    {
        /// <summary>
        /// 轉String
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToString(object o)
        {
            try
            {
                if (o != null)
                {
                    return o.ToString();
                }
            }
            catch
            {
            }
            return "";
        }

        public static string ToStringReplaceNRO(object o)
        {
            try
            {
                if (o != null)
                {
                    // Removes every line feed, carriage return and NUL character anywhere in the
                    // text, not just at the ends.
                    return o.ToString()
                        .Replace("\n", string.Empty)
                        .Replace("\r", string.Empty)
                        .Replace("\0", string.Empty);
                }
            }
            catch
            {
                
            }
            return "";
        }
        
        public static int ToInt(object o)
        {
            try
            {
                if (o != null)
                {
                    // Surrounding whitespace is allowed, so " 12 " gives 12. Text such as "12.5",
                    // or a value beyond the int range, gives 0.
                    return int.Parse(o.ToString());
                }
            }
            catch
            {
            }
            return 0;
        }

        public static byte ToByte(object o,byte defaultValue = 0)
        {
            try
            {
                if (o != null)
                {
                    // Parses to int first and then narrows to a byte. "300" and "-1" fail the
                    // narrowing and return defaultValue.
                    return Convert.ToByte(int.Parse(o.ToString()));
                }
            }
            catch
            {
            }
            return defaultValue;
        }
    }
}
