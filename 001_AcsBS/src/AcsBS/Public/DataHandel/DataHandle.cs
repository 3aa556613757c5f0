/*
 * Static conversion helpers that fall back to defaults instead of throwing. Failed conversions
 * return 0 or a caller-supplied default, and DataSet or DataTable results are reduced to a single
 * table or to the first row as a hashtable.
 */
namespace AcsBS
{
    using AcsSystem;
    using System;
    using System.Collections;
    using System.Data;

    public class DataHandle
    {
        /// <summary>
        /// 转换成字符串,int类型为0或者转换失败的列转换为空
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string ToIDString(object o, string strDefault = "")
        {
            try
            {
                // Zero and anything ToInt cannot parse both map to strDefault. Example: "12" gives
                // "12", while "0", "abc" and null give strDefault.
                var i = ToInt(o);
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
        public static string ToString(object o,string strDefault="") {
            try
            {
                if (o != null)
                {
                    return o.ToString();
                }
                else
                {
                    return strDefault;
                }
            }
            catch
            {
                return strDefault;
            }
        }
        public static int ToInt(object o)
        {
            try
            {
                // The trim only decides emptiness. int.Parse gets the untrimmed text, which its
                // default style accepts with surrounding spaces, so " 5 " gives 5. Overflowing or
                // non-numeric text gives 0, the same as empty input.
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
        /// <param name="ds"></param>
        /// <returns></returns>
        public static DataTable DataSetToDataTable(DataSet ds)
        {
            if(ds!=null && ds.Tables.Count > 0)
            {
                // Tables after the first are ignored.
                return ds.Tables[0];
            }
            return new DataTable();
        }
        /// <summary>
        /// 第一行转换为哈希表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static Hashtable GetToHashtable(DataTable dt)
        {
            if(dt==null || dt.Rows.Count == 0)
            {
                var t = new Hashtable();
                return t;
            }
            Hashtable t1 = new Hashtable();
            for(int i=0;i< dt.Columns.Count; i++)
            {
                // Only the first row is read, and every value is stored in its string form, so
                // DBNull becomes an empty string.
                t1[dt.Columns[i].ColumnName] = dt.Rows[0][i].ToString();
            }
            return t1;
        }
    }
}
