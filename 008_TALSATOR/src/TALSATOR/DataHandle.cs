/*
 * Turns loosely typed objects into strings or string arrays and returns a fallback instead of
 * throwing. ToString maps null, or an exception from the object's own ToString, to defaultValue.
 * ToStringArr hands back the object only when it already is a string[], otherwise an empty array,
 * so callers can iterate the result without checking for null.
 */
using System;

namespace TALSATOR
{
    public class DataHandle
    {
        /// <summary>
        /// 转换为字符，错误返回默认值defaultValue
        /// </summary>
        /// <param name="o"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string ToString(object o, string defaultValue = "")
        {
            try
            {
                if (o == null)
                {
                    return defaultValue;
                }
                else
                {
                    // If an override of ToString returns null, that null is passed through and is
                    // not replaced by defaultValue.
                    return o.ToString();
                }
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
        /// <summary>
        /// 字符数组转换
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string[] ToStringArr(object o)
        {
            try
            {
                // The as cast does no conversion: a List<string> or an object[] holding strings
                // also yields the empty array.
                string[] strarr = o as string[];
                if (strarr == null)
                {
                    return new string[0];
                }
                else
                {
                    return strarr;
                }
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}
