/*
 * Static helpers that normalise database values: ToIDString builds on ToInt so that missing,
 * blank, unparsable or zero IDs all become a caller-chosen default, Time checks a date-time string
 * and tells the user when it fails, and the table helpers reduce query results to their first
 * table and first row.
 */
using System;
using System.Data;
using System.Web;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Collections;

namespace FaceConfig
{
    public class DataHandle
    {
        /// <summary>
        /// 数据库" ID == 0 " ==> return 空;
        /// </summary>
        /// <param name="o">数据库返回</param>
        /// <param name="strDefault">默认返回的值</param>
        public static string ToIDString(object o, string strDefault = "")
        {
            try
            {
                // ToInt already maps null, blank and unparsable input to 0, so this check covers
                // all of them; for example "042" gives "42" and "abc" gives strDefault.
                int i = ToInt(o);

                if (i == 0)
                {
                    return strDefault;
                }
                else
                {
                    return i.ToString();
                }
            }
            catch
            {
                return strDefault;
            }
        }
        /// <summary>
        /// 数据库返回的对象转换为字符串
        /// </summary>
        public static string ToString(object o, string strDefault = "")
        {
            try
            {
                if (o == null)
                {
                    return strDefault;
                }
                else
                {
                    return o.ToString();
                }
            }
            catch
            {
                return strDefault;
            }
        }
        /// <summary>
        /// 对时间进行格式匹配
        /// </summary>
        public static string Time(string time)
        {
            DateTime parsed;
            // The pattern is unanchored, so any time-like substring satisfies it; the dash test
            // and TryParse make the real decision.
            if (Regex.IsMatch(time, @"([0-9]{1,2}:[0-9]{1,2})?(:[0-5]{0,1}[0-9]{1})") && time.Contains("-") && DateTime.TryParse(time, out parsed))
            {
                return time;
            }
            else
            {
                // Failure is reported in a modal dialog and signalled by null, so callers must
                // check for null.
                MessageBox.Show("格式错误!");
                return null;
            }
        }
        /// <summary>
        /// 将o转换为int类型
        /// </summary>
        public static int ToInt(object o)
        {
            try
            {
                // Anything int.Parse rejects, including values beyond int range, falls to the
                // catch and also yields 0.
                if (o != null && o.ToString().Trim() != "")
                {
                    return int.Parse(o.ToString());
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// DataSet转DataTable
        /// </summary>
        public static DataTable DataSetToDataTable(DataSet ds)
        {
            if ((ds != null && ds.Tables.Count > 0))
            {
                // Only the first table is used; a null or empty DataSet gives an empty table, not
                // null.
                return ds.Tables[0];
            }
            else
                return new DataTable();
        }
        /// <summary>
        /// DataTable转Hashtable
        /// </summary>
        public static Hashtable GetToHashtable(DataTable dt)
        {
            if (dt != null && dt.Rows.Count > 0)
            {
                Hashtable os = new Hashtable();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Only row 0 is read, and each value is stored as its string form, so DBNull
                    // becomes an empty string.
                    os[dt.Columns[i].ColumnName] = dt.Rows[0][i].ToString();
                }
                return os;
            }
            else
            {
                return new Hashtable();
            }
        }
    }
}
