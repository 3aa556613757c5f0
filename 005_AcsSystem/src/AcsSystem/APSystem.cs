/*
 * Static facade that other code calls for JSON handling and loose value conversion. Encode and
 * Decode wrap APJson, and Encode turns an empty object or array into an empty string. ToArrayList,
 * ToHashtable and ArrayListToListHashtable accept either a live collection or its JSON text. The
 * DataTable helpers turn rows into Hashtables keyed by column name, and the To* and selection
 * methods pass straight through to SysUtil, so their null, empty and failure rules are SysUtil's.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AcsSystem
{
    public class APSystem
    {
        public APSystem()
        {
        }

        /// <summary>
        /// Callers test for nothing to send by comparing with the empty string. An empty object
        /// encodes as "{}" and an empty list as "[]", and both come back as "".
        /// </summary>
        public static string Encode(object obj)
        {
            string str = APJson.Encode(obj);
            if (str.Equals("{}") || str.Equals("[]"))
            {
                str = "";
            }
            return str;
        }

        public static object Decode(string json)
        {
            return APJson.Decode(json);
        }

        public static bool IsEquals(object obj, string value)
        {
            return ToString(obj).Equals(value);
        }

        public static bool IsEquals(object obj, int value)
        {
            return ToInt(obj) == value;
        }

        /// <summary>
        /// An ArrayList's ToString is its type name, System.Collections.ArrayList, so the first
        /// test hands the same instance back without decoding. Null or empty input gives a new
        /// empty list. Any other text is decoded as JSON, and the cast throws if the result is not
        /// an ArrayList.
        /// </summary>
        public static ArrayList ToArrayList(object o)
        {
            string str = ToString(o);
            if (str.Contains("ArrayList"))
            {
                return (ArrayList)o;
            }
            if (str == "")
            {
                return new ArrayList();
            }
            return (ArrayList)Decode(str);
        }

        /// <summary>
        /// Each row becomes a Hashtable from column name to cell value, added in row order. A null
        /// table or one with no rows yields an empty list. DataTableToListHashtable and
        /// DataTableToListHashtable2 build the same shape, typed as List&lt;Hashtable&gt; and
        /// ArrayList respectively.
        /// </summary>
        public static ArrayList DataTableToArrayList(DataTable dt)
        {
            ArrayList objs = new ArrayList();
            if (dt == null || dt.Rows.Count == 0)
            {
                return objs;
            }
            foreach (DataRow row in dt.Rows)
            {
                Hashtable hashtables = new Hashtable();
                foreach (DataColumn column in dt.Columns)
                {
                    object item = row[column.ColumnName];
                    // A DataRow holds a missing value as DBNull.Value rather than null, so GetType
                    // can be called here. The sentinel is swapped for a plain null in the
                    // Hashtable.
                    if (item.GetType() == typeof(DBNull))
                    {
                        item = null;
                    }
                    hashtables[column.ColumnName] = item;
                }
                objs.Add(hashtables);
            }
            return objs;
        }

        public static List<Hashtable> DataTableToListHashtable(DataTable dt)
        {
            List<Hashtable> hashtables = new List<Hashtable>();
            if (dt == null || dt.Rows.Count == 0)
            {
                return hashtables;
            }
            foreach (DataRow row in dt.Rows)
            {
                Hashtable hashtables1 = new Hashtable();
                foreach (DataColumn column in dt.Columns)
                {
                    object item = row[column.ColumnName];
                    if (item.GetType() == typeof(DBNull))
                    {
                        item = null;
                    }
                    hashtables1[column.ColumnName] = item;
                }
                hashtables.Add(hashtables1);
            }
            return hashtables;
        }

        /// <summary>
        /// Every element goes through ToHashtable, so the list may mix Hashtable instances and JSON
        /// object strings. A null or empty-string element becomes an empty Hashtable.
        /// </summary>
        public static List<Hashtable> ArrayListToListHashtable(ArrayList arr)
        {
            List<Hashtable> hashtables = new List<Hashtable>();
            if (arr == null || arr.Count == 0)
            {
                return hashtables;
            }
            foreach (object obj in arr)
            {
                Hashtable hashtables1 = new Hashtable();
                hashtables1 = ToHashtable(obj);
                hashtables.Add(hashtables1);
            }
            return hashtables;
        }

        public static ArrayList DataTableToListHashtable2(DataTable dt)
        {
            ArrayList objs = new ArrayList();
            if (dt == null || dt.Rows.Count == 0)
            {
                return objs;
            }
            foreach (DataRow row in dt.Rows)
            {
                Hashtable hashtables = new Hashtable();
                foreach (DataColumn column in dt.Columns)
                {
                    object item = row[column.ColumnName];
                    if (item.GetType() == typeof(DBNull))
                    {
                        item = null;
                    }
                    hashtables[column.ColumnName] = item;
                }
                objs.Add(hashtables);
            }
            return objs;
        }

        /// <summary>
        /// Follows the same pass-through-or-decode rule as ToArrayList. A Hashtable instance is
        /// returned as is because its ToString contains "Hashtable", empty input gives a new empty
        /// table, and other text is decoded as JSON.
        /// </summary>
        public static Hashtable ToHashtable(object o)
        {
            string str = ToString(o);
            if (str.Contains("Hashtable"))
            {
                return (Hashtable)o;
            }
            if (str == "")
            {
                return new Hashtable();
            }
            return (Hashtable)Decode(str);
        }

        /// <summary>
        /// Drops the first and last characters of the encoded text, that is the outer brackets or
        /// braces, so a list encoded as "[1,2]" becomes "1,2". Empty containers stay "" because
        /// Encode already returned "" for them.
        /// </summary>
        public static string ObjToStr(object value)
        {
            string str = Encode(value);
            if (str != "")
            {
                str = str.Substring(1, str.Length - 2);
            }
            return str;
        }

        public static string ToString(object value, string defaultstr)
        {
            return SysUtil.GetStringValue(value, defaultstr);
        }

        public static string ToString(object value)
        {
            return ToString(value, "");
        }

        public static byte ToByte(object value, byte defaultbyte = 0)
        {
            return SysUtil.ToByte(value, defaultbyte);
        }

        public static float ToFloat(object value, float defaultf = 0)
        {
            return SysUtil.ToFloat(value, defaultf);
        }

        public static DateTime ToDate(object value, DateTime date)
        {
            return SysUtil.GetDateValue(value, date);
        }

        public static bool ToBoolean(object value)
        {
            return SysUtil.GetBooleanValue(value);
        }

        public static int ToBooleanValueInt(object value)
        {
            return SysUtil.GetBooleanValueInt(value);
        }

        /// <summary>
        /// Null or empty input gives defaultvalue, but SysUtil.GetIntValue returns 0, not
        /// defaultvalue, when the conversion itself throws.
        /// </summary>
        public static int ToInt(object value, int defaultvalue = 0)
        {
            return SysUtil.GetIntValue(value, defaultvalue);
        }

        public static string BuilWsql(string where, string field)
        {
            return SysUtil.BuilWsql(where, field);
        }

        public static string GetSelctInStr(string inselect)
        {
            return SysUtil.GetSelctInStr(inselect);
        }

        public static bool ScanInArray(ArrayList dataAll, string value)
        {
            return SysUtil.ScanInArray(dataAll, value);
        }

        public static ArrayList GetSelectAryObj(ArrayList dataAll, string key, int index, int size)
        {
            return SysUtil.GetSelectAryObj(dataAll, key, index, size);
        }

        public static DataTable GetSelectAryObj(DataTable dataAll, string key, int index, int size)
        {
            return SysUtil.GetSelectAryObj(dataAll, key, index, size);
        }

        public static string GetAreaSelect(string AreaSel)
        {
            return SysUtil.GetAreaSelect(AreaSel);
        }

        public static void StartWatch()
        {
            TimeCount.StartCount();
        }

        public static void StopWatch(string MethodName)
        {
            TimeCount.StopCount(MethodName);
        }

        /// <summary>
        /// bool.Parse accepts only true or false text, ignoring case, so "True" gives 1 and "false"
        /// gives 0. "1" throws FormatException and null throws NullReferenceException;
        /// ToBooleanValueInt is the lenient alternative.
        /// </summary>
        public static int ObjToBit(object o)
        {
            return (bool.Parse(o.ToString()) != false ? 1 : 0);
        }

        public static ArrayList ToList(ArrayList tree, string parentId, string childField, string idField, string parentField)
        {
            return SysUtil.ToList(tree, parentId, childField, idField, parentField);
        }

        /// <summary>
        /// Applies the same bracket stripping as ObjToStr to a list.
        /// </summary>
        public static string ArrayListToStr(ArrayList dataAll)
        {
            string str = Encode(dataAll);
            if (str != "")
            {
                str = str.Substring(1, str.Length - 2);
            }
            return str;
        }

        public static DataTable DataSetToDataTable(DataSet ds)
        {
            if ((ds == null ? false : ds.Tables.Count > 0))
            {
                return ds.Tables[0];
            }
            return new DataTable();
        }

        /// <summary>
        /// Only a null argument produces a new empty table. A non-null object that is not a
        /// DataTable comes back as null from the as cast.
        /// </summary>
        public static DataTable ToDataTable(object dt)
        {
            if (dt != null)
            {
                return (dt as DataTable);
            }
            return new DataTable();
        }

        /// <summary>
        /// CopyToDataTable throws when the sequence has no rows, so the empty case is handled
        /// first. It clears the rows of data and returns that same instance, which empties the
        /// caller's table in place. Any other exception takes the same fallback.
        /// </summary>
        public static DataTable LinqDataToDataTable(EnumerableRowCollection<DataRow> rows, DataTable data)
        {
            DataTable dataTable;
            try
            {
                if (rows.AsDataView().Count <= 0)
                {
                    data.Rows.Clear();
                    dataTable = data;
                }
                else
                {
                    dataTable = rows.CopyToDataTable<DataRow>();
                }
            }
            catch (Exception)
            {
                data.Rows.Clear();
                dataTable = data;
            }
            return dataTable;
        }

        /// <summary>
        /// Produces a JSON object with keys Time, OBJ and Message, with the time formatted as
        /// yyyy-MM-dd HH:mm:ss. The key order follows Hashtable enumeration, not the order written
        /// here.
        /// </summary>
        public static string SetShowString(DateTime Time, string OBJ, string Message)
        {
            object[] str = new object[] { "Time", Time.ToString("yyyy-MM-dd HH:mm:ss"), "OBJ", OBJ, "Message", Message };
            return Encode(new Hashtable() { { str[0], str[1] }, { str[2], str[3] }, { str[4], str[5] } });
        }
    }
}
