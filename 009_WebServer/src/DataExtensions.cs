/*
 * Holds two extension helpers: one turns any object into JSON through APExternal.Encode, and one
 * turns a LINQ row query back into a DataTable. When that query is empty or fails, the caller's
 * table is returned instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WebServer
{
    /// <summary>
    /// 常用扩展方法（同 AcsBS.ObjectExtensions / APSystem.LinqDataToDataTable）
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>对象 → JSON</summary>
        public static string Encode(this object o)
        {
            return APExternal.Encode(o);
        }

        /// <summary>
        /// Linq 查询结果 → DataTable；无结果时返回清空行后的 data（保留列结构）
        /// </summary>
        public static DataTable LinqDataToDataTable(this IEnumerable<DataRow> rows, DataTable data)
        {
            try
            {
                // The query is read in full only once, here, before anything on data is changed.
                List<DataRow> list = rows.ToList();
                if (list.Count <= 0)
                {
                    // The same data instance comes back with its rows removed and its columns
                    // kept, so callers can still bind to an empty table with the right schema.
                    data.Rows.Clear();
                    return data;
                }
                // A new table is built, with its schema taken from the rows themselves; data is
                // not changed in this case.
                return list.CopyToDataTable<DataRow>();
            }
            catch (Exception)
            {
                // On any failure the table comes back unchanged, with its rows still in it.
                return data;
            }
        }
    }
}
