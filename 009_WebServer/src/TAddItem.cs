/*
 * Saves and reads the column definitions of map list items. AddItemSub accepts rows as an
 * ArrayList or as anything APExternal.ToArrayList can convert. It deletes the item's existing
 * sub-records by its id and inserts one record per row. GetItemSub maps stored records back to
 * rows with the same five keys.
 */
using System;
using System.Collections;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 列表条目(事件列表/进出人员列表)的列定义: TMapCountTemp 中 {_id,Field,Name,Format,css}
    /// </summary>
    public class TAddItem
    {
        /// <summary>
        /// 重写条目的列 (rows: 数组或其 JSON)
        /// </summary>
        public void AddItemSub(string userid, string mid, object rows)
        {
            ArrayList list = rows is ArrayList ? (ArrayList)rows : APExternal.ToArrayList(rows);
            // When no list results, nothing is deleted, so the existing columns stay as they were.
            if (list == null) return;
            // Delete-then-insert replaces the whole set, so an empty list clears all columns.
            DALMapItemSub.DeleteByObjId(mid);
            foreach (object o in list)
            {
                Hashtable row = APExternal.ToHashtable(o);
                // The id falls back from "_id" to "id", and any missing field becomes "".
                DALMapItemSub.AddMapItemSub(userid, mid,
                    APExternal.ToString(row["_id"] ?? row["id"], ""),
                    APExternal.ToString(row["Field"], ""),
                    APExternal.ToString(row["Name"], ""),
                    APExternal.ToString(row["Format"], ""),
                    APExternal.ToString(row["css"], ""));
            }
        }

        /// <summary>
        /// 子记录 → 列定义行 {_id,Field,Name,Format,css}
        /// </summary>
        public ArrayList GetItemSub(ArrayList data)
        {
            ArrayList ret = new ArrayList();
            if (data == null) return ret;
            // Every element must be a Hashtable, because the foreach cast throws otherwise.
            foreach (Hashtable rec in data)
            {
                Hashtable row = new Hashtable();
                // The row's _id value is taken from the record's EmpID field.
                row["_id"] = APExternal.ToString(rec["EmpID"], "");
                row["Field"] = APExternal.ToString(rec["Field"], "");
                row["Name"] = APExternal.ToString(rec["Name"], "");
                row["Format"] = APExternal.ToString(rec["Format"], "");
                row["css"] = APExternal.ToString(rec["css"], "");
                ret.Add(row);
            }
            return ret;
        }
    }
}
