using AcsSystem;
using NorleVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

namespace WebServer
{
    /// <summary>
    /// 服务端通用转换与工具（与 AcsBS.APExternal 同形，转换交给 AcsSystem.APSystem / APJson）
    /// 常用转换也可按扩展方法写法调用：obj.ToString(""), obj.ToInt(0), obj.ToByte(), str.ToHashtable(), time.SetShowString(..)
    /// </summary>
    public static class APExternal
    {
        static TDataBase dataBase;
        static readonly object dataBaseLock = new object();

        /// <summary>
        /// 数据库操作对象（Mediator 挂 build_event 以推送建库进度）；首次使用时建立，读取连接字符串 "SQL"
        /// </summary>
        public static TDataBase APDataBase
        {
            get
            {
                // Checked again inside the lock so that two threads that both saw null do not each
                // build a TDataBase. The outer check skips the lock once the instance exists.
                if (dataBase == null)
                {
                    lock (dataBaseLock)
                    {
                        if (dataBase == null) dataBase = new TDataBase();
                    }
                }
                return dataBase;
            }
        }

        #region 转换
        /// <summary>
        /// 将值转换为字符串
        /// </summary>
        /// <param name="o">要转换的值</param>
        /// <param name="def">空值时默认为</param>
        public static string ToString(this object o, string def = "")
        {
            return APSystem.ToString(o, def);
        }

        /// <summary>
        /// 将值转换为int型，无法转换时返回默认值
        /// </summary>
        public static int ToInt(this object o, int def = 0)
        {
            return APSystem.ToInt(o, def);
        }

        /// <summary>
        /// 将值转换为int型，允许带小数的值（取整数部分），如 "12.5" → 12
        /// </summary>
        public static int ToInt2(object o, int def = 0)
        {
            string s = ToString(o, "").Trim();
            if (s == "") return def;
            double d;
            // The range check comes before the cast because casting a double outside the int range
            // gives no usable value. The cast truncates toward zero: "12.5" gives 12, "-3.7" gives
            // -3, and "3e9" gives def. Invariant culture keeps "12.5" valid on any server locale,
            // while "12,5" falls back to def.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)
                && d >= int.MinValue && d <= int.MaxValue)
            {
                return (int)d;
            }
            return def;
        }

        /// <summary>
        /// 将值转换为double，无法转换时返回默认值
        /// </summary>
        public static double ToDouble(object o, double def = 0)
        {
            string s = ToString(o, "").Trim();
            double d;
            if (s != "" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return d;
            }
            return def;
        }

        /// <summary>
        /// 将值转换为byte，无法转换时返回默认值
        /// </summary>
        public static byte ToByte(this object o, byte def = 0)
        {
            return APSystem.ToByte(o, def);
        }

        /// <summary>
        /// True or False：1/true 为 true，0/false/空 为 false，其它无法识别的值为 false
        /// </summary>
        public static bool ToBoolean(object o)
        {
            try
            {
                return APSystem.ToBoolean(o);
            }
            catch
            {
                return ToInt(o, 0) > 0;
            }
        }

        /// <summary>
        /// True 为 1，其它为 0
        /// </summary>
        public static int ToBooleanValueInt(object o)
        {
            return APSystem.ToBooleanValueInt(o);
        }

        /// <summary>
        /// 將指定的值轉換為 DateTime，無法轉換時返回預設值
        /// </summary>
        public static DateTime ToDate(object o, DateTime def)
        {
            return APSystem.ToDate(o, def);
        }

        /// <summary>
        /// 将值（JSON字符串或Hashtable）转换为Hashtable，空值或无法转换时返回空表
        /// </summary>
        public static Hashtable ToHashtable(this object o)
        {
            try
            {
                // Never returns null. A null result or any exception gives an empty table, so
                // callers can index the result directly.
                return APSystem.ToHashtable(o) ?? new Hashtable();
            }
            catch
            {
                return new Hashtable();
            }
        }

        /// <summary>
        /// 将值（JSON字符串或ArrayList）转换为ArrayList，空值或无法转换时返回空表
        /// </summary>
        public static ArrayList ToArrayList(object o)
        {
            try
            {
                // Follows the same rule as ToHashtable: callers always get a list, which is empty
                // on failure.
                return APSystem.ToArrayList(o) ?? new ArrayList();
            }
            catch
            {
                return new ArrayList();
            }
        }

        /// <summary>
        /// 权限组ID：字符串/数字转 int，"-1"（单独设置）保持 -1
        /// </summary>
        public static int AcsIDToInt(object o, int def = 0)
        {
            // Goes through ToInt2, so "-1" stays -1 and "3.0" gives 3.
            return ToInt2(o, def);
        }
        #endregion

        #region JSON
        /// <summary>
        /// 转换为JSON格式字符串（空对象/空数组为 ""）
        /// </summary>
        public static string Encode(object o)
        {
            return APSystem.Encode(o);
        }

