/*
 * Shared query helpers. The GetSelectRs overloads wrap a row set as a {"total","data"} table; when
 * a page is given they cut it with APSystem.GetSelectAryObj while total stays the full row count.
 * GetsortOrder appends an order by clause whose field must pass SafeField's pattern. The row-set
 * helpers take ArrayLists of Hashtable rows, skip items that are not tables, and compare values as
 * strings through APExternal.ToString. Other static helpers convert door lists to bit masks, name
 * weekdays and rota sources, compute rotating shift numbers, return fixed controller and
 * event-type conditions, and build objects by type name; DBUtilXM reads rows from a second
 * connection.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace WebServer
{
    /// <summary>
    /// 查询结果处理：分页结果 {"total","data"}、排序子句、行集工具、控制器/事件类型条件
    /// </summary>
    public static class DBUtil
    {
        #region 分页与排序
        /// <summary>
        /// 分页结果：{"total": total, "data": dt}（dt 已是当前页）
        /// </summary>
        public static Hashtable GetSelectRs(DataTable dt, int total)
        {
            Hashtable rs = new Hashtable();
            rs["total"] = total;
            // A null table becomes an empty DataTable, so callers always get a data entry.
            rs["data"] = dt ?? new DataTable();
            return rs;
        }

        /// <summary>
        /// 分页结果：按 page.Index/page.Size 取 dt 的当前页（Size 为 0 时取全部），total 为全部行数
        /// </summary>
        public static Hashtable GetSelectRs(DataTable dt, APPage page)
        {
            if (dt == null) dt = new DataTable();
            int total = dt.Rows.Count;
            // With no page or a Size of 0 or less, every row is returned; a negative Index is
            // clamped to 0 before paging.
            if (page == null || page.Size <= 0) return GetSelectRs(dt, total);
            return GetSelectRs(APSystem.GetSelectAryObj(dt, "", Math.Max(0, page.Index), page.Size), total);
        }

        /// <summary>
        /// 分页结果：{"total": total, "data": list}（list 已是当前页）
        /// </summary>
        public static Hashtable GetSelectRs(ArrayList list, int total)
        {
            Hashtable rs = new Hashtable();
            rs["total"] = total;
            rs["data"] = list ?? new ArrayList();
            return rs;
        }

        /// <summary>
        /// 分页结果：按 page.Index/page.Size 取 list 的当前页（Size 为 0 时取全部），total 为全部行数
        /// </summary>
        public static Hashtable GetSelectRs(ArrayList list, APPage page)
        {
            if (list == null) list = new ArrayList();
            int total = list.Count;
            if (page == null || page.Size <= 0) return GetSelectRs(list, total);
            return GetSelectRs(APSystem.GetSelectAryObj(list, "", Math.Max(0, page.Index), page.Size), total);
        }

        /// <summary>
        /// 分页结果：{"total": total, "data": list}
        /// </summary>
        public static Hashtable GetSelectRs(List<Hashtable> list, int total)
        {
            // The List<Hashtable> overloads copy into an ArrayList and reuse the ArrayList
            // versions, with null becoming an empty list.
            return GetSelectRs(new ArrayList(list ?? new List<Hashtable>()), total);
        }

        /// <summary>
        /// 分页结果：按 page 取 list 的当前页
        /// </summary>
        public static Hashtable GetSelectRs(List<Hashtable> list, APPage page)
        {
            return GetSelectRs(new ArrayList(list ?? new List<Hashtable>()), page);
        }

        /// <summary>
        /// 排序字段只允许字母、数字、下划线、点与方括号
        /// </summary>
        public static string SafeField(string field)
        {
            field = (field ?? "").Trim();
            // \w covers letters, digits and underscore, so "Name desc" (space) or "a;b" fail and
            // give "", which GetsortOrder treats as no field.
            return Regex.IsMatch(field, @"^[\w\.\[\]]+$") ? field : "";
        }

        /// <summary>
        /// 在 sql 后加 " order by 字段 asc|desc"：字段取 page.Sortfield，空时取 defField；两者都空则不加
        /// </summary>
        public static string GetsortOrder(string sql, APPage page, string defField)
        {
            // The page's field wins; when it is absent or rejected, the default field is tried,
            // and if both are empty the sql comes back unchanged.
            string field = SafeField(page == null ? "" : page.Sortfield);
            if (field == "") field = SafeField(defField);
            if (field == "") return sql;
            // Only "desc", in any case and with any surrounding spaces, gives descending order;
            // anything else, including empty, gives asc.
            string order = page != null && (page.Sortorder ?? "").Trim().ToLower() == "desc" ? "desc" : "asc";
            return sql + " order by " + field + " " + order;
        }

        /// <summary>
        /// 在 sql 后加排序：字段取 data["sortField"]，空时取 data["defaultsort"]；方向取 data["sortOrder"]
        /// </summary>
        public static string GetsortOrder(string sql, Hashtable data)
        {
            if (data == null) return sql;
            // The sortField, sortOrder and defaultsort keys are copied onto a temporary APPage so
            // both overloads share one path.
            APPage page = new APPage();
            page.Sortfield = APExternal.ToString(data["sortField"], "");
            page.Sortorder = APExternal.ToString(data["sortOrder"], "");
            return GetsortOrder(sql, page, APExternal.ToString(data["defaultsort"], ""));
        }
        #endregion

        #region 行集
        /// <summary>
        /// 第一行，无行时为空表
        /// </summary>
        public static Hashtable GetFirstRec(ArrayList list)
        {
            // Only a first element that is a Hashtable is returned; otherwise a new empty table
            // comes back, never null.
            if (list != null && list.Count > 0 && list[0] is Hashtable)
            {
                return (Hashtable)list[0];
            }
            return new Hashtable();
        }

        /// <summary>
        /// 第一行，无行时为空表
        /// </summary>
        public static Hashtable GetFirstRec(List<Hashtable> list)
        {
            return list != null && list.Count > 0 && list[0] != null ? list[0] : new Hashtable();
        }

        /// <summary>
        /// 行集中 field 列的值，逗号连接，如 "1,2,3"
        /// </summary>
        public static string ArrayListToStr(ArrayList list, string field)
        {
            if (list == null) return "";
            List<string> ret = new List<string>();
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                string v = APExternal.ToString(row[field], "");
                // Empty values are left out, so rows holding 1, "" and 3 give "1,3" rather than
                // "1,,3".
                if (v != "") ret.Add(v);
            }
            return string.Join(",", ret);
        }

        /// <summary>
        /// 按 key 列建字典（同值取第一行）
        /// </summary>
        public static Dictionary<string, Hashtable> ArrayListToDict(ArrayList list, string key)
        {
            Dictionary<string, Hashtable> ret = new Dictionary<string, Hashtable>();
            if (list == null) return ret;
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                string k = APExternal.ToString(row[key], "");
                // The first row for each key is kept and later duplicates are ignored; a row
                // without the key is filed under "".
                if (!ret.ContainsKey(k)) ret[k] = row;
            }
            return ret;
        }

        /// <summary>
        /// 行集中是否有 key 列等于 value 的行
        /// </summary>
        public static bool ScanInArray(ArrayList list, string key, object value)
        {
            if (list == null) return false;
            // Values are compared as text, so the number 5 matches a row holding "5".
            string v = APExternal.ToString(value, "");
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row != null && APExternal.ToString(row[key], "") == v) return true;
            }
            return false;
        }

        /// <summary>
        /// 去掉 field1+field2 组合重复的行（保留第一行）
        /// </summary>
        public static ArrayList FilterDual(ArrayList list, string field1, string field2)
        {
            ArrayList ret = new ArrayList();
            if (list == null) return ret;
            HashSet<string> seen = new HashSet<string>();
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                if (seen.Add(APExternal.ToString(row[field1], "") + "\u0001" + APExternal.ToString(row[field2], "")))
                {
                    ret.Add(row);
                }
            }
            return ret;
        }

        /// <summary>
        /// 过滤条件 JSON（如 {"Door":"1,2","Control":"3"}）中 field 的 ID 列表
        /// </summary>
        public static ArrayList GetFieldFilter(string field, string filter)
        {
            ArrayList ret = new ArrayList();
            Hashtable args = APExternal.ToHashtable(filter);
            object v = args[field];
            // An ArrayList value, such as a decoded JSON array, is used as it is; any other value
            // is turned into text and split on commas, and blank pieces are dropped after
            // trimming.
            IEnumerable items = v as ArrayList;
            if (items == null) items = APExternal.ToString(v, "").Split(',');
            foreach (object o in items)
            {
                string s = APExternal.ToString(o, "").Trim();
                if (s != "") ret.Add(s);
            }
            return ret;
        }

        /// <summary>
        /// userid 是否在共享用户列表（逗号分隔）中
        /// </summary>
        public static bool checkIdinShare(string userid, string shares)
        {
            if (string.IsNullOrEmpty(userid) || string.IsNullOrEmpty(shares)) return false;
            // Both sides are trimmed, so " 7" in the list matches "7".
            return shares.Split(',').Any(s => s.Trim() == userid.Trim());
        }
        #endregion

        #region 位列表
        /// <summary>
        /// 门号列表（逗号分隔，1 起）转位值，如 "1,3" → 5
        /// </summary>
        public static int List2Bit(string list)
        {
            int ret = 0;
            foreach (string s in (list ?? "").Split(','))
            {
                int n = APExternal.ToInt(s.Trim(), 0);
                // Door n sets bit n-1; numbers outside 1..31 and non-numeric parts are ignored.
                // For example, "1,3" gives 1 | 4 = 5.
                if (n >= 1 && n <= 31) ret |= 1 << (n - 1);
            }
            return ret;
        }

        /// <summary>
        /// 位值转门号列表（逗号分隔，1 起），如 "5" → "1,3"
        /// </summary>
        public static string Bit2List(string bits)
        {
            int v = APExternal.ToInt(bits, 0);
            List<string> ret = new List<string>();
            // Only bits 0–30 are read, the range List2Bit writes; 5 has bits 0 and 2 set and gives
            // "1,3".
            for (int i = 0; i < 31; i++)
            {
                if ((v & (1 << i)) != 0) ret.Add((i + 1).ToString());
            }
            return string.Join(",", ret);
        }
        #endregion

        #region 考勤
        static readonly string[] weeks = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        /// <summary>
        /// 星期名称
        /// </summary>
        public static string GetWeek(DateTime date)
        {
            // DayOfWeek numbers Sunday as 0, which is why the array starts with Sunday.
            return weeks[(int)date.DayOfWeek];
        }

        /// <summary>
        /// 排班对象（KQObject：0 全部，2 部门，3 职务，4 人员）的名称
        /// </summary>
        public static string GetSource(string kqObject)
        {
            switch ((kqObject ?? "").Trim())
            {
                case "0": return "全部";
                case "2": return "部门";
                case "3": return "职务";
                case "4": return "人员";
                default: return "";
            }
        }

        /// <summary>
        /// 轮班序号：自 beginDate 起第 indexFirst 个班次（1 起）循环 count 个班次，返回 date 当天的班次序号（1 起）
        /// </summary>
        public static int GetIndexFirst2(DateTime beginDate, int indexFirst, DateTime date, int count)
        {
            // A count of zero or less would make the modulo below divide by zero, so shift 1 is
            // returned instead.
            if (count <= 0) return 1;
            // Counts whole days with times ignored; the result is negative when date is before
            // beginDate.
            int days = (int)Math.Floor((date.Date - beginDate.Date).TotalDays);
            // Adding count and taking the remainder again keeps the index non-negative. For
            // example, with indexFirst 2, count 3 and a date four days later, (1+4)%3 = 2, so 3 is
            // returned; with indexFirst 1 and two days earlier, (0-2)%3 = -2, +3 gives 1, so 2 is
            // returned.
            int idx = ((indexFirst - 1 + days) % count + count) % count;
            return idx + 1;
        }
        #endregion

        #region 控制器与事件类型
        /// <summary>
        /// 控制器类型的 SQL 条件（前有空格，可直接接在 where / and 之后）：所有类型都列出
        /// </summary>
        public static string GetControllerType()
        {
            // An always-true condition with a leading space, so it can follow where or and without
            // filtering out any controller type.
            return " (1=1)";
        }

        /// <summary>
        /// 报表用的控制器条件（同 GetControllerType）
        /// </summary>
        public static string GetControllerType1()
        {
            return GetControllerType();
        }

        /// <summary>
        /// 列出的控制器类型表：所有类型都列出，任一键的取值都不为 null
        /// </summary>
        public static Hashtable GetControllerTypeHashtable()
        {
            return new ControllerTypeTable();
        }

        /// <summary>
        /// The indexer getter returns true for every key, whether or not it was set; stored values
        /// only affect members such as Count, Keys and ContainsKey.
        /// </summary>
        class ControllerTypeTable : Hashtable
        {
            public override object this[object key]
            {
                get { return true; }
                set { base[key] = value; }
            }
        }

        /// <summary>
        /// 进门事件类型列表（逗号分隔，拼入 EventType IN(...)）
        /// </summary>
        public static string GetControllerInTypeString()
        {
            return "11,20,22,24,26,62";
        }

        /// <summary>
        /// 出门事件类型列表
        /// </summary>
        public static string GetControllerOutTypeString()
        {
            return "10,21,23,25,27,63";
        }
        #endregion

        /// <summary>
        /// 按类名（全名或短名）在已加载程序集中建立对象，失败时为 default(T)
        /// </summary>
        public static T GetObjByReflect<T>(string typeName, object[] args)
        {
            try
            {
                Type type = null;
                // Each loaded assembly is searched in turn. Within one assembly an exact full name
                // wins, otherwise a short name whose type can be assigned to T; the first assembly
                // with a match ends the search.
                foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    // If some types of an assembly fail to load, the ones that did load are still
                    // searched.
                    try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                    type = types.FirstOrDefault(x => x.FullName == typeName)
                        ?? types.FirstOrDefault(x => x.Name == typeName && typeof(T).IsAssignableFrom(x));
                    if (type != null) break;
                }
                if (type == null) return default(T);
                // A full-name match is not checked against T, so a wrong type, a missing matching
                // constructor or a constructor error all end in the catch, which logs and returns
                // default(T).
                return (T)Activator.CreateInstance(type, args);
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog("GetObjByReflect " + typeName + ": " + ex.Message);
                return default(T);
            }
        }
    }

    /// <summary>
    /// 第二数据库（连接字符串 "XM"，视图 V_Customerinfo）查询；未配置时返回空行集
    /// </summary>
    public static class DBUtilXM
    {
        /// <summary>
        /// 执行查询，返回 Hashtable 行的 ArrayList
        /// </summary>
        public static ArrayList Select(string sql)
        {
            ArrayList ret = new ArrayList();
            System.Configuration.ConnectionStringSettings cs = System.Configuration.ConfigurationManager.ConnectionStrings["XM"];
            // With no XM connection string configured, an empty list is returned without opening a
            // connection.
            if (cs == null || string.IsNullOrEmpty(cs.ConnectionString)) return ret;
            try
            {
                using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(cs.ConnectionString))
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql, con))
                {
                    con.Open();
                    using (System.Data.SqlClient.SqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Hashtable row = new Hashtable();
                            for (int i = 0; i < r.FieldCount; i++)
                            {
                                // Column names become the keys, and DBNull becomes null.
                                row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                            }
                            ret.Add(row);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown; rows read before the error stay in the
                // returned list.
                WebServerLog.SetLog("DBUtilXM.Select: " + ex.Message);
            }
            return ret;
        }
    }
}
