/*
 * Converts a DataTable into an ArrayList with one Hashtable per row, keyed by column name, the
 * same shape that TBaseDB.Select builds from a data reader.
 */
using System;
using System.Collections;
using System.Data;

namespace NorleVo
{
    class PublicFunc
    {
        /// <summary>
        /// 转换DataTable成ArrayList，经常用于查询数据需要序列化的时候。由于ArrayList并不默认支持序列化。其中每个元素为一个HashTable
        /// </summary>
        /// <param name="data">查询结果集</param>
        /// <returns>返回结果转换为ArrayList的结果</returns>
        public static ArrayList DataTable2ArrayList(DataTable data)
        {
            ArrayList AList = new ArrayList();
            for (int n = 0; n < data.Rows.Count; n++)
            {
                DataRow dr = data.Rows[n];
                Hashtable ht = new Hashtable();
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    object objValue = dr[i];
                    // DBNull becomes null; unlike Select, column names are not trimmed, and a row
                    // is added even when the table has no columns.
                    if (objValue.GetType() == typeof(System.DBNull))
                        objValue = null;
                    ht[data.Columns[i].ColumnName] = objValue;
                }
                AList.Add(ht);
            }
            return AList;
        }
    }
}