        /// <summary>
        /// 还原JSON格式字符串（对象为 Hashtable，数组为 ArrayList），无法解析时为 null
        /// </summary>
        public static object Decode(string o)
        {
            try
            {
                // Parse errors are swallowed, so callers must check the result for null.
                return APSystem.Decode(o);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 把Json格式字符串转换成对象，失败时为 default(T)
        /// </summary>
        public static T JsonToModel<T>(string Json)
        {
            return APJson.JsonToModel<T>(Json);
        }

        /// <summary>
        /// 对象转JSON后去掉最外层括号，如 ArrayList [1,2] → "1,2"
        /// </summary>
        public static string ObjToStr(object o)
        {
            return APSystem.ObjToStr(o);
        }
        #endregion

        #region 表格
        /// <summary>
        /// DataTable 转 Hashtable 行的 ArrayList（DBNull 为 null）
        /// </summary>
        public static ArrayList DataTableToArrayList(DataTable dt)
        {
            return APSystem.DataTableToArrayList(dt);
        }

        /// <summary>
        /// DataTable 转 Hashtable 行的 List
        /// </summary>
        public static List<Hashtable> DataTableToListHashtable(DataTable dt)
        {
            return APSystem.DataTableToListHashtable(dt) ?? new List<Hashtable>();
        }

        /// <summary>
        /// 取 Dictionary 中的值，不存在时返回默认值
        /// </summary>
        public static V DictionaryToString<K, V>(Dictionary<K, V> dic, K key, V def)
        {
            V value;
            // A null key must be checked here because Dictionary.TryGetValue throws on a null key.
            // A null dictionary or a null key returns def.
            if (dic != null && key != null && dic.TryGetValue(key, out value))
            {
                return value;
            }
            return def;
        }
        #endregion

        #region 状态
        /// <summary>
        /// 表格行状态是否为新增：新增返回 1，否则 0
        /// </summary>
        public static int IsAdd(string state)
        {
            // Null is treated as empty, and the match ignores case and surrounding spaces, so "
            // Added " counts as new.
            string s = (state ?? "").Trim().ToLower();
            return (s == "added" || s == "add" || s == "new" || s == "insert") ? 1 : 0;
        }

        /// <summary>
        /// 表格行状态是否为编辑：编辑返回 2，否则返回 def
        /// </summary>
        public static int IsEdit(string state, int def = 0)
        {
            string s = (state ?? "").Trim().ToLower();
            return (s == "edit" || s == "modified" || s == "update") ? 2 : def;
        }
        #endregion

        #region 位与十六进制
        /// <summary>
        /// 读取字节的第 index 位（1~8，1 为最低位），返回 0/1
        /// </summary>
        public static int ByteToBitRead(byte b, int index)
        {
            if (index < 1 || index > 8) return 0;
            // Index 1 is bit 0. For b = 0x05, index 3 gives 1 and index 2 gives 0. An index
            // outside 1..8 reads as 0 instead of throwing.
            return (b >> (index - 1)) & 0x01;
        }

        /// <summary>
        /// 设置字节的第 index 位（1~8，1 为最低位）为 value（非 0 为 1）
        /// </summary>
        public static byte ByteToBitSet(byte b, int index, int value)
        {
            if (index < 1 || index > 8) return b;
            int mask = 1 << (index - 1);
            // For index 4 the mask is 0x08. Setting it on 0x01 gives 0x09, and clearing it on 0x0F
            // gives 0x07. An out-of-range index returns b unchanged.
            return (byte)(value != 0 ? (b | mask) : (b & ~mask));
        }

        /// <summary>
        /// 十六进制字符串转字节数组（忽略空格与 "-"，奇数位前补 0）
        /// </summary>
        public static byte[] StrToHexByte(string hexString)
        {
            string s = (hexString ?? "").Replace(" ", "").Replace("-", "");
            // A leading 0 is added for odd lengths, so "ABC" gives {0x0A, 0xBC} and "1-2 3" gives
            // {0x01, 0x23}. Null gives an empty array. A non-hex character makes Convert.ToByte
            // throw, and nothing here catches it.
            if (s.Length % 2 != 0) s = "0" + s;
            byte[] ret = new byte[s.Length / 2];
            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
            }
            return ret;
        }

        /// <summary>
        /// 字节数组转大写十六进制字符串（无分隔）
        /// </summary>
        public static string HexByteToStr(byte[] data)
        {
            if (data == null) return "";
            StringBuilder sb = new StringBuilder(data.Length * 2);
            // "X2" pads each byte to two digits, so {0x0A, 0xFF} gives "0AFF".
            foreach (byte b in data) sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
        #endregion

        #region 显示与日志
        /// <summary>
        /// 界面消息：{"Time","OBJ","Message"} 的 JSON
        /// </summary>
        public static string SetShowString(this DateTime Time, string OBJ, string Message)
        {
            return APSystem.SetShowString(Time, OBJ, Message);
        }

        /// <summary>
        /// 调试信息写入 TestLog
        /// </summary>
        public static void Debug(string className, string module, string method, string message)
        {
            try
            {
                // Logging failures are swallowed so that a broken log never propagates into the
                // caller's operation.
                TestLog.SetLog(string.Format("[{0}][{1}][{2}] {3}", className, module, method, message));
            }
            catch
            {
            }
        }

        /// <summary>
        /// 错误信息写入 WebServerLog
        /// </summary>
        public static void Error(string className, string module, string method, string message)
        {
            try
            {
                WebServerLog.SetLog(string.Format("Error [{0}][{1}][{2}] {3}", className, module, method, message));
            }
            catch
            {
            }
        }
        #endregion
    }
}
