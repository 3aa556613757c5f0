/*
 * Internal helpers behind APSystem. They convert arbitrary objects to string, bool, int, byte,
 * float and DateTime with fallbacks, page ArrayList and DataTable rows from zero, build SQL where
 * and in fragments, parse JSON area lists and flatten Hashtable trees. Most conversions work on
 * the value's ToString text and catch exceptions to return a default; the cases that throw are
 * noted on each method.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace AcsSystem
{
    internal class SysUtil
    {
        public SysUtil()
        {
        }

        /// <summary>
        /// Compares each element's text exactly, reading null elements as "". A null list throws.
        /// </summary>
        public static bool ScanInArray(ArrayList dataAll, string value)
        {
            for (int i = 0, count = dataAll.Count; i < count; i++)
            {
                if (GetStringValue(dataAll[i]) == value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// "1" and "0" are settled directly, and null or empty text gives defaultvalue. Anything
        /// else goes to Convert.ToBoolean, which accepts true or false text in any case and throws
        /// on text such as "yes"; that exception is not caught here. A one-argument call binds to
        /// the overload below, not to this one.
        /// </summary>
        public static bool GetBooleanValue(object value, bool defaultvalue = false)
        {
            if (value != null)
            {
                if (value.ToString() == "1")
                {
                    return true;
                }
                if (value.ToString() == "0")
                {
                    return false;
                }
            }
            if (GetStringValue(value) == "")
            {
                return defaultvalue;
            }
            return Convert.ToBoolean(value);
        }

        public static string GetStringValue(object value)
        {
            if (value == null || value.ToString() == "")
            {
                return "";
            }
            return value.ToString();
        }

        /// <summary>
        /// Parses with Convert.ToDateTime under the current culture. Empty input or a parse failure
        /// returns date.
        /// </summary>
        public static DateTime GetDateValue(object value, DateTime date)
        {
            try
            {
                if (GetStringValue(value) == "")
                {
                    return date;
                }
                return Convert.ToDateTime(value);
            }
            catch
            {
                return date;
            }
        }

        /// <summary>
        /// The four listed spellings of each value are matched exactly. Other casings such as
        /// "tRuE" still reach Convert.ToBoolean and succeed, while unrecognized text throws to the
        /// caller.
        /// </summary>
        public static bool GetBooleanValue(object value)
        {
            if (value != null)
            {
                string str = value.ToString();
                if (str == "1" || str == "true" || str == "True" || str == "TRUE")
                {
                    return true;
                }
                if (str == "0" || str == "false" || str == "False" || str == "FALSE")
                {
                    return false;
                }
            }
            if (GetStringValue(value) == "")
            {
                return false;
            }
            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// Never throws. It returns 1 only for "1" or the three listed spellings of true, and 0 for
        /// everything else, including null, "2" and "yes".
        /// </summary>
        public static int GetBooleanValueInt(object value)
        {
            try
            {
                if (value != null)
                {
                    string str = value.ToString();
                    if (str == "1" || str == "true" || str == "True" || str == "TRUE")
                    {
                        return 1;
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public static string GetStringValue(object value, string defstr)
        {
            try
            {
                if (value == null || value.ToString() == "")
                {
                    return defstr;
                }
                return value.ToString();
            }
            catch
            {
                return defstr;
            }
        }

        /// <summary>
        /// Out-of-range values such as 300 or -1 make Convert.ToByte throw, and the default is
        /// returned.
        /// </summary>
        public static byte ToByte(object value, byte defaultbyte = 0)
        {
            try
            {
                if (value == null)
                {
                    return defaultbyte;
                }
                return Convert.ToByte(value);
            }
            catch
            {
                return defaultbyte;
            }
        }

        /// <summary>
        /// float.Parse uses the current culture, so the decimal separator depends on the machine.
        /// </summary>
        public static float ToFloat(object value, float defaultf = 0)
        {
            try
            {
                if (value == null)
                {
                    return defaultf;
                }
                return float.Parse(value.ToString());
            }
            catch
            {
                return defaultf;
            }
        }

        public static int GetIntValue(object value)
        {
            return GetIntValue(value, 0);
        }

        /// <summary>
        /// Null or empty input returns defaultvalue, but a failed conversion returns 0: ("", 5)
        /// gives 5 and ("abc", 5) gives 0. Convert.ToInt32 rounds doubles to the nearest even
        /// integer, so 2.5 gives 2 and 3.5 gives 4. The string "2.5" fails and gives 0.
        /// </summary>
        public static int GetIntValue(object value, int defaultvalue)
        {
            try
            {
                if (GetStringValue(value) == "")
                {
                    return defaultvalue;
                }
                return Convert.ToInt32(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Wraps the text unchanged, so "1,2" becomes "in (1,2)". Null or empty input gives "".
        /// </summary>
        public static string GetSelctInStr(string inselect)
        {
            if (!string.IsNullOrEmpty(inselect))
            {
                return "in (" + inselect + ")";
            }
            return "";
        }

        /// <summary>
        /// index is zero-based, so index 2 with size 10 keeps positions 20 through 29. Null items
        /// in that window are skipped, so a page can be shorter than size. A non-Hashtable element
        /// anywhere throws on the cast.
        /// </summary>
        public static ArrayList GetSelectAry(ArrayList dataAll, string key, int index, int size)
        {
            ArrayList result = new ArrayList();
            int start = index * size;
            int end = start + size;
            for (int i = 0, count = dataAll.Count; i < count; i++)
            {
                Hashtable item = (Hashtable)dataAll[i];
                if (item != null && start <= i && i < end)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static ArrayList GetSelectAryObj(ArrayList dataAll, string key, int index, int size)
        {
            ArrayList result = new ArrayList();
            int start = index * size;
            int end = start + size;
            for (int i = 0, count = dataAll.Count; i < count; i++)
            {
                object item = dataAll[i];
                if (item != null && start <= i && i < end)
                {
                    result.Add(item);
                }
            }
            return result;
        }

        public static DataTable GetSelectAryObj(DataTable dataAll, string key, int index, int size)
        {
            // Clone copies only the schema. Each selected row is re-added from its ItemArray, so
            // the result holds new rows and dataAll is left unchanged.
            DataTable result = dataAll.Clone();
            int start = index * size;
            int end = start + size;
            for (int i = 0, count = dataAll.Rows.Count; i < count; i++)
            {
                DataRow row = dataAll.Rows[i];
                if (row != null && start <= i && i < end)
                {
                    result.Rows.Add(row.ItemArray);
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes a JSON object and joins its non-null values with commas, in Hashtable
        /// enumeration order rather than JSON order. Null, empty or undecodable input gives "".
        /// </summary>
        public static string GetAreaSelect(string AreaSel)
        {
            try
            {
                if (string.IsNullOrEmpty(AreaSel))
                {
                    AreaSel = "";
                }
                if (AreaSel != "")
                {
                    Hashtable areas = (Hashtable)APJson.Decode(AreaSel);
                    string str = "";
                    foreach (DictionaryEntry entry in areas)
                    {
                        if (entry.Key != null && entry.Value != null)
                        {
                            str = str + "," + entry.Value.ToString();
                        }
                    }
                    return str.TrimStart(',');
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Joins the elements of a JSON array with commas, so [1,2,3] gives "1,2,3". The leading
        /// comma is skipped by testing whether anything has been appended yet.
        /// </summary>
        public static string JsonToString(string json)
        {
            StringBuilder sb = new StringBuilder();
            ArrayList list = (ArrayList)APJson.Decode(json);
            if (list != null)
            {
                foreach (object item in list)
                {
                    sb.Append(sb.ToString() == "" ? item.ToString() : "," + item.ToString());
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins conditions with and: ("a=1", "b=2") gives "a=1 and b=2", and an empty where
        /// returns field alone.
        /// </summary>
        public static string BuilWsql(string where, string field)
        {
            if (string.IsNullOrEmpty(where))
            {
                return field;
            }
            return where + " and " + field;
        }

        /// <summary>
        /// Needs at least one ASCII digit and nothing else, so "" is false.
        /// </summary>
        public static bool CheckIsNumeric(string value)
        {
            return Regex.IsMatch(value, "^[0-9]+$");
        }

        public static bool CheckIsCardNo(string value)
        {
            return Regex.IsMatch(value, "^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// Walks the tree depth-first, placing each parent before its children. Each node gets
        /// parentIdField set to parentId, which mutates the input Hashtables, and keeps its own
        /// children list. A root A with id 1 holding child B yields [A, B], with B's parent field
        /// set to "1". Children must be ArrayLists of Hashtables or the casts throw.
        /// </summary>
        public static ArrayList ToList(ArrayList tree, string parentId, string childrenField, string idField, string parentIdField)
        {
            ArrayList result = new ArrayList();
            for (int i = 0, count = tree.Count; i < count; i++)
            {
                Hashtable node = (Hashtable)tree[i];
                node[parentIdField] = parentId;
                result.Add(node);
                ArrayList children = (ArrayList)node[childrenField];
                if (children != null && children.Count > 0)
                {
                    string id = GetStringValue(node[idField]);
                    ArrayList childList = ToList(children, id, childrenField, idField, parentIdField);
                    result.AddRange(childList);
                }
            }
            return result;
        }
    }
}
