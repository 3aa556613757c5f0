/*
 * Static gateway that forwards every database call to APExternal.APDataBase. Null results from the
 * selects, queries and procedure runs are replaced with empty containers, so callers can use them
 * without a null check. For Query and the Hashtable overload of QueryDataTable, ToParameters scans
 * the SQL for @names and turns the Hashtable into SqlParameters; Select and Execute pass the
 * Hashtable on unchanged. The second half converts card numbers between the stored decimal form
 * and display formats chosen by a cached CardFormat value, and builds search and sort fragments
 * for card columns.
 */
using AcsSystem;
using NorleVo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace WebServer
{
    /// <summary>
    /// 数据库访问（静态），交给 APExternal.APDataBase（NorleVo.TDataBase，连接字符串 "SQL"）；
    /// 另含卡号显示格式（配置节点 CardNoFormat）的转换。
    /// </summary>
    public static class DBSys
    {
        /// <summary>
        /// Read through on every call rather than stored, so it always uses the current
        /// APExternal.APDataBase.
        /// </summary>
        static TDataBase DB { get { return APExternal.APDataBase; } }

        #region 数据库操作
        /// <summary>
        /// 执行查询，返回 Hashtable 行的 ArrayList（参数按 @名 取自 args 的 "@名" 或 "名"）
        /// </summary>
        public static ArrayList Select(string sql, Hashtable args = null)
        {
            return DB.Select(sql, args) ?? new ArrayList();
        }

        /// <summary>
        /// 执行查询并得到 DataSet；args 可为 null、Hashtable（按 @名 取值）或 SqlParameter[]
        /// </summary>
        public static DataSet Query(string sql, object args = null)
        {
            // Unlike Select, Query converts args itself with ToParameters before handing them on.
            return DB.Query(sql, ToParameters(sql, args)) ?? new DataSet();
        }

        /// <summary>
        /// 执行查询并得到 DataTable
        /// </summary>
        public static DataTable QueryDataTable(string sql)
        {
            return DB.QueryDataTable(sql) ?? new DataTable();
        }

        /// <summary>
        /// 带参数执行查询并得到 DataTable
        /// </summary>
        public static DataTable QueryDataTable(string sql, SqlParameter[] parameters)
        {
            return DB.QueryDataTableAsync(sql, parameters) ?? new DataTable();
        }

        /// <summary>
        /// 带参数执行查询并得到 DataTable（参数按 @名 取自 Hashtable）
        /// </summary>
        public static DataTable QueryDataTable(string sql, Hashtable args)
        {
            // Converts the Hashtable first, then reuses the SqlParameter overload and its
            // empty-table fallback.
            return QueryDataTable(sql, ToParameters(sql, args));
        }

        /// <summary>
        /// 执行更新（参数按 @名 取自 args）
        /// </summary>
        public static bool Execute(string sql, Hashtable args = null)
        {
            return DB.Execute(sql, args);
        }

        /// <summary>
        /// 执行带 SqlParameter 的更新
        /// </summary>
        public static bool ExecuteParameter(string sql, SqlParameter[] parameters)
        {
            return DB.ExecuteParameter(sql, parameters);
        }

        /// <summary>
        /// 执行插入并返回新记录ID（0 为失败）
        /// </summary>
        public static int ExecuteWithid(string sql, Hashtable args)
        {
            return DB.ExecuteWithid(sql, args);
        }

        /// <summary>
        /// 执行存储过程，返回存储过程的返回值
        /// </summary>
        public static int RunProcedure(string storedProcName, IDataParameter[] parameters, out int rowsAffected)
        {
            return DB.RunProcedure(storedProcName, parameters, out rowsAffected);
        }

        /// <summary>
        /// 执行存储过程，结果集放入名为 tableName 的表
        /// </summary>
        public static DataSet RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName)
        {
            return DB.RunProcedure(storedProcName, parameters, tableName) ?? new DataSet();
        }

        /// <summary>
        /// 批量写入数据表
        /// </summary>
        public static bool SqlBulkCopyByDatatable(string tableName, DataTable dt)
        {
            return DB.SqlBulkCopyByDatatable(tableName, dt);
        }

        /// <summary>
        /// 批量更新数据表
        /// </summary>
        public static bool SqlBatchUpdate(string tableName, DataTable dt)
        {
            return DB.SqlBatchUpdate(tableName, dt);
        }

        /// <summary>
        /// 创建 Tmp 临时表
        /// </summary>
        public static bool CreateTmpTable()
        {
            return DB.CreateTmpTable();
        }

        /// <summary>
        /// 删除 Tmp 临时表
        /// </summary>
        public static bool DropTmpTable()
        {
            return DB.DropTmpTable();
        }

        /// <summary>
        /// null / Hashtable / SqlParameter[] 转 SqlParameter[]（Hashtable 按 SQL 中出现的 @名 取值，缺省为 DBNull）
        /// </summary>
        static SqlParameter[] ToParameters(string sql, object args)
        {
            // null args, or any type not handled below, gives no parameters.
            if (args == null) return null;
            SqlParameter[] ps = args as SqlParameter[];
            if (ps != null) return ps;
            IEnumerable<SqlParameter> list = args as IEnumerable<SqlParameter>;
            // Any other sequence of SqlParameter is copied into an array.
            if (list != null) return new List<SqlParameter>(list).ToArray();
            Hashtable ht = args as Hashtable;
            if (ht == null) return null;
            List<SqlParameter> ret = new List<SqlParameter>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The lookbehind skips T-SQL system names such as @@ROWCOUNT: the first @ is not
            // followed by a word character, and the second is preceded by @.
            foreach (Match m in Regex.Matches(sql ?? "", @"(?<!@)@\w+"))
            {
                string key = m.Value;
                // Placeholders are deduplicated case-insensitively, so a name used twice in one
                // statement yields one parameter.
                if (!seen.Add(key)) continue;
                // Looks up "@name" first, then "name"; a default Hashtable compares keys
                // case-sensitively, so the casing must match the SQL. A missing key becomes DBNull
                // and is sent as NULL.
                object value = ht[key] ?? ht[key.Substring(1)];
                ret.Add(new SqlParameter(key, value ?? DBNull.Value));
            }
            return ret.ToArray();
        }
        #endregion

        #region 卡号格式
        /// <summary>
        /// 卡号显示格式（配置 CardNoFormat）：
        /// "0" 原样（十进制，库中存储格式）；"1" 8位十六进制（WG34，如 00BC614E）；
        /// "2" 8位十进制（3位设施码 + 5位卡号，如 18824910）；"3" 韦根26（设施码,卡号，如 188,24910）
        /// </summary>
        static string cardFormat = null;

        /// <summary>
        /// 当前卡号显示格式
        /// </summary>
        public static string CardFormat
        {
            get
            {
                // null marks the value as not yet read; the first access loads it from
                // configuration, and later accesses reuse the cached string.
                if (cardFormat == null)
                {
                    try
                    {
                        cardFormat = APExternal.ToString(GlobalAPConfig.CardNoFormat.DataModel.CardNoFormat, "0");
                    }
                    catch
                    {
                        // Any error while reading the configuration falls back to "0", the stored
                        // decimal form.
                        cardFormat = "0";
                    }
                }
                return cardFormat;
            }
            // Assignment replaces the cache, so later reads skip the configuration; "0" is the
            // fallback given to APExternal.ToString.
            set { cardFormat = APExternal.ToString(value, "0"); }
        }

        /// <summary>
        /// 设置卡号显示格式，参数为 {"CardNoFormat":n}
        /// </summary>
        public static void SetCardFormat(string json)
        {
            Hashtable ht = APExternal.ToHashtable(json);
            CardFormat = APExternal.ToString(ht["CardNoFormat"], "0");
        }

        /// <summary>
        /// 把输入的卡号（十进制、8位十六进制、设施码,卡号 等显示格式）转为库中存储的十进制卡号；不是卡号时返回 ""
        /// </summary>
        public static string GetWG34CardNo(string card)
        {
            string s = (card ?? "").Trim();
            if (s == "") return "";
            string fmt = CardFormat;
            // The facility,number form is accepted in every format. Example: "188,24910" gives
            // (188 << 16) | 24910 = 12320768 + 24910 = 12345678. A facility above 255 or a number
            // above 65535 returns "", since those do not fit the 8-bit and 16-bit fields.
            if (Regex.IsMatch(s, @"^\d{1,5}\s*,\s*\d{1,5}$"))
            {
                string[] p = s.Split(',');
                uint fac = uint.Parse(p[0].Trim()), num = uint.Parse(p[1].Trim());
                if (fac > 255 || num > 65535) return "";
                return ((fac << 16) | num).ToString();
            }
            // In format "1", eight hex digits are read as hex even when all are decimal digits, so
            // "12345678" becomes 305419896 here but stays 12345678 in the other formats.
            if (fmt == "1" && Regex.IsMatch(s, @"^[0-9A-Fa-f]{8}$"))
            {
                return uint.Parse(s, NumberStyles.HexNumber).ToString();
            }
            if (fmt == "2" && Regex.IsMatch(s, @"^\d{8}$"))
            {
                // The first three digits are the facility and the last five the number: "18824910"
                // gives 188 and 24910, i.e. 12345678. If either part is out of range, the input
                // falls through and is kept as a plain decimal number.
                uint fac = uint.Parse(s.Substring(0, 3)), num = uint.Parse(s.Substring(3));
                if (fac <= 255 && num <= 65535) return ((fac << 16) | num).ToString();
            }
            // Any all-digit string is taken as already in stored form, whatever its length.
            if (Regex.IsMatch(s, @"^\d+$"))
            {
                return s;
            }
            // Only eight-character hex strings containing a letter reach here, since all-digit
            // ones matched above; they are read as hex, e.g. "00BC614E" gives 12345678.
            if (Regex.IsMatch(s, @"^[0-9A-Fa-f]{8}$"))
            {
                return uint.Parse(s, NumberStyles.HexNumber).ToString();
            }
            return "";
        }

        /// <summary>
        /// 把库中的十进制卡号按当前显示格式转为显示字符串（非数字或格式 "0" 原样返回）
        /// </summary>
        public static string Card2ShowStr(string card)
        {
            return Card2ShowStr(card, CardFormat);
        }

        /// <summary>
        /// 把库中的十进制卡号按指定显示格式转为显示字符串
        /// </summary>
        public static string Card2ShowStr(string card, string format)
        {
            string s = (card ?? "").Trim();
            uint n;
            // Empty input, non-numeric input or a number beyond uint range is returned untouched,
            // including its original spacing.
            if (s == "" || !uint.TryParse(s, out n)) return card ?? "";
            switch (format)
            {
                case "1":
                    // Eight uppercase hex digits, e.g. 12345678 shows as 00BC614E.
                    return n.ToString("X8");
                case "2":
                    // Bits 16 to 23 are the facility and bits 0 to 15 the number, padded to 3 and
                    // 5 digits: 12345678 gives 188 and 24910, so "18824910". Bits above 23 are not
                    // shown.
                    return ((n >> 16) & 0xFF).ToString("D3") + (n & 0xFFFF).ToString("D5");
                case "3":
                    // Same split with a comma, as "188,24910", which GetWG34CardNo reads back in
                    // any format.
                    return ((n >> 16) & 0xFF).ToString("D3") + "," + (n & 0xFFFF).ToString("D5");
                default:
                    return s;
            }
        }

        /// <summary>
        /// 把行集中 field 列的卡号转为显示格式（格式 "0" 时不变）
        /// </summary>
        public static void CardFormatArrayList(ArrayList list, string field)
        {
            // Rows are changed in place; items that are not Hashtables and rows without the field
            // are skipped.
            if (list == null || CardFormat == "0") return;
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row != null && row.ContainsKey(field))
                {
                    row[field] = Card2ShowStr(APExternal.ToString(row[field], ""));
                }
            }
        }

        /// <summary>
        /// 把 DataTable 中 field 列的卡号转为显示格式（格式 "0" 时不变；列须为字符串列）
        /// </summary>
        public static void CardFormatArrayList(DataTable dt, string field)
        {
            if (dt == null || CardFormat == "0" || !dt.Columns.Contains(field)) return;
            DataColumn col = dt.Columns[field];
            // A non-string column is left alone, because a display value such as 00BC614E could
            // not be stored in it.
            if (col.DataType != typeof(string)) return;
            bool ro = col.ReadOnly;
            // ReadOnly is cleared for the loop and then restored to its previous value.
            col.ReadOnly = false;
            foreach (DataRow dr in dt.Rows)
            {
                // Deleted rows are skipped because reading their current values throws.
                if (dr.RowState == DataRowState.Deleted) continue;
                dr[col] = Card2ShowStr(APExternal.ToString(dr[col], ""));
            }
            col.ReadOnly = ro;
        }

        /// <summary>
        /// 同 CardFormatArrayList，返回转换后的行集
        /// </summary>
        public static ArrayList EmpCardScan(ArrayList list, string field)
        {
            CardFormatArrayList(list, field);
            return list;
        }

        /// <summary>
        /// 人员搜索的卡号条件片段：" or (CardNo like '%key%')"，输入可转为卡号时再加 " or (CardNo = '卡号')"
        /// </summary>
        public static string GetCardQuery(string key)
        {
            return BuildCardQuery("CardNo", key);
        }

        /// <summary>
        /// 访客搜索（VEmployee 别名 v）的卡号条件片段
        /// </summary>
        public static string GetVisitorCardQuery(string key)
        {
            return BuildCardQuery("v.CardNo", key);
        }

        static string BuildCardQuery(string field, string key)
        {
            // Single quotes are doubled because the key is embedded in the SQL text as a string
            // literal.
            string k = (key ?? "").Replace("'", "''");
            string ret = " or (" + field + " like '%" + k + "%'\n)";
            string card = GetWG34CardNo(key);
            // The equality clause is added only when conversion changed the input: "188,24910"
            // adds CardNo = '12345678', while a plain decimal key adds only the like clause.
            if (card != "" && card != (key ?? "").Trim())
            {
                ret += " or (" + field + " = '" + card + "'\n)";
            }
            return ret;
        }

        /// <summary>
        /// 卡号显示列（HexCard/Card8/Card5/ShowCardNo）排序时按存储的卡号列排序
        /// </summary>
        public static string GetCardOrder(string sortField)
        {
            string s = (sortField ?? "").Trim();
            // Matching is case-insensitive; any other field name is returned trimmed but otherwise
            // unchanged.
            switch (s.ToLower())
            {
                case "hexcard":
                case "card8":
                case "card5":
                case "showcardno":
                    return "CardNo";
                default:
                    return s;
            }
        }
        #endregion
    }
}
